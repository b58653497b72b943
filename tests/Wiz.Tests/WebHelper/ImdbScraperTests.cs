/*
 * Tests ImdbScraper's searches, its sorting of results into match lists, its detail-page parsing
 * and its static title|url helpers, with requests sent through the OnWeb proxy. A scraper keeps
 * state between calls: SearchForMovie or RetrieveMovieByURL sets the MovieInfo that getMovieInfo
 * returns afterwards, along with the match lists. Some tests reuse one instance across several
 * searches, so each check follows the call just before it.
 */
using System.Linq;
using WizUtilities.WizWebHelper;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class ImdbScraperTests : OnWeb
    {
        [Fact]
        public void TitleThatLandsOnItsDetailPageFillsEveryField()
        {
            ImdbScraper imdb = new ImdbScraper();
            Assert.True(imdb.SearchForMovie("The Big Lebowski"));
            MovieInfo mi = imdb.getMovieInfo();
            Assert.Equal("The Big Lebowski (1998)", mi.Title);
            Assert.Equal("Joel Coen, Ethan Coen", mi.Director);
            Assert.Equal("Ethan Coen, Joel Coen", mi.Writers);
            Assert.Equal("Comedy, Crime", mi.Genres);
            Assert.Equal("6 March 1998 (USA)", mi.ReleaseDate);
            Assert.Equal("117 min", mi.RunTime);
            Assert.Equal("USA, UK", mi.Country);
            Assert.Equal("English, Spanish", mi.Language);
            Assert.Equal("The Dude seeks restitution for his ruined rug.", mi.PlotOutline);
            Assert.Equal("Jeff Bridges ... The Dude, John Goodman ... Walter Sobchak", mi.Cast);
            Assert.Equal("8.1/10", mi.Rating);
            Assert.Equal("http://ia.media-imdb.com/images/M/tt0118715.jpg", mi.ThumbnailURL);
            // This search lands straight on the title page, so no candidate list was built and the
            // count is zero.
            Assert.Equal(0, imdb.numberOfPotentialHits());
        }

        [Fact]
        public void PopularHitsAreNarrowedByNameAndGamesDropped()
        {
            ImdbScraper imdb = new ImdbScraper();
            Assert.True(imdb.SearchForMovie("Alien"));
            // getPotentialTitleHits gives bare titles, while PopularMatches keeps title|url
            // entries. With several popular hits, getMovieInfo returns the first.
            Assert.Equal(new[] { "Alien (1979)", "Aliens (1986)", "Alien 3 (1992)" }, imdb.getPotentialTitleHits().Cast<string>().ToArray());
            Assert.Equal("Alien (1979)|/title/tt0078748/", imdb.PopularMatches[0]);
            MovieInfo mi = imdb.getMovieInfo();
            Assert.Equal("Alien (1979)", mi.Title);
            Assert.Equal("A mining ship investigates a distress call and brings back an alien that hunts its crew one by one.", mi.PlotOutline);
            Assert.Equal("Dan O'Bannon, Ronald Shusett", mi.Writers);
        }

        [Fact]
        public void OneExactMatchAmongPartialsIsTaken()
        {
            ImdbScraper imdb = new ImdbScraper();
            Assert.True(imdb.SearchForMovie("The Rock"));
            Assert.Equal("The Rock (1996)", imdb.getMovieInfo().Title);
            // A single exact match is taken even though a partial match also exists.
            Assert.Equal(new[] { "The Rock (1996)|/title/tt0117500/" }, imdb.ExactMatches.Cast<string>().ToArray());
            Assert.Equal(new[] { "The Rocky Horror Picture Show (1975)|/title/tt0118001/" }, imdb.PartialMatches.Cast<string>().ToArray());
        }

        [Fact]
        public void AkaEpisodeAndNoMatchSearches()
        {
            ImdbScraper imdb = new ImdbScraper();
            // The AKA search matches an alternative name and returns the main title.
            Assert.True(imdb.SearchForMovie("Alien - Das unheimliche Wesen aus einer fremden Welt", ImdbScraper.SEARCH_TYPE.AKA));
            Assert.Equal("Alien (1979)", imdb.getMovieInfo().Title);

            Assert.True(imdb.SearchForMovie("Pilot: Part 1", ImdbScraper.SEARCH_TYPE.EPISODE));
            Assert.Equal("Pilot: Part 1 (2004)", imdb.getMovieInfo().Title);
            Assert.False(imdb.SearchForMovie("Pilot", ImdbScraper.SEARCH_TYPE.EPISODE));
            // An episode search for Pilot returns false, but the episode is still listed as a hit
            // with a (TV episode) suffix.
            Assert.Equal(new[] { "Pilot: Part 1 (2004) (TV episode)" }, imdb.getPotentialTitleHits().Cast<string>().ToArray());

            Assert.False(imdb.SearchForMovie("Zzyzx Road"));
            // A miss after earlier successes clears both the MovieInfo and the hit count.
            Assert.Null(imdb.getMovieInfo());
            Assert.Equal(0, imdb.numberOfPotentialHits());
        }

        [Fact]
        public void RetrieveByRelativeAndFullUrlAndParseHelpers()
        {
            ImdbScraper imdb = new ImdbScraper();
            Assert.True(imdb.RetrieveMovieByURL("/title/tt0090605/"));
            Assert.Equal("Aliens (1986)", imdb.getMovieInfo().Title);
            // Both a relative /title/ path and a full URL are accepted.
            Assert.True(imdb.RetrieveMovieByURL("http://www.imdb.com/title/tt0103644/"));
            Assert.Equal("Alien 3 (1992)", imdb.getMovieInfo().Title);
            // A page without a poster gives an empty ThumbnailURL, not null.
            Assert.Equal("", imdb.getMovieInfo().ThumbnailURL);
            Assert.False(imdb.RetrieveMovieByURL("/title/tt9999999/"));

            Assert.Equal("Alien (1979)", ImdbScraper.parseTitleFromTitleUrlEntry("Alien (1979)|/title/tt0078748/"));
            Assert.Equal("/title/tt0078748/", ImdbScraper.parseUrlFromTitleUrlEntry("Alien (1979)|/title/tt0078748/"));
            Assert.Equal("", ImdbScraper.parseTitleFromTitleUrlEntry("|/title/x/"));
            // An empty title part yields an empty string, and an entry with no pipe yields an
            // empty URL rather than the whole string.
            Assert.Equal("", ImdbScraper.parseUrlFromTitleUrlEntry("no separator"));

            PageQuery pages = new PageQuery();
            Assert.Equal(1, pages.Count("<p><b>one</b></p>", "//b"));
            Assert.Equal(0, pages.Count("<p><i>one</i></p>", "//b"));
        }

        /// <summary>
        /// Subclasses AWizScraper only to reach the protected ProcessXPathQuery; Reset is a no-op.
        /// </summary>
        class PageQuery : AWizScraper
        {
            public override void Reset() { }
            /// <summary>
            /// ProcessXPathQuery may return null, so an empty HtmlNodeCollection stands in and the
            /// count becomes 0.
            /// </summary>
            public int Count(string html, string query) { return (ProcessXPathQuery(html, query) ?? new HtmlAgilityPack.HtmlNodeCollection(null)).Count; }
        }
    }
}
