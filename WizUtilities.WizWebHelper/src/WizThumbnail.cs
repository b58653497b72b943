/*
 * Keeps a list of thumbnail records (source code, location, cached image) and a pointer to the
 * current one. The getShowImageHandle overloads search local files, a file dialog or web scrapers
 * by source code, append a record for each hit and make it current. The public properties then
 * read or change that current record, and a new empty UNKNOWN_SOURCE record is created when none
 * is current. ThumbnailImage loads the image from disk or by download when it is read and no
 * readable image is held. A static table, filled on first use by the static helpers, maps display
 * strings to source codes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static GBPVRX2.SkinHelper2;
using System.Collections;
using System.Net;
using WizGenHelper;

namespace WizUtilities.WizWebHelper
{
    /// <summary>
    /// GetImage is the member that serves GetImageCallback here. Dispose frees the images held by
    /// every record in the list.
    /// </summary>
    public class WizThumbnail : GetImageCallback, IDisposable
    {
        /// <summary>
        /// Codes 0 to 6 name single sources. LOCAL_ONLY, INTERNET_ONLY and ALL_SOURCES are expanded
        /// by getShowImageHandle into a fixed sequence of single-source lookups.
        /// </summary>
        public enum ImageSource
        {
            LOCAL_MEDIA_ART = 0,
            LOCAL_MOVIE_SRC = 1,
            LOCAL_ONLY = 100,
            INTERNET_ONLY = 200,
            IMDB = 2,
            YAHOO = 3,
            TVGUIDE = 4,
            EPGUIDE = 5,
            THETVDB = 6,
            ALL_SOURCES = 300,          //-->selects LOCAL_ONLY then INTERNET_ONLY
            MANUAL_LOOKUP = 400,
            MANUAL_LOOKUP_NO_PROMPT = 401,
            GENERATED_THUMBNAIL = 500,
            UNKNOWN_SOURCE = -1,        //-->src is not set
        }
        #region attributes
        /// <summary>
        /// Passed to each scraper as its logging flag at lookup time.
        /// </summary>
        private bool mLoggingEnabled = true;
        /// <summary>
        /// An empty value means the first manual lookup sets this to the video's folder. After that
        /// it persists for every later lookup by this instance until setLocalImageLookupDirectory
        /// changes it.
        /// </summary>
        private string mLocalImageLookupDirectory = "";

        /// <summary>
        /// Handed to each scraper created during internet lookups, and stays null until THBrowser
        /// is set.
        /// </summary>
        private WebBrowser mWebBrowser = null;

        private static Image cNoImage = null;
        /// <summary>
        /// Position matters, because loadImageSourceHash maps by index: index 2 maps to IMDB and 7
        /// to LOCAL_ONLY, not to the enum's numeric values. MANUAL_LOOKUP_NO_PROMPT has no entry.
        /// </summary>
        private static String[] imageSourceType = { "Local (media/art)", "Local (Video Src)", "IMDB", "Yahoo", "TV Guide", "EP Guide", "The TvDB",
                                     "Local resources ONLY", "Internet resources ONLY", "ALL resources", "Local Lookup", "*Generated Thumbnail",
                                     "*Unknown Source" };
        /// <summary>
        /// Static, so it is shared by all instances. It is filled only by loadImageSourceHash,
        /// which the static lookup helpers call.
        /// </summary>
        private static Hashtable imgSrcHash = new Hashtable();
        #endregion
        #region publicAccessors
        public bool LoggingEnabled { get { return mLoggingEnabled; } set { mLoggingEnabled = value; } }
        /// <summary>
        /// Forwards to a static flag on WLog, so setting it through one instance changes console
        /// logging for every caller of WLog.
        /// </summary>
        public bool ConsoleLoggingEnabled { get { return WizGenHelper.WLog.WriteToConsole; } set { WLog.WriteToConsole = value; } }

        
        /// <summary>
        /// Write-only. It must be set before internet lookups, or the scrapers receive null.
        /// </summary>
        public System.Windows.Forms.WebBrowser THBrowser { set { mWebBrowser = value; } }
        
        /// <summary>
        /// Returns the same array instance that feeds the table's keys, so these strings are
        /// exactly what getImageSourceCode accepts.
        /// </summary>
        public static String[] ImageSourceTypeList { get { return imageSourceType; } }
        #endregion

        /// <summary>
        /// Counts every record, including empty records created by the CurrentThumbnail getter.
        /// </summary>
        public int NumberOfImageHandles { get { return thumbNails.Count; } }
        /// <summary>
        /// The getter gives the current record's index, or -1 when the list is empty. The setter
        /// ignores out-of-range values and leaves the current record as it was.
        /// </summary>
        public int ImageHandleInstance { 
            get
            {
                if (thumbNails.Count > 0)
                    return locateCurrentThumbnailIdx();
                else
                    return -1;
            }
            set
            {
                if ((value >= 0) && (value < thumbNails.Count))
                    currentThumbnail = thumbNails[value];
            }
        } 

        /// <summary>
        /// This class only ever appends to the list. Each successful lookup and each empty record
        /// adds one entry.
        /// </summary>
        private List<ThumbnailPointer> thumbNails = new List<ThumbnailPointer>();
        private ThumbnailPointer currentThumbnail = null;

        /// <summary>
        /// Every getter that goes through here leaves at least one record in the list. Code that
        /// reads the currentThumbnail field directly skips this creation step.
        /// </summary>
        private ThumbnailPointer CurrentThumbnail
        {
            get
            {
                if (currentThumbnail == null)
                {
                    currentThumbnail = new ThumbnailPointer( ImageSource.UNKNOWN_SOURCE, "", null);
                    thumbNails.Add(currentThumbnail);
                }

                return currentThumbnail;
            }
        }

        /// <summary>
        /// Matches on source code and location, not on object identity, so two records with the
        /// same pair resolve to the earlier index. The break leaves idx at the match, because the
        /// loop's increment does not run. Going through CurrentThumbnail means a call with no
        /// current record first adds an empty record, which then matches.
        /// </summary>
        private int locateCurrentThumbnailIdx()
        {
            bool Found = false;
            int idx = 0;
            for (; idx < thumbNails.Count && (!Found); idx++)
                if (CurrentThumbnail.SrcCd == thumbNails[idx].SrcCd && CurrentThumbnail.ThumbURL == thumbNails[idx].ThumbURL)
                {
                    Found = true;
                    break;
                }

            if (Found)
                return idx;
            else
                return -1;
        }

        /// <summary>
        /// Disposes and clears the current record's image but keeps the record. The next
        /// ThumbnailImage read sees no image and loads it again from the stored location.
        /// </summary>
        public void ImageReleaseResources()
        {
            int idx = locateCurrentThumbnailIdx();
            if (idx >= 0)
                currentThumbnail.Dispose();
        }

        /// <summary>
        /// Reading goes through ThumbnailImage and may load the image. Unlike ThumbnailImage's
        /// setter, this setter does not dispose the image it replaces, so the previous image stays
        /// with whoever holds it.
        /// </summary>
        public Image ImageThumbnail
        { get { return ThumbnailImage; } 
            set
            {
                int idx = locateCurrentThumbnailIdx();
                if (idx < 0)
                {
                    currentThumbnail = new ThumbnailPointer(ImageSource.UNKNOWN_SOURCE, "", value);
                    thumbNails.Add(currentThumbnail);
                }
                else
                {
                    currentThumbnail.ThumbImage = value;
                    thumbNails[idx] = currentThumbnail;
                }
            }
        }
        /// <summary>
        /// Changes the code of the current record in place. This also changes what isLocalImage
        /// reports, since that test depends on the code.
        /// </summary>
        public ImageSource ImageSourceCode
        {
            get { return CurrentThumbnail.SrcCd; }
            set
            {
                int idx = locateCurrentThumbnailIdx();

                if (idx < 0)
                {
                    currentThumbnail = new ThumbnailPointer( value, "", null);
                    thumbNails.Add(currentThumbnail);
                }
                else
                {
                    currentThumbnail.SrcCd = value;
                    thumbNails[idx] = currentThumbnail;
                }
            }
        }
        /// <summary>
        /// Reads the static table without filling it, so it returns "" until one of the static
        /// lookup helpers has run at least once.
        /// </summary>
        public string ImageSourceDescription
        {
            get
            {
                System.Collections.IDictionaryEnumerator enu = imgSrcHash.GetEnumerator();
                while (enu.MoveNext())
                {
                    if ((WizThumbnail.ImageSource)enu.Value == CurrentThumbnail.SrcCd)
                        return (string)enu.Key;
                }

                return "";
            }
        }
        /// <summary>
        /// Changing the location does not drop an image already held. A readable cached image is
        /// still returned until ImageReleaseResources or a setter replaces it.
        /// </summary>
        public string ImageSourceLocation
        {
            get { return CurrentThumbnail.ThumbURL; }
            set
            {
                int idx = locateCurrentThumbnailIdx();
                if (idx < 0)
                {
                    currentThumbnail = new ThumbnailPointer(ImageSource.UNKNOWN_SOURCE, value, null);
                    thumbNails.Add(currentThumbnail);
                }
                else
                {
                    if (currentThumbnail.ThumbURL != value)
                    {
                        currentThumbnail.ThumbURL = value;
                        thumbNails[idx] = currentThumbnail;
                    }
                }
            }
        }
        /// <summary>
        /// Passing "" lets the next manual lookup fall back to that video's own folder.
        /// </summary>
        public void setLocalImageLookupDirectory(string dir)
        {
            mLocalImageLookupDirectory = dir;
        }

        #region privateinternals 
        /// <summary>
        /// True only when the source code is one of the listed local kinds and the location names
        /// an existing file. For example, a THETVDB record pointing at a file on disk still yields
        /// false. Each name ends in "|", so the check matches whole enum names.
        /// </summary>
        public bool isLocalImage()
        {
            bool isLocal = false;
            string lSrc = (ImageSource.LOCAL_MEDIA_ART.ToString() + "|" +
                           ImageSource.LOCAL_MOVIE_SRC.ToString() + "|" +
                           ImageSource.LOCAL_ONLY.ToString() + "|" +
                           ImageSource.GENERATED_THUMBNAIL.ToString() + "|" +
                           ImageSource.MANUAL_LOOKUP.ToString() + "|" +
                           ImageSource.MANUAL_LOOKUP_NO_PROMPT + "|");
            string loc = CurrentThumbnail.ThumbURL;

            if (loc != null && loc != "")
            
                if (lSrc.Contains(CurrentThumbnail.SrcCd.ToString() + "|"))
                    if (System.IO.File.Exists(loc))
                        isLocal = true;
            return isLocal;
        }
        public bool isRemoteImage()
        {
            bool isRemote = true;
            string loc = CurrentThumbnail.ThumbURL;
            if (loc != null && !loc.ToLower().StartsWith("http"))
                isRemote = false;
            return isRemote;
        }

        /// <summary>
        /// Checks only that a reference is held, unlike isImageSet, which also detects an image
        /// that has already been disposed.
        /// </summary>
        public bool doesImageExist()
        {
            bool exist = false;
            if ( CurrentThumbnail.ThumbImage != null)
                exist = true;
            return exist;
        }
        public bool isImageSet()
        {
            return CurrentThumbnail.isImageSet;
        }
        
        /// <summary>
        /// A readable cached image is returned as is. Otherwise a local file is loaded through
        /// GetImageFromFile, but it is not stored back, so each such read loads a new copy. A
        /// remote location is downloaded and cached in the record. When neither test matches,
        /// whatever the record holds is returned.
        /// </summary>
        public Image ThumbnailImage
        {
            get
            {
                Image thumbnailImage = CurrentThumbnail.ThumbImage;
                try
                {
                    if (isImageSet())
                    {
                    }
                    else
                    {
                        if (isLocalImage())
                        {
                            WLog.LogMessage("WizWebHelper", "ThumbnailImage", "Retrieve from disk: " + currentThumbnail.ThumbURL);
                            thumbnailImage = GetImageFromFile(currentThumbnail.ThumbURL);
                        }
                        else if (isRemoteImage())
                        {
                            using (WebClient wClient = new WebClient())
                            {
                                WLog.LogMessage("WizWebHelper", "ThumbnailImage", "Retrieve from web (and cache): " + currentThumbnail.ThumbURL);
                                thumbnailImage = GenUtil.ImageFromByteArray(wClient.DownloadData(currentThumbnail.ThumbURL));
                                currentThumbnail.ThumbImage = thumbnailImage;
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors are logged and the held image is replaced through the setter. The
                    // value returned is still the local variable set earlier in the getter.
                    WizInfo.LogErrorMessage("WizThumbnail", "ThumbnailImage", "Runtime Error: " + err.Message);
                    ThumbnailImage = cNoImage;
                }
                return thumbnailImage;
            }
            set
            {
                // The old image is disposed before the new one is stored, so assigning here takes
                // ownership. Assigning null to a record with no image does nothing more.
                if (CurrentThumbnail.ThumbImage != null)
                    CurrentThumbnail.ThumbImage.Dispose();
                CurrentThumbnail.ThumbImage = value;
            }
        }
        /// <summary>
        /// Frees the GDI bitmap handle created by GetHbitmap in GetImageFromFile.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds a copy of the image in memory through a GDI bitmap, then disposes the images
        /// opened from the file. Image.FromFile keeps the file open until its image is disposed, so
        /// the file is released afterwards. On any failure it logs, disposes what was opened and
        /// returns null.
        /// </summary>
        private Image GetImageFromFile(string filename)
        {
            Image imgTmp = null;
            Image img1 = null;
            try
            {
                img1 = Image.FromFile(filename);
                Bitmap xbmp = new Bitmap(img1);
                Graphics graphics = Graphics.FromImage(img1);
                graphics.DrawImage(xbmp, 0, 0);
                graphics.Dispose();

                IntPtr hBitmap = xbmp.GetHbitmap();
                imgTmp = Image.FromHbitmap(hBitmap);
                // The GDI bitmap belongs to the caller of GetHbitmap; Windows GDI frees it here
                // (Mono's libgdiplus has no DeleteObject).
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) DeleteObject(hBitmap);
                xbmp.Dispose();
                img1.Dispose();
                img1 = null;
            }
            catch (Exception err)
            {
                WizInfo.LogErrorMessage("WizThumbnail", "GetImageFromFile()", err.Message + " : " + filename);
                if (img1 != null) img1.Dispose();
            }
            return imgTmp;
        }
        #endregion
        /// <summary>
        /// Gives the scale that brings the longer side to 100 pixels. For example, 400 by 300 gives
        /// 100 / 400 = 0.25. A longer side under 100, or 0 (which gives infinity), makes the factor
        /// exceed 1 and throws.
        /// </summary>
        private float DeterminePercentageForResize(int height, int width)
        {
            int maxSideDim;

            if (height > width)
                maxSideDim = height;
            else
                maxSideDim = width;
            float percent = 100f / maxSideDim;
            if (percent > 1 || percent == 0)
                throw new Exception("Percent cannot be greater than 1 or equal to zero");
            return percent;
        }

        #region source information desc

        /// <summary>
        /// The Count guard keeps it from running a second time, where Hashtable.Add would throw on
        /// the existing keys.
        /// </summary>
        private static void loadImageSourceHash()
        {
            if (imgSrcHash.Count == 0)
            {
                imgSrcHash.Add(imageSourceType[0], ImageSource.LOCAL_MEDIA_ART);
                imgSrcHash.Add(imageSourceType[1], ImageSource.LOCAL_MOVIE_SRC);
                imgSrcHash.Add(imageSourceType[2], ImageSource.IMDB);
                imgSrcHash.Add(imageSourceType[3], ImageSource.YAHOO);
                imgSrcHash.Add(imageSourceType[4], ImageSource.TVGUIDE);
                imgSrcHash.Add(imageSourceType[5], ImageSource.EPGUIDE);
                imgSrcHash.Add(imageSourceType[6], ImageSource.THETVDB);
                imgSrcHash.Add(imageSourceType[7], ImageSource.LOCAL_ONLY);
                imgSrcHash.Add(imageSourceType[8], ImageSource.INTERNET_ONLY);
                imgSrcHash.Add(imageSourceType[9], ImageSource.ALL_SOURCES);
                imgSrcHash.Add(imageSourceType[10], ImageSource.MANUAL_LOOKUP);
                imgSrcHash.Add(imageSourceType[11], ImageSource.GENERATED_THUMBNAIL);
                imgSrcHash.Add(imageSourceType[12], ImageSource.UNKNOWN_SOURCE);
                
            }
        }

        /// <summary>
        /// Keys are compared case-sensitively: "IMDB" gives IMDB, while "imdb" gives
        /// UNKNOWN_SOURCE, which getShowImageHandle treats as finding nothing.
        /// </summary>
        public static ImageSource getImageSourceCode(string imageSourceDescription)
        {
            loadImageSourceHash();

            if (imgSrcHash.ContainsKey(imageSourceDescription))
                return (ImageSource)imgSrcHash[imageSourceDescription];
            else
                return ImageSource.UNKNOWN_SOURCE;
        }
        /// <summary>
        /// Each code appears at most once in the table, so the first match is the only one.
        /// MANUAL_LOOKUP_NO_PROMPT is not in the table and yields "".
        /// </summary>
        public static string getImageSourceDescription(ImageSource imageSrcCd)
        {
            loadImageSourceHash();

            if (imgSrcHash.ContainsValue(imageSrcCd))
            {
                System.Collections.IDictionaryEnumerator enu = imgSrcHash.GetEnumerator();
                while (enu.MoveNext())
                {
                    if ((ImageSource)enu.Value == imageSrcCd)
                        return (string)enu.Key;
                }
                return "";
            }
            else
                return "";

        }

        #endregion
    
        /// <summary>
        /// Runs every listed source and keeps every hit. It then selects thumbNails[0], which is
        /// the first record of the whole list and may come from an earlier call or be an empty
        /// record.
        /// </summary>
        public bool getAllShowImageHandles(string videoLoc, string title, string[] sources)
        {
            bool retVal = false;
            String[] ImageTypes = ImageSourceTypeList;
            foreach(string src in sources)
                retVal = getShowImageHandle(videoLoc, title, src) ? true : retVal;

            if (retVal)
                currentThumbnail = thumbNails[0];

            return retVal;
        }

        /// <summary>
        /// The array order is the priority order: the first source that finds an image ends the
        /// search, and later ones are not tried.
        /// </summary>
        public bool getShowImageHandle(string videoLoc, string title, string[] sources)
        {
            bool retVal = false;
            foreach (string src in sources)
            {
                retVal = getShowImageHandle(videoLoc, title, src);
                if (retVal)
                    break;
            }

            return retVal;
        }
        
        /// <summary>
        /// An unrecognised description becomes UNKNOWN_SOURCE and returns false.
        /// </summary>
        public bool getShowImageHandle(string videoLoc, string title, string imageSourceDescription)
        {
            return getShowImageHandle(videoLoc, title, getImageSourceCode(imageSourceDescription));
        }

        /// <summary>
        /// Each successful branch appends a new record, makes it current and sets its image to
        /// null, so the image is loaded on first read. A failed lookup leaves the current record
        /// unchanged. Composite codes call this method again with single codes.
        /// </summary>
        public bool getShowImageHandle(string videoLoc, string title, ImageSource src)
        {
            WLog.LogMessage("WizThumbnail", "getShowImageHandle()", "Source: " + src + "   Title: " + title);
            
            FileInfo f = null;
            bool foundImage = false;
            string thisDir = "";

            switch (src)
            {
                case ImageSource.LOCAL_MEDIA_ART:
                    thisDir = WizInfo.GBPvrInstallDirectory() + "media/art/" + GenUtil.removeSpecialCharacters(title) + ".jpg";
                    if (System.IO.File.Exists(thisDir))
                    {
                        currentThumbnail = new ThumbnailPointer( src, thisDir, null);
                        thumbNails.Add(currentThumbnail);
                        ThumbnailImage = null;
                        foundImage = true;
                    }
                    break;
                case ImageSource.LOCAL_MOVIE_SRC:
                    try
                    {
                        f = new FileInfo(videoLoc);

                        // Replace swaps every occurrence of the extension text in the path, e.g.
                        // D:\v\show.ts becomes D:\v\show.jpg. A video with no extension makes
                        // Replace throw on the empty old value, and the catch below logs it.
                        thisDir = f.FullName.Replace(f.Extension, ".jpg");

                        if (System.IO.File.Exists(thisDir))
                        {
                            currentThumbnail = new ThumbnailPointer(src, thisDir, null);
                            ThumbnailImage = null;
                            thumbNails.Add(currentThumbnail);
                            foundImage = true;
                        }

                        if (!foundImage)
                        {
                            // Looks for folder.jpg beside the video, e.g. D:\v\show.ts becomes
                            // D:\v\folder.jpg.
                            thisDir = f.FullName.Replace(f.Name, "folder.jpg");
                            if (System.IO.File.Exists(thisDir))
                            {
                                currentThumbnail = new ThumbnailPointer(src, thisDir, null);
                                thumbNails.Add(currentThumbnail);
                                ThumbnailImage = null;
                                foundImage = true;
                            }
                        }

                        // Falls back to the no-prompt lookup, which can also set
                        // mLocalImageLookupDirectory as a side effect.
                        if (!foundImage)
                            foundImage = getShowImageHandle(videoLoc, title, ImageSource.MANUAL_LOOKUP_NO_PROMPT);
                    }
                    catch (Exception err)
                    {
                        WizInfo.LogErrorMessage("WizWebHelper", "getShowImageHandle()", err.Message);
                    }
                    break;
                case ImageSource.IMDB:
                    // A null or blank title gives false without any search. Otherwise the raw
                    // title is tried first, and the cleaned title only when it differs. A match
                    // still counts as a failure unless it has a non-empty thumbnail URL.
                    if (title != null && title.Trim() != "")
                    {
                        ImdbScraper imdb = new ImdbScraper();

                        imdb.LoggingActive = LoggingEnabled;
                        imdb.HIGBrowser = mWebBrowser;

                        foundImage = imdb.SearchForMovie(title);
                        if (!foundImage)
                        {
                            string cleanTitle = GenUtil.removeSpecialCharacters(title);
                            if (title != cleanTitle)
                                foundImage = imdb.SearchForMovie(cleanTitle);
                        }

                        if (foundImage)
                            if ((imdb.getMovieInfo().ThumbnailURL ?? "") != "")
                            {
                                currentThumbnail = new ThumbnailPointer(src, imdb.getMovieInfo().ThumbnailURL, null);
                                thumbNails.Add(currentThumbnail);
                                ThumbnailImage = null;
                                foundImage = true;
                            }
                            else
                                foundImage = false;
                    }
                    break;
                case ImageSource.YAHOO:
                case ImageSource.TVGUIDE:
                case ImageSource.EPGUIDE:
                case ImageSource.THETVDB:
                    // A new grabber is used per call. It tries the raw title first, and the
                    // cleaned title only if the first attempt gave nothing and the two titles
                    // differ.
                    HttpImageGrabber hig = new HttpImageGrabber(false);

                    hig.LogToFile = LoggingEnabled;
                    hig.HIGBrowser = mWebBrowser;
                    string thumbLoc = hig.processTitleRequest(src, title);
                    if (thumbLoc == null || thumbLoc == "")
                    {
                        string cleanTitle = GenUtil.removeSpecialCharacters(title);
                        if (title != cleanTitle)
                            thumbLoc = hig.processTitleRequest(src, cleanTitle);
                    }
                    if (thumbLoc != null && thumbLoc != "")
                    {
                        currentThumbnail = new ThumbnailPointer(src, thumbLoc, null);
                        thumbNails.Add(currentThumbnail);
                        ThumbnailImage = null;
                        foundImage = true;
                    }
                    break;
                case ImageSource.LOCAL_ONLY:
                    // The first test always passes, because foundImage starts false. The order is
                    // media art, then files beside the video, then the lookup folder.
                    if(!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.LOCAL_MEDIA_ART);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.LOCAL_MOVIE_SRC);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.MANUAL_LOOKUP_NO_PROMPT);

                    break;
                case ImageSource.INTERNET_ONLY:
                    // Internet sources are tried in this fixed order, and the first hit stops the
                    // chain.
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.THETVDB);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.EPGUIDE);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.IMDB);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.YAHOO);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.TVGUIDE);

                    break;
                case ImageSource.ALL_SOURCES:
                    foundImage = getShowImageHandle(videoLoc, title, ImageSource.LOCAL_ONLY);
                    if (!foundImage) foundImage = getShowImageHandle(videoLoc, title, ImageSource.INTERNET_ONLY);
                    break;
                case ImageSource.MANUAL_LOOKUP:
                case ImageSource.MANUAL_LOOKUP_NO_PROMPT:
                    // With no video there is no file name to look for.
                    if (string.IsNullOrEmpty(videoLoc))
                        break;
                    // With video D:\v\show.ts and lookup folder E:\art, the path built below is
                    // E:\art\show.jpg.
                    f = new FileInfo(videoLoc);
                    thisDir = f.FullName.Replace(f.Extension, ".jpg");

                    if (mLocalImageLookupDirectory== "")
                       mLocalImageLookupDirectory = f.DirectoryName;

                    if (f.DirectoryName != mLocalImageLookupDirectory)
                        WLog.LogMessage("WizThumbnail", "getShowImageHandle()",
                            "Image dir override. From: " + f.DirectoryName + " To: " + mLocalImageLookupDirectory);


                    thisDir= thisDir.Replace(f.DirectoryName, mLocalImageLookupDirectory);

                    // The dialog is prefilled only when the expected file exists. Cancel returns
                    // false. EndsWith here is case-sensitive, so a file ending in ".JPG" gets the
                    // error box and no record.
                    if (src == ImageSource.MANUAL_LOOKUP)
                    {
                        OpenFileDialog fdlg = new OpenFileDialog();
                        fdlg.InitialDirectory = mLocalImageLookupDirectory;

                        if (System.IO.File.Exists(thisDir))
                            fdlg.FileName = thisDir;
                        else
                            fdlg.FileName = ""; 

                        fdlg.Filter = "jpg image (*.jpg)|*.jpg|All files (*.*)|*.*";
                        fdlg.FilterIndex = 1;
                        fdlg.RestoreDirectory = true;

                        if (fdlg.ShowDialog() == DialogResult.OK)
                        {
                            if (fdlg.FileName.EndsWith(".jpg"))
                            {
                                currentThumbnail = new ThumbnailPointer(src, fdlg.FileName, null);
                                thumbNails.Add(currentThumbnail);
                                ThumbnailImage = null;
                                foundImage = true;
                                WLog.LogMessage("WizThumbnail", "getShowImageHandle()", "User selected location: " + currentThumbnail.ThumbURL);
                            }
                            else
                                System.Windows.Forms.MessageBox.Show("You must select a JPG file for thumbnail image",
                                    "Invalid Thumbnail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            
                        }
                    }
                    else
                    {
                        // Without a prompt, only the exact computed path is accepted.
                        if (System.IO.File.Exists(thisDir))
                        {
                            currentThumbnail = new ThumbnailPointer(src, thisDir, null);
                            thumbNails.Add(currentThumbnail);
                            ThumbnailImage = null;
                            foundImage = true;
                        }
                    }
                    break;

                // UNKNOWN_SOURCE, GENERATED_THUMBNAIL and any other unlisted value find nothing.
                default:

                    break;


            }
            WLog.LogMessage("WizThumbnail", "getShowImageHandle()", "Found: " + foundImage);
            return foundImage;
        }

        /// <summary>
        /// Ignores the parameters, name and size, and returns the current thumbnail the same way as
        /// ThumbnailImage, loading it if needed.
        /// </summary>
        public Image GetImage(System.Collections.Hashtable parameters, string name, int width, int height)
        {
            return ThumbnailImage;
        }

        /// <summary>
        /// Frees images only. The records and the current pointer remain, so a later read may load
        /// images again.
        /// </summary>
        public void Dispose()
        {
            foreach (ThumbnailPointer tmp in thumbNails)
                tmp.Dispose();
        }
    }

    /// <summary>
    /// A mutable holder shared by reference between the list and currentThumbnail, so a change made
    /// through either is seen by both. Its Dispose is a plain method, because the class declares no
    /// interface.
    /// </summary>
    class ThumbnailPointer
    {
        private WizThumbnail.ImageSource srcCd = WizThumbnail.ImageSource.UNKNOWN_SOURCE;
        private string thumbURL = "";
        private System.Drawing.Image thumbImage = null;

        public ThumbnailPointer(WizThumbnail.ImageSource src, string URL, Image img)
        {
            srcCd = src;
            thumbURL = URL;
            thumbImage = img;
        }
        /// <summary>
        /// Clears the field after disposing, so isImageSet reports false and a second call finds
        /// null and does nothing.
        /// </summary>
        public void Dispose()
        {
            
            if (thumbImage != null)
            {
                thumbImage.Dispose();
            }

            ThumbImage = null;

        }

        public WizThumbnail.ImageSource SrcCd { get { return srcCd; } set { srcCd = value; } }
        public string ThumbURL { get { return thumbURL; } set { thumbURL = value; } }
        public System.Drawing.Image ThumbImage { get { return thumbImage; } set { thumbImage = value; } }
        /// <summary>
        /// Reading Height on a disposed Image throws, so this returns false both for null and for a
        /// disposed image, and true only for an image still in use.
        /// </summary>
        public bool isImageSet 
        { 
            get
            {
                int tmpHeight = -1;
                
                if (thumbImage != null)
                {
                    try
                    {
                        tmpHeight = thumbImage.Height;
                    }
                    catch
                    {
                        WizInfo.LogErrorMessage("WizThumbnail", "isImageSet", "Invalid image for " + thumbURL);
                        tmpHeight = -1;
                    }
                }
                return tmpHeight != -1;
            }
        }
    }

}
