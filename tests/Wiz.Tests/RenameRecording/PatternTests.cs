/*
 * Checks how Core.Evaluate turns a rename pattern and a recording entry into a target path: token
 * substitution, case-insensitive token names, the conditional separator, the {or} alternative,
 * backslash escapes and cleanup of characters that cannot appear in a file name. Every case goes
 * through Name, so the assertions compare only the generated name.
 */
using System;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class PatternTests : OnInstall
    {
        static Core NewCore()
        {
            return new Core(false);
        }

        static Core.ShowEntry Entry(string title, string episode)
        {
            Core.ShowEntry e = new Core.ShowEntry();
            e.Filename = "/recordings/source.ts";
            e.Title = title;
            e.Episode = episode;
            e.StartTime = new DateTime(2026, 1, 5, 20, 30, 0);
            e.UID = "EP42";
            e.ChannelNumber = 7;
            e.ChannelName = "Seven";
            return e;
        }

        /// <summary>
        /// Evaluate returns a full path built from the source file's directory, a backslash, the
        /// new name and the source extension, so "/recordings\\Show.ts" is cut down to "Show" by
        /// dropping the 12-character prefix and the 3-character ".ts".
        /// </summary>
        static string Name(Core core, Core.ShowEntry entry, string pattern)
        {
            string full = core.Evaluate(entry, pattern);
            Assert.StartsWith("/recordings\\", full);
            Assert.EndsWith(".ts", full);
            return full.Substring("/recordings\\".Length, full.Length - "/recordings\\".Length - 3);
        }

        [Fact]
        public void EveryTokenTakesTheEntrysValue()
        {
            Core core = NewCore();
            Core.ShowEntry entry = Entry("Show", "Pilot");
            // Month, day, hour and minute are zero-padded ("01", "05"), {yearShort} keeps the last
            // two digits, and an unrecognised token such as {unknown} is left in the output
            // unchanged.
            Assert.Equal("Show Pilot 01 January Jan 05 Monday Mon 2026 26 20 30 EP42 7 Seven {unknown}",
                Name(core, entry, "{show} {episode} {month} {monthName} {monthNameShort} {day} {dayName} {dayNameShort} {year} {yearShort} {hour} {minute} {uid} {channel} {channelName} {unknown}"));
            Assert.Equal("Show Pilot", Name(core, entry, "{SHOW} {Episode}"));

            Core.ShowEntry numbered = Entry("Show", "");
            numbered.SeasonNumber = "3";
            numbered.EpisodeNumber = "05";
            numbered.ChannelNumber = -1;
            // A channel number of -1 makes {channel} expand to nothing, so the result ends at
            // "E05".
            Assert.Equal("Show S3E05", Name(core, numbered, "{show} S{seasonNo}E{episodeNo}{channel}"));
        }

        [Fact]
        public void SeparatorOrEscapeAndNormalisation()
        {
            Core core = NewCore();
            Core.ShowEntry both = Entry("Show", "Pilot");
            Core.ShowEntry noEpisode = Entry("Show", "");

            Assert.Equal("Show - Pilot", Name(core, both, "{show}{[ - ]}{episode}"));
            // The {[ - ]} separator is written only when text follows it, so an empty episode
            // drops it, and trailing spaces from the pattern are trimmed.
            Assert.Equal("Show", Name(core, noEpisode, "{show}{[ - ]}{episode}"));
            Assert.Equal("Show", Name(core, noEpisode, "{show}{[ - ]}{episode}   "));

            // {or} keeps the first non-empty side and the surrounding parentheses are consumed
            // with it; an empty episode falls through to the show.
            Assert.Equal("Pilot", Name(core, both, "({episode}{or}{show})"));
            Assert.Equal("Show", Name(core, noEpisode, "({episode}{OR}{show})"));
            Assert.Equal("Show 2026", Name(core, noEpisode, "({episode}{or}{show}) {year}"));

            // A backslash makes the next brace or parenthesis literal instead of starting a token
            // or group.
            Assert.Equal("{show} (x)", Name(core, both, "\\{show\\} \\(x\\)"));
            // Path-forbidden characters in a value each become a space; pipes at the ends become
            // spaces that are then trimmed away.
            Assert.Equal("a b c d e f g h i j", Name(core, Entry("a\\b/c:d*e?f$g\"h<i>j", ""), "{show}"));
            Assert.Equal("x", Name(core, Entry("|x|", ""), "{show}"));
        }
    }
}
