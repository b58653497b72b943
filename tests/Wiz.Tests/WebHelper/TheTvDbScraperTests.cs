/*
 * Tests TheTvDbScraper's splitting of recording names into show and episode, its episode lookup by
 * title or by season and number, and the files it leaves in the install's seriesInfo folder.
 * SearchForShow fills the state that getMovieInfo, EpisodeList and PotentialSeriesHits read
 * afterwards. The cache test relies on a second search on the same instance reading the text file
 * the first search wrote.
 */
using System.IO;
using System.Linq;
using WizUtilities.WizWebHelper;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class TheTvDbScraperTests : OnWeb
    {
        /// <summary>
        /// Built by concatenation, so InstallDir has to end with a path separator.
        /// </summary>
        static string SeriesDir { get { return PvrInstall.InstallDir + "Plugins/common/seriesInfo/"; } }

        [Fact]
        public void DelimitedNamesSplitIntoShowAndEpisode()
        {
            TheTvDbScraper tv = new TheTvDbScraper();
            // After a marker such as S03E05, 3x05 or a three-digit number, the name becomes
            // show|marker. Dots and underscores turn into spaces, and the text after the marker is
            // dropped.
            Assert.Equal("Lost|S03E05", tv.ParseAndReturnDelimitedSeriesEpisode("Lost.S03E05.The.Cost.of.Living"));
            Assert.Equal("Lost in Space|3x05", tv.ParseAndReturnDelimitedSeriesEpisode("Lost_in_Space_3x05_Title"));
            Assert.Equal("Lost|305", tv.ParseAndReturnDelimitedSeriesEpisode("Lost 305"));
            // A two-digit number is not a marker, so the whole name comes back unsplit.
            Assert.Equal("Lost 12 Monkeys", tv.ParseAndReturnDelimitedSeriesEpisode("Lost 12 Monkeys"));
            Assert.Equal("Lost|Pilot (1)", tv.ParseAndReturnDelimitedSeriesEpisode("Lost|Pilot (1)"));
            // Only the first dash becomes the separator; the later one stays in the episode name.
            Assert.Equal("Dexter|See-Through", tv.ParseAndReturnDelimitedSeriesEpisode("Dexter-See-Through"));
            Assert.Equal("Dexter", tv.ParseAndReturnDelimitedSeriesEpisode("Dexter"));
        }

        [Fact]
        public void EpisodeFoundByNameFillsMovieInfoFromTheSeriesZip()
        {
            TheTvDbScraper tv = new TheTvDbScraper();
            Assert.True(tv.SearchForShow("Lost", "Tabula Rasa"));
            MovieInfo mi = tv.getMovieInfo();
            Assert.Equal("Lost", mi.Title);
            Assert.Equal("Tabula Rasa", mi.Episode);
            Assert.Equal("01", mi.SeasonNumber);
            // Season and episode numbers come back padded to two digits.
            Assert.Equal("03", mi.EpisodeNumber);
            // Guest stars follow the regular cast on a new line. The expected text is written with
            // \r\n and converted to Environment.NewLine.
            Assert.Equal("Matthew Fox,Evangeline Lilly\r\n  -- GUEST STARS:Fredric Lehne".Replace("\r\n", System.Environment.NewLine), mi.Cast);
            Assert.Equal("Action,Adventure,Drama", mi.Genres);
            Assert.Equal("Jack Bender", mi.Director);
            Assert.Equal("Damon Lindelof", mi.Writers);
            Assert.Equal("2004-10-06", mi.ReleaseDate);
            Assert.Equal("Jack learns what Kate did.", mi.PlotOutline);
            Assert.Equal("http://thetvdb.com/banners/episodes/73739/127133.jpg", mi.ThumbnailURL);
            Assert.Empty(tv.PotentialSeriesHits);
            Assert.Equal(new[] { "Pilot (1)", "Pilot (2)", "Tabula Rasa", "The Cost of Living" }, tv.EpisodeList.Cast<string>().ToArray());
            Assert.True(File.Exists(SeriesDir + "73739_series.zip"));
            // The series zip stays in SeriesDir, and no extracted xml is left beside it.
            Assert.Empty(Directory.GetFiles(SeriesDir, "*.xml"));
        }

        [Fact]
        public void EpisodeFoundBySeasonAndNumberFallsBackToSeriesOverviewAndPoster()
        {
            TheTvDbScraper tv = new TheTvDbScraper();
            Assert.True(tv.SearchForShow("Lost", "S01E02 Pilot (2)"));
            MovieInfo mi = tv.getMovieInfo();
            Assert.Equal("Pilot (2)", mi.Episode);
            Assert.Equal("After their plane crashes, survivors find a mysterious island.", mi.PlotOutline);
            // For this episode, the plot outline and image are the series' own: the URL is a
            // posters path, not an episodes path.
            Assert.Equal("http://thetvdb.com/banners/posters/73739-1.jpg", mi.ThumbnailURL);

            Assert.True(tv.SearchForShow("Lost", "3x05 The Cost of Living"));
            Assert.Equal("05", tv.getMovieInfo().EpisodeNumber);
        }

        [Fact]
        public void SecondSearchReadsTheDayCacheAndMissesListAlternatives()
        {
            TheTvDbScraper tv = new TheTvDbScraper();
            // A missing episode gives false and a null MovieInfo. The series match and its episode
            // list are still filled, and the search result is written to Dexter_SeriesInfo.txt.
            Assert.False(tv.SearchForShow("Dexter", "No Such Episode"));
            Assert.Null(tv.getMovieInfo());
            Assert.Equal(new[] { "Dexter" }, tv.PotentialSeriesHits.Cast<string>().ToArray());
            Assert.Contains("See-Through", tv.EpisodeList.Cast<string>());
            string cache = SeriesDir + "Dexter_SeriesInfo.txt";
            Assert.Contains("<SeriesName>Dexter</SeriesName>", File.ReadAllText(cache));

            // A series added only to the cached file shows up in the next search's hits, so that
            // search reads the file instead of the web.
            File.WriteAllText(cache, File.ReadAllText(cache).Replace("</Data>", "<Series><SeriesName>Dexter Cached Only</SeriesName><id>1</id></Series></Data>"));
            Assert.False(tv.SearchForShow("Dexter", "No Such Episode"));
            Assert.Equal(new[] { "Dexter", "Dexter Cached Only" }, tv.PotentialSeriesHits.Cast<string>().ToArray());

            Assert.False(tv.SearchForShow("Nothing Like It", "Pilot"));
            // An unknown show leaves PotentialSeriesHits empty, with nothing left from the
            // previous search.
            Assert.Empty(tv.PotentialSeriesHits);
        }
    }
}
