/*
 * Runs WizThumbnail and HttpImageGrabber lookups against local files and against web requests,
 * which the OnWeb base sends through a local WebSitesServer proxy. Local tests write small JPEGs
 * with Jpg under PvrInstall.Root or the install directory, and each file's pixel size tells which
 * one a lookup picked. Each WizThumbnail is disposed by a using block. Calls on one instance run
 * in sequence, so later assertions, such as the handle count, depend on the lookups before them.
 * The manual-lookup test drives the file dialog from a shell process and makes that process exit
 * before the test ends.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WizUtilities.WizWebHelper;
using Xunit;
using Src = WizUtilities.WizWebHelper.WizThumbnail.ImageSource;

namespace WizRenameRecording.Tests
{
    /// <summary>
    /// Deriving from OnWeb makes the constructor touch WebStandIn.Server. Its static constructor
    /// then starts the server and sets it as WebRequest.DefaultWebProxy before any request below.
    /// </summary>
    public class ImageTests : OnWeb
    {
        [Fact]
        public void ImageGrabberFindsEachSitesCover()
        {
            HttpImageGrabber hig = new HttpImageGrabber(false);
            // Misses come in two forms. THETVDB and IMDB give null for an unknown title, while
            // EPGUIDE, TVGUIDE and YAHOO give an empty string, so callers must treat both as no
            // image.
            Assert.Equal("http://thetvdb.com/banners/episodes/73739/127133.jpg", hig.processTitleRequest(Src.THETVDB, "Lost - Tabula Rasa"));
            // The pipe separates show from episode, the form
            // TheTvDbScraper.ParseAndReturnDelimitedSeriesEpisode returns. For this title the
            // result is a series poster path, not an episodes path.
            Assert.Equal("http://thetvdb.com/banners/posters/79349-1.jpg", hig.processTitleRequest(Src.THETVDB, "Dexter|See-Through"));
            Assert.Null(hig.processTitleRequest(Src.THETVDB, "Nothing Like It"));
            Assert.Equal("http://epguides.com/Lost/cast.jpg", hig.processTitleRequest(Src.EPGUIDE, "Lost (2004)"));
            Assert.Equal("", hig.processTitleRequest(Src.EPGUIDE, "Nothing Like It"));
            Assert.Equal("http://www.tvguide.com/images/tvshows/lost/100004.jpg", hig.processTitleRequest(Src.TVGUIDE, "Lost"));
            Assert.Equal("http://www.tvguide.com/images/movies/the-big-lebowski/100002.jpg", hig.processTitleRequest(Src.TVGUIDE, "The Big Lebowski"));
            Assert.Equal("", hig.processTitleRequest(Src.TVGUIDE, "Nothing Like It"));
            Assert.Equal("http://ia.media-imdb.com/images/M/tt0078748.jpg", hig.processTitleRequest(Src.IMDB, "Alien"));
            Assert.Null(hig.processTitleRequest(Src.IMDB, "Nothing Like It"));
            Assert.Equal("http://movies.yahoo.com/images/1800020.jpg", hig.processTitleRequest(Src.YAHOO, "Aliens"));
            // A source can give an empty string even for a title other requests to it resolve. An
            // empty result therefore does not mean the title is unknown.
            Assert.Equal("", hig.processTitleRequest(Src.YAHOO, "Alien 3"));
            Assert.Equal("", hig.processTitleRequest(Src.YAHOO, "Nothing Like It"));
            // The same YAHOO source gives null for Vanished Print but an empty string for Bare
            // Print. The kind of miss depends on the response, not on the source alone.
            Assert.Null(hig.processTitleRequest(Src.YAHOO, "Vanished Print"));
            Assert.Null(hig.processTitleRequest(Src.TVGUIDE, "Vanished Print"));
            Assert.Equal("", hig.processTitleRequest(Src.YAHOO, "Bare Print"));
        }

        /// <summary>
        /// Writes a blank w-by-h bitmap as a JPEG, creating the parent folders first. It returns
        /// the path so tests can compare it with ImageSourceLocation. The sizes act as markers:
        /// 30x20 is the lookup file, 40x20 is folder.jpg and 50x20 is show.jpg.
        /// </summary>
        static string Jpg(string path, int w, int h)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bmp = new Bitmap(w, h)) bmp.Save(path, ImageFormat.Jpeg);
            return path;
        }

        [Fact]
        public void LocalSourcesBesideTheVideoAndInTheLookupFolder()
        {
            // show.ts is never written; the lookups below use only its path.
            string dir = Path.Combine(PvrInstall.Root, "thumbs", "videos");
            string video = Path.Combine(dir, "show.ts");
            using (WizThumbnail th = new WizThumbnail())
            {
                // No image exists yet and no lookup folder is set, so the local lookup fails.
                Assert.False(th.getShowImageHandle(video, "Show", Src.LOCAL_MOVIE_SRC));
                string lookup = Jpg(Path.Combine(PvrInstall.Root, "thumbs", "lookup", "show.jpg"), 30, 20);
                th.setLocalImageLookupDirectory(Path.GetDirectoryName(lookup));
                // The lookup folder holds show.jpg, matching both the video's base name and the
                // title. With the no-prompt code it is found without a dialog.
                Assert.True(th.getShowImageHandle(video, "Show", Src.MANUAL_LOOKUP_NO_PROMPT));
                Assert.Equal(lookup, th.ImageSourceLocation);
                Assert.True(th.getShowImageHandle(video, "Show", Src.LOCAL_MOVIE_SRC));
                // LOCAL_MOVIE_SRC succeeds with nothing beside the video, yet reports
                // MANUAL_LOOKUP_NO_PROMPT. That request also searches the lookup folder.
                Assert.Equal(Src.MANUAL_LOOKUP_NO_PROMPT, th.ImageSourceCode);

                string folder = Jpg(Path.Combine(dir, "folder.jpg"), 40, 20);
                Assert.True(th.getShowImageHandle(video, "Show", Src.LOCAL_MOVIE_SRC));
                // Once folder.jpg exists beside the video, it is chosen over the lookup folder.
                Assert.Equal(folder, th.ImageSourceLocation);
                string own = Jpg(Path.Combine(dir, "show.jpg"), 50, 20);
                // The source is passed as its description string rather than a code. show.jpg
                // beside the video then wins over folder.jpg.
                Assert.True(th.getShowImageHandle(video, "Show", "Local (Video Src)"));
                Assert.Equal(own, th.ImageSourceLocation);
                Assert.True(th.isLocalImage());
                Assert.False(th.isRemoteImage());
                // A size of 50 by 20 confirms the loaded image is show.jpg and not folder.jpg or
                // the lookup file.
                using (Image img = th.ThumbnailImage) Assert.Equal(new Size(50, 20), img.Size);
                // Four matches the four lookups that succeeded on this instance.
                Assert.Equal(4, th.NumberOfImageHandles);

                // The path is built by concatenation, so InstallDir has to end with a separator.
                Jpg(PvrInstall.InstallDir + "media/art/Art Show.jpg", 10, 10);
                // The title ends in a question mark that the file name lacks, yet Art Show.jpg is
                // still matched.
                Assert.True(th.getShowImageHandle(video, "Art Show?", Src.LOCAL_MEDIA_ART));
                Assert.Equal(Src.LOCAL_MEDIA_ART, th.ImageSourceCode);
                // Even with a video in a folder that does not exist, LOCAL_ONLY still reaches the
                // media art image.
                Assert.True(th.getShowImageHandle(Path.Combine(PvrInstall.Root, "none", "x.ts"), "Art Show", Src.LOCAL_ONLY));
                Assert.Equal(Src.LOCAL_MEDIA_ART, th.ImageSourceCode);
            }
        }

        [Fact]
        public void ManualLookupTakesTheFileChosenInTheDialog()
        {
            string chosen = Jpg(Path.Combine(PvrInstall.Root, "thumbs", "chosen", "cover.jpg"), 20, 30);
            // A person types the name into the dialog and presses Enter (xdotool, on the X display),
            // again while the dialog stays open, since it may not take keys as soon as it shows.
            string done = Path.Combine(PvrInstall.Root, "thumbs", "dialog-done");
            // Once a second, for at most 30 rounds, the loop exits if the done file exists. It
            // skips the round if no visible window titled Open is found. Otherwise it clears the
            // name box with 40 backspaces, types cover.jpg and presses Return.
            string person = "for i in $(seq 1 30); do sleep 1; [ -e '" + done + "' ] && exit 0; xdotool search --onlyvisible --name '^Open$' >/dev/null || continue; "
                + "xdotool key --repeat 40 BackSpace type --delay 30 cover.jpg; xdotool key Return; sleep 1; done";
            // person holds only single quotes, so wrapping it in double quotes passes it to sh -c
            // as one argument.
            using (System.Diagnostics.Process typist = System.Diagnostics.Process.Start("sh", "-c \"" + person + "\""))
            using (WizThumbnail th = new WizThumbnail())
            {
                // Pointing the lookup folder at chosen's folder is what lets the bare name
                // cover.jpg, typed into the dialog, resolve to chosen.
                th.setLocalImageLookupDirectory(Path.GetDirectoryName(chosen));
                try { Assert.True(th.getShowImageHandle(Path.Combine(PvrInstall.Root, "thumbs", "v.ts"), "V", Src.MANUAL_LOOKUP)); }
                finally
                {
                    // No process may end in the middle of a later test's process listing.
                    File.WriteAllText(done, "");
                    // Writing done first lets the loop stop within about a second, so WaitForExit
                    // does not sit out all 30 rounds.
                    typist.WaitForExit();
                }
                Assert.Equal(chosen, th.ImageSourceLocation);
                Assert.Equal(Src.MANUAL_LOOKUP, th.ImageSourceCode);
            }
        }

        [Fact]
        public void InternetSourcesGroupsAndTheWebImageCache()
        {
            string video = Path.Combine(PvrInstall.Root, "thumbs", "web", "lost.ts");
            using (WizThumbnail th = new WizThumbnail())
            {
                // INTERNET_ONLY resolves this title through THETVDB. The image is not loaded yet:
                // isImageSet stays false until ThumbnailImage is read.
                Assert.True(th.getShowImageHandle(video, "Lost - Tabula Rasa", Src.INTERNET_ONLY));
                Assert.Equal(Src.THETVDB, th.ImageSourceCode);
                Assert.Equal("The TvDB", th.ImageSourceDescription);
                Assert.True(th.isRemoteImage());
                Assert.False(th.isImageSet());
                Image first = th.ThumbnailImage;
                Assert.Equal(new Size(100, 140), first.Size);
                Assert.True(th.isImageSet());
                // After the first read, GetImage returns the very same Image object, so the image
                // is held on the handle rather than fetched again.
                Assert.Same(first, th.GetImage(null, "@thumb", 10, 10));

                Assert.True(th.getShowImageHandle(video, "The Big Lebowski", Src.ALL_SOURCES));
                Assert.Equal(Src.IMDB, th.ImageSourceCode);
                // An empty video path still succeeds, so internet lookups do not need a video
                // location.
                Assert.True(th.getShowImageHandle("", "The Big Lebowski", Src.ALL_SOURCES));
                Assert.True(th.getShowImageHandle(video, "Aliens", "Yahoo"));
                Assert.True(th.getShowImageHandle(video, "Lost", Src.TVGUIDE));
                Assert.True(th.getShowImageHandle(video, "Lost", Src.EPGUIDE));
                Assert.False(th.getShowImageHandle(video, "Nothing Like It", Src.INTERNET_ONLY));
                // The failed lookup leaves ImageSourceCode at the last success, EPGUIDE, rather
                // than clearing it.
                Assert.Equal(Src.EPGUIDE, th.ImageSourceCode);

                using (WizThumbnail all = new WizThumbnail())
                {
                    // Of the four names, only IMDB and Yahoo add handles; EP Guide and the unknown
                    // name add none. The handles keep the order of the list.
                    Assert.True(all.getAllShowImageHandles(video, "Alien", new[] { "IMDB", "Yahoo", "EP Guide", "No such source" }));
                    Assert.Equal(2, all.NumberOfImageHandles);
                    Assert.Equal(Src.IMDB, all.ImageSourceCode);
                    // ImageHandleInstance selects which handle the ImageSource properties
                    // describe.
                    all.ImageHandleInstance = 1;
                    Assert.Equal(Src.YAHOO, all.ImageSourceCode);
                }
            }
        }

        [Fact]
        public void SourceCodesAndDescriptionsMapBothWays()
        {
            Assert.Equal(Src.LOCAL_MEDIA_ART, WizThumbnail.getImageSourceCode("Local (media/art)"));
            Assert.Equal(Src.ALL_SOURCES, WizThumbnail.getImageSourceCode("ALL resources"));
            // A description that is not recognised maps to UNKNOWN_SOURCE rather than throwing.
            Assert.Equal(Src.UNKNOWN_SOURCE, WizThumbnail.getImageSourceCode("nowhere"));
            Assert.Equal("EP Guide", WizThumbnail.getImageSourceDescription(Src.EPGUIDE));
            // MANUAL_LOOKUP_NO_PROMPT maps back to an empty description.
            Assert.Equal("", WizThumbnail.getImageSourceDescription(Src.MANUAL_LOOKUP_NO_PROMPT));
            // The count is fixed at 13, so adding or removing a source type means changing this
            // assertion.
            Assert.Equal(13, WizThumbnail.ImageSourceTypeList.Length);
        }

        [Fact]
        public void MovieInfoSummaryWithAndWithoutDebug()
        {
            MovieInfo mi = new MovieInfo();
            // An empty MovieInfo prints one fixed message instead of labelled lines.
            Assert.Equal("No IMDB Info Available.", mi.ToString());
            mi.Title = "Alien ";
            mi.Director = "Ridley Scott";
            mi.PlotOutline = "A crew meets an alien.";
            string nl = Environment.NewLine;
            // The trailing space in the title is trimmed. Labels are padded to eleven characters
            // before ": ". Unset fields are left out. The plot outline is indented two spaces
            // under its own heading, followed by a blank line.
            Assert.Equal("Title      : Alien" + nl + "Director   : Ridley Scott" + nl + nl + "Plot Outline-" + nl + "  A crew meets an alien." + nl + nl, mi.ToString());
            // The debug form prints fields even when empty, giving a bare Rating line and an
            // Awards heading with an empty indented line.
            string debug = mi.ToString(true);
            Assert.Contains("Rating     : " + nl, debug);
            Assert.Contains("Awards-" + nl + "  " + nl, debug);
        }
    }
}
