/*
 * Runs WizRenameRecording.exe in batch mode through mono and checks what it does to the shared
 * install: the recording file, its companion files beside it, its thumbnails under media/art, its
 * Recording_Schedule row and the log. The cases cover a full rename with pattern tokens, the
 * -default pattern and delay from a settings file, and the exit codes 0 to 6 for help and each
 * refusal. They also cover renaming to the stored name, backing out after a failed database update
 * or thumbnail move, log rolling, and season and episode numbers fetched through a proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class BatchRenameTests : OnInstall
    {
        /// <summary>
        /// Rec gives a path in the recordings folder, and Art gives one in the install's media/art
        /// thumbnail folder.
        /// </summary>
        static string Rec(string name) { return Path.Combine(PvrInstall.RecordingDir, name); }
        static string Art(string name) { return PvrInstall.InstallDir + "media/art/" + name; }

        [Fact]
        public void BatchRenameMovesFileCompanionsThumbnailAndRow()
        {
            string file = PvrInstall.AddRecording("csi", "CSI Miami", "Ashes to Ashes");
            string baseName = Path.GetFileNameWithoutExtension(file);
            // Companion files share the recording's base name, and the .cpf names the .mpg, so its
            // text must follow the rename.
            File.WriteAllText(Rec(baseName + ".txt"), "comskip");
            File.WriteAllText(Rec(baseName + ".cpf"), "file " + baseName + ".mpg\n");
            File.WriteAllText(Art(baseName + ".jpg"), "thumb");

            // Show, the bracketed separator " - ", episode and channel number give "CSI Miami -
            // Ashes to Ashes 7", with 7 the channel AddRecording sets.
            var run = PvrInstall.Batch(file, "{show}{[ - ]}{episode} {channel}");

            Assert.Equal(0, run.Code);
            string target = "CSI Miami - Ashes to Ashes 7";
            Assert.True(File.Exists(Rec(target + ".mpg")));
            Assert.False(File.Exists(file));
            Assert.Equal("comskip", File.ReadAllText(Rec(target + ".txt")));
            // The .cpf content is rewritten with the new name, and the thumbnail moves under the
            // new name too.
            Assert.Equal("file " + target + ".mpg\n", File.ReadAllText(Rec(target + ".cpf")));
            Assert.True(File.Exists(Art(target + ".jpg")));
            // The row stores the recordings folder and name joined with a backslash, and exactly
            // one row has the new name.
            Assert.Equal(1L, PvrInstall.Scalar("SELECT count(*) FROM Recording_Schedule WHERE filename=@f", PvrInstall.RecordingDir + "\\" + target + ".mpg"));
            Assert.Contains("Step4: Update recording table- Successful.", run.Output);
            // Step messages go both to the console and to the install's
            // logs/WizRenameRecording.log.
            Assert.Contains("Step4: Update recording table- Successful.", File.ReadAllText(PvrInstall.InstallDir + "logs/WizRenameRecording.log"));
        }

        [Fact]
        public void DefaultPatternAndDelayComeFromSettingsFile()
        {
            // A work folder of its own supplies a CurrentPattern and a 1500 ms delay that only
            // this test uses.
            string work = Path.Combine(PvrInstall.Root, "work-default");
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(work, "WizRenameRecording.xml"),
                "<settings><CurrentPattern>{show} by default</CurrentPattern><DelayMS>1500</DelayMS></settings>");
            string file = PvrInstall.AddRecording("dflt", "Defaulted", "");

            Stopwatch sw = Stopwatch.StartNew();
            // -default takes the pattern from the settings file in the working folder. With an
            // empty episode the name is "Defaulted by default", and a run taking at least 1500 ms
            // shows the delay was kept.
            var run = PvrInstall.Run("mono", "\"" + PvrInstall.Exe + "\" \"" + file + "\" -default", work);

            Assert.Equal(0, run.Code);
            Assert.True(File.Exists(Rec("Defaulted by default.mpg")));
            Assert.True(sw.ElapsedMilliseconds >= 1500);
        }

        [Fact]
        public void HelpAndRefusalsReturnTheirCodes()
        {
            // -help alone exits 1, and the help text lists the {channelName} token.
            var help = PvrInstall.Batch("-help");
            Assert.Equal(1, help.Code);
            Assert.Contains("SYNTAX:", help.Output);
            Assert.Contains("{channelName}", help.Output);

            string file = PvrInstall.AddRecording("helped", "Helped", "");
            // -help in place of a pattern prints the help, exits 0 and leaves the file where it
            // was.
            var helpSecond = PvrInstall.Batch(file, "-help");
            Assert.Equal(0, helpSecond.Code);
            Assert.Contains("SYNTAX:", helpSecond.Output);
            Assert.True(File.Exists(file));

            // Any count of arguments other than two exits 1.
            var wrongCount = PvrInstall.Batch(file, "{show}", "extra");
            Assert.Equal(1, wrongCount.Code);
            Assert.Contains("ERROR: Invalid parameters.  Two expected.", wrongCount.Output);

            // A missing source exits 2 and lists its folder, each name indented nine spaces, and a
            // missing folder exits 2 as well.
            var missing = PvrInstall.Batch(Rec("nothing-here.mpg"), "{show}");
            Assert.Equal(2, missing.Code);
            Assert.Contains("Directory listing for " + PvrInstall.RecordingDir, missing.Output);
            Assert.Contains("         " + Path.GetFileName(file), missing.Output);
            Assert.Equal(2, PvrInstall.Batch(Path.Combine(PvrInstall.Root, "no-such-folder", "x.mpg"), "{show}").Code);

            string stray = Rec("stray.mpg");
            File.WriteAllText(stray, "");
            // A file on disk with no Recording_Schedule row exits 3.
            var notInDb = PvrInstall.Batch(stray, "{show}");
            Assert.Equal(3, notInDb.Code);
            Assert.Contains("ERROR: Source file not found in Recording table.", notInDb.Output);

            string noDefaultWork = Path.Combine(PvrInstall.Root, "work-nodefault");
            Directory.CreateDirectory(noDefaultWork);
            File.WriteAllText(Path.Combine(noDefaultWork, "WizRenameRecording.xml"), "<settings><DelayMS>0</DelayMS></settings>");
            // -default with a settings file lacking CurrentPattern exits 4.
            var noDefault = PvrInstall.Run("mono", "\"" + PvrInstall.Exe + "\" \"" + file + "\" -default", noDefaultWork);
            Assert.Equal(4, noDefault.Code);
            Assert.Contains("ERROR: Missing or undefined default/CurrentPattern", noDefault.Output);

            // Taken.mpg and Taken.txt already exist, so the rename fails and backs out with exit
            // 5; the source keeps its name and the other files stay untouched.
            File.WriteAllText(Rec("Taken.mpg"), "someone else");
            File.WriteAllText(Rec("Taken.txt"), "someone else's comskip");
            var failed = PvrInstall.Batch(file, "Taken");
            Assert.Equal(5, failed.Code);
            Assert.Contains("Backout complete.", failed.Output);
            Assert.True(File.Exists(file));
            Assert.Equal("someone else", File.ReadAllText(Rec("Taken.mpg")));
            Assert.True(File.Exists(Rec("Taken.txt")));

            string pending = PvrInstall.AddRecording("pending", "Pending Show", "", Core.LiveTVRecordingStatus.Pending);
            // A recording whose status is Pending is refused with exit 6 and left in place.
            var notCompleted = PvrInstall.Batch(pending, "{show}");
            Assert.Equal(6, notCompleted.Code);
            Assert.True(File.Exists(pending));
            Assert.Contains("ERROR: Invalid status on recording - (0): Pending Recording", notCompleted.Output);
        }

        [Fact]
        public void SameNameAsStoredIsNoChange()
        {
            string file = PvrInstall.AddRecording("same", "Same Name", "");
            Assert.Equal(0, PvrInstall.Batch(file, "{show}").Code);
            // After the first rename, the stored name is the recordings folder and Same Name.mpg
            // joined with a backslash. Renaming that path with the same pattern yields the stored
            // name, so the program exits 0 without calling rename.
            string renamed = PvrInstall.RecordingDir + "\\Same Name.mpg";

            var again = PvrInstall.Batch(renamed, "{show}");

            Assert.Equal(0, again.Code);
            Assert.Contains("No Change.  Rename bypassed.", again.Output);
            Assert.DoesNotContain("Rename called.", again.Output);
        }

        [Fact]
        public void FailedDatabaseUpdateMovesEverythingBack()
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + PvrInstall.InstallDir + "gbpvr.db3"))
            {
                conn.Open();
                // The trigger aborts any update whose new filename contains Refused. IF NOT EXISTS
                // keeps a second creation from failing, and the trigger stays for later tests but
                // touches only such names.
                new SQLiteCommand("CREATE TRIGGER IF NOT EXISTS refuse_update BEFORE UPDATE ON Recording_Schedule "
                    + "WHEN NEW.filename LIKE '%Refused%' BEGIN SELECT RAISE(ABORT, 'refused'); END;", conn).ExecuteNonQuery();
            }
            string file = PvrInstall.AddRecording("refused", "Refused", "");
            string baseName = Path.GetFileNameWithoutExtension(file);
            File.WriteAllText(Rec(baseName + ".txt"), "comskip");
            File.WriteAllText(Art(baseName + ".png"), "thumb");

            // The row update comes after the files move, so its abort triggers a backout with exit
            // 5. The recording, comskip file and thumbnail are back under the old name, and the
            // row still holds the old filename.
            var run = PvrInstall.Batch(file, "{show}");

            Assert.Equal(5, run.Code);
            Assert.Contains("***Backout triggered***", run.Output);
            Assert.True(File.Exists(file));
            Assert.True(File.Exists(Rec(baseName + ".txt")));
            Assert.True(File.Exists(Art(baseName + ".png")));
            Assert.False(File.Exists(Rec("Refused.mpg")));
            Assert.False(File.Exists(Art("Refused.png")));
            Assert.Equal(1L, PvrInstall.Scalar("SELECT count(*) FROM Recording_Schedule WHERE filename=@f", file));
        }

        [Fact]
        public void ThumbnailThatCannotMoveMovesEverythingBack()
        {
            string file = PvrInstall.AddRecording("thumbs", "Thumbs Up", "");
            string baseName = Path.GetFileNameWithoutExtension(file);
            File.WriteAllText(Rec(baseName + ".txt"), "comskip");
            File.WriteAllText(Art(baseName + ".jpg"), "jpg");
            File.WriteAllText(Art(baseName + ".png"), "png");
            // A folder named like the renamed .png thumbnail blocks that move, so the whole rename
            // is backed out with exit 5.
            Directory.CreateDirectory(Art("Thumbs Up.png"));

            var run = PvrInstall.Batch(file, "{show}");

            Assert.Equal(5, run.Code);
            Assert.True(File.Exists(file));
            Assert.False(File.Exists(Rec("Thumbs Up.mpg")));
            Assert.Equal("comskip", File.ReadAllText(Rec(baseName + ".txt")));
            // Every file, thumbnails included, is back under its old name with its own content,
            // none is left under the new name, and the row is unchanged.
            Assert.Equal("jpg", File.ReadAllText(Art(baseName + ".jpg")));
            Assert.Equal("png", File.ReadAllText(Art(baseName + ".png")));
            Assert.False(File.Exists(Art("Thumbs Up.jpg")));
            Assert.Equal(1L, PvrInstall.Scalar("SELECT count(*) FROM Recording_Schedule WHERE filename=@f", file));
        }

        [Fact]
        public void LogRollsWhenOlderThanAWeekOrLarger()
        {
            string log = PvrInstall.InstallDir + "logs/WizRenameRecording.log";
            // A small, recent log is kept, and this run's output follows the old text.
            File.WriteAllText(log, "fresh");
            PvrInstall.Batch("-help");
            Assert.StartsWith("fresh", File.ReadAllText(log));

            // A log of 256001 bytes rolls: the log becomes .1, .1 becomes .2, .4 replaces .5, and
            // the new log holds only this run.
            File.WriteAllText(log, new string('x', 256001));
            File.WriteAllText(log + ".1", "one");
            File.WriteAllText(log + ".4", "four");
            File.WriteAllText(log + ".5", "five");
            PvrInstall.Batch("-help");
            Assert.Equal(256001, new FileInfo(log + ".1").Length);
            Assert.Equal("one", File.ReadAllText(log + ".2"));
            Assert.Equal("four", File.ReadAllText(log + ".5"));
            Assert.Contains("SYNTAX:", File.ReadAllText(log));

            // A log last written eight days ago rolls as well, whatever its size, so this run's
            // help text moves to .1 and the large log to .2.
            File.SetLastWriteTime(log, DateTime.Now.AddDays(-8));
            PvrInstall.Batch("-help");
            Assert.Contains("SYNTAX:", File.ReadAllText(log + ".1"));
            Assert.Equal(256001, new FileInfo(log + ".2").Length);
        }

        [Fact]
        public void SeasonAndEpisodeNumbersComeFromTheTvDb()
        {
            string file = PvrInstall.AddRecording("lost", "Lost", "Tabula Rasa");
            // Season and episode numbers are fetched over HTTP through the proxy named in
            // http_proxy and written with two digits, so episode Tabula Rasa of Lost gives S01E03.
            var run = PvrInstall.Run("mono", "\"" + PvrInstall.Exe + "\" \"" + file + "\" \"{show} S{seasonNo}E{episodeNo} {episode}\"", PvrInstall.WorkDir,
                "http_proxy", WebStandIn.ProxyUrl);

            Assert.Equal(0, run.Code);
            Assert.True(File.Exists(Rec("Lost S01E03 Tabula Rasa.mpg")));
        }
    }
}
