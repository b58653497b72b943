/*
 * Looks up a TV episode on the TheTvDb web service and fills a MovieInfo with its details. A title
 * is first split into a show part and an episode part. SearchForShow then fetches the list of
 * matching series, and for each series whose name starts with the show name,
 * SearchSeriesForEpisode downloads the series zip, extracts its en.xml and matches the episode by
 * season/episode number or by the end of its title. Both the series list and the zip are cached on
 * disk in the series directory for about a day. Each search begins with Reset, and results are
 * read afterwards through getMovieInfo, PotentialSeriesHits and EpisodeList.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using java.io;
using java.util.zip;

namespace WizUtilities.WizWebHelper
{
    public class TheTvDbScraper : AWizScraper
    {
        /// <summary>
        /// URL path templates appended to the mirror URL; {0} and {1} are filled by string Replace
        /// calls, not by string.Format.
        /// </summary>
        private const string scGET_MIRRORS = "/api/{0}/mirrors.xml";
        private const string scGET_LANGUAGES = "/api/{0}/languages.xml";
        private const string scGET_SERIESBYNAME = "/api/GetSeries.php?seriesname={0}";
        private const string scGET_SERIESDATA = "/api/{0}/series/{1}/all/en.zip";
        private const string scGET_EPISODE_DETAIL = "/api/{0}/episodes/{1}/en.xml";

        /// <summary>
        /// Season and episode parsed by SetSeasonAndEpisodeNumbers; -1 means no usable pair was
        /// found in the last string it parsed.
        /// </summary>
        private int mSeasonNo = -1;
        private int mEpisodeNo = -1;
        private string scTV_MIRRORURL = "http://thetvdb.com";
        private string scAPI_KEY = "YOUR_THETVDB_API_KEY";
        private MovieInfo mMovieInfo = null;
        private string mCurrentSeries = "";
        /// <summary>
        /// Cache directory shared by the series-list text files, the per-series zips and the
        /// extracted XML files.
        /// </summary>
        private string mSeriesDir = "";
        /// <summary>
        /// Both lists stay null until the first Reset, which SearchForShow calls; the constructor
        /// does not create them.
        /// </summary>
        private ArrayList mPotentialSeriesHits = null;
        private ArrayList mEpisodeList = null;

        public TheTvDbScraper()
        {
            // The cache lives under the plugin directory in common/seriesInfo/.
            mSeriesDir = WizInfo.GBPvrPluginDirectory() + "common/seriesInfo/";
        }

        /// <summary>
        /// Matches a string made only of digits; the pattern also accepts an empty string, but
        /// callers split with RemoveEmptyEntries, so they never pass one.
        /// </summary>
        private bool isNumeric(string token) 
        {
            return System.Text.RegularExpressions.Regex.IsMatch(token, @"^\d*$");
        }

        public ArrayList PotentialSeriesHits
        {
            get { return mPotentialSeriesHits; }
        }

        public ArrayList EpisodeList
        {
            get { return mEpisodeList; }
        }

        public MovieInfo getMovieInfo()
        {
            return mMovieInfo;
        }

        /// <summary>
        /// Returns "show|episode" when an episode part can be found, otherwise the title unchanged.
        /// Parsing also leaves mSeasonNo and mEpisodeNo set by the last SetSeasonAndEpisodeNumbers
        /// call.
        /// </summary>
        public string ParseAndReturnDelimitedSeriesEpisode(string title)
        {
            string show = "";
            string episode = "";

            //- Parse the incoming filename, as it's generally delimited.
            string[] namePortions = title.Split(new char[5] { '.', ' ', '_', '-', '|' }, StringSplitOptions.RemoveEmptyEntries);
            // The first portion always goes to the show, so a leading number is never taken as the
            // episode. For example, "Lost.S01E02.Pilot" gives show "Lost" and episode "S01E02",
            // and the portions after it are dropped.
            foreach (string portion in namePortions)
            {
                if (show != "")
                {
                    //- Once we encounter the "episode naturally delimited" location, let's stop and process the remaining portions
                    if (SetSeasonAndEpisodeNumbers(portion))
                    {
                        episode = portion;
                        break;
                    }
                    show = show + " " + portion;
                }
                else
                {
                    show = show + " " + portion;
                }
            }

            // Fallback: an explicit pipe separator; only the first two pieces are used.
            if (episode == "")
            {
                namePortions = title.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (namePortions.Length > 1)
                {
                    show = namePortions[0];
                    episode = namePortions[1];
                }
            }

            // Last fallback: split at the first dash, so a show name that itself contains a dash
            // is cut short.
            if (episode == "")
            {
                int ndxDash = title.IndexOf('-');
                if (ndxDash > -1)
                {
                    show = title.Substring(0, ndxDash);
                    episode = title.Substring(ndxDash+1);
                }
            }

            if (episode != "")
            {
                return show.Trim() + "|" + episode.Trim();
            }
            
            return title;
        }

        public bool SearchForShow(string showName, string episodeName)
        {
            if (LoggingActive) WizInfo.LogMessage("TheTvDbScraper", "SearchForShow(\"" + showName + "\", \"" + episodeName + "\")", "BEGIN");

            bool isFound = false;
            string seriesHtml = null;

            //- Reset is necessary to prevent issues from caching in "static data".  Was getting 
            //  so frustrated providing coding alternatives that I just said, ENOUGH!
            Reset();

            filterShowName(showName);
            // The series list is cached per show name, so different spellings of one show get
            // separate cache files.
            string fileName = mSeriesDir + showName + "_SeriesInfo.txt";
            // Stale cache files are deleted inside FileExistsAndIsRecent, so a false result here
            // also means no old file is left behind.
            bool fileIsPresent = FileExistsAndIsRecent(fileName, 1);

            if (fileIsPresent)
            {
                try
                {
                    if(LoggingActive) WizInfo.LogErrorMessage("TheTvDbScraper","SearchForShow()","Getting cached series info: " + fileName);
                    seriesHtml = System.IO.File.ReadAllText(fileName);
                    if(LoggingActive) WizInfo.LogErrorMessage("TheTvDbScraper","SearchForShow()","Cache load successful.");
                }
                catch (Exception ex)
                {
                    WizInfo.LogErrorMessage("TheTvDbScraper", "SearchForShow()", "Unable to retrieve cache: " + ex.Message);
                    seriesHtml = null;
                }
            }
            else
            {
                string tgtUrlStr = scTV_MIRRORURL + scGET_SERIESBYNAME.Replace("{0}", System.Web.HttpUtility.UrlEncode(showName));
                DebugLog("SearchForShow()", "Series URL: " + tgtUrlStr);

                seriesHtml = ProcessHttpRequest(tgtUrlStr);

                // Only a non-empty reply is written to the cache; a failed write is logged and the
                // search continues with the downloaded text.
                if (seriesHtml != null && seriesHtml.Length > 0)
                {
                    try
                    {
                        Directory.CreateDirectory(mSeriesDir);
                        System.IO.File.WriteAllText(fileName, seriesHtml);
                        if (LoggingActive) WizInfo.LogMessage("TheTvDbScraper", "SearchForShow()", "Cached series info: " + fileName);
                    }
                    catch (Exception)
                    {
                        WizInfo.LogErrorMessage("TheTvDbScraper", "SearchForShow()", "Unable to cache series info: " + fileName);
                    }
                }
            }

            if (seriesHtml == null || seriesHtml.Length == 0)
            {
                if (LoggingActive) WizInfo.LogMessage("TheTvDbScraper", "SearchForShow()", "Series not found on TheTvDb.");
                return isFound;
            }

            //# Having received XML back from the TheTvDb web service, the next step is to turn the XML back into an XmlNode that we
            //# can search through to determine if our episode is in the list.
            XmlNodeList showNodes = null;
            showNodes = ProcessXPathQuery(seriesHtml, "/Data/Series");

            if (showNodes != null)
            {
                DebugLog("SearchForShow()", showNodes.Count + " series entries found.");
                
                foreach (XmlNode show in showNodes)
                {
                    string seriesName = GetNodeInnerText(show, "//SeriesName");
                    // Updated for every series examined, so after the loop it holds the last
                    // series name looked at, matched or not.
                    mCurrentSeries = seriesName;
                    DebugLog("SearchForShow()", "Check series: " + seriesName);
                    // Case-insensitive prefix match: "star" matches "Star Trek" and "Stargate".
                    // After a success the loop breaks, so only the first series that yields the
                    // episode is used.
                    if (seriesName.ToLower().StartsWith(showName.ToLower()) && !isFound)
                    {
                        DebugLog("SearchForShow()", "Found potential series match.");
                        isFound = SearchSeriesForEpisode(seriesHtml, show.CloneNode(true), episodeName);
                        if (!isFound)
                        {
                            // Series that matched by name but lacked the episode are kept as
                            // suggestions along with the names that did not match.
                            mPotentialSeriesHits.Add(seriesName);
                        }
                        else
                        {
                            // A successful match clears the suggestions, so a non-empty
                            // PotentialSeriesHits means nothing was found.
                            mPotentialSeriesHits = new ArrayList();
                            break;
                        }
                    }
                    else
                    {
                        mPotentialSeriesHits.Add(seriesName);
                    }
                }
            }

            return isFound;
        }

        private bool SearchSeriesForEpisode(string seriesHtml, XmlNode seriesNode, string episodeName)
        {
            bool isFound = false;
            DebugLog("SearchSeriesForEpisode()", "Episode: " + episodeName);
            DebugLog("SearchSeriesForEpisode()", "Series dir: " + mSeriesDir);

            //- Safety mechanism -> just in case it's needed.
            try
            {
                Directory.CreateDirectory(mSeriesDir);
            }
            catch (Exception ex)
            {
                WizInfo.LogErrorMessage("TheTvDbScraper", "SearchSeriesForEpisode()", ex.Message);
            }
            string showId = GetNodeInnerText(seriesNode, "//id");

            // The zip is cached per series id, so every series has its own download while the
            // extracted en.xml is shared and overwritten.
            string tgtZipName = mSeriesDir + showId + "_series.zip";
            string tgtSeriesDownloadUrl = scTV_MIRRORURL + scGET_SERIESDATA;
            tgtSeriesDownloadUrl = tgtSeriesDownloadUrl.Replace("{0}", scAPI_KEY);
            tgtSeriesDownloadUrl = tgtSeriesDownloadUrl.Replace("{1}", showId);
            DebugLog("SearchSeriesForEpisode()", "Target URL: " + tgtSeriesDownloadUrl + ", Target Zip: " + tgtZipName);

            string showsHtml = null;
            bool useCache = FileExistsAndIsRecent(tgtZipName, 1);
            if(!useCache)
            {
                DebugLog("SearchSeriesForEpisode()", "Retrieve series zip from TheTvDb");
                // A successful download makes the new file usable at once, just like a fresh cache
                // hit.
                useCache = ProcessHttpDownloadRequest(tgtSeriesDownloadUrl, tgtZipName);
            }

            if (useCache)
            {
                DebugLog("SearchSeriesForEpisode()", "Unzip " + tgtZipName);
                // Extraction errors are only logged; a missing en.xml then shows up as a read
                // failure that nulls showsHtml.
                ExtractZipFiles(tgtZipName, mSeriesDir);
                try
                {
                    showsHtml = System.IO.File.ReadAllText(mSeriesDir + "en.xml");
                }
                catch
                {
                    showsHtml = null;
                }
            }

            if(showsHtml == null)
            {
                DebugLog("SearchSeriesForEpisode()", "Unable to locate/process series info");
                return isFound;
            }

            XmlNodeList episodeNodes = null;
            // The name is lower-cased and made XML-safe, then &quot; and &apos; are turned back
            // into plain characters so that titles with quotes still compare as text.
            string sanitizedEpisodeName = GenUtil.makeXmlSafeString(episodeName.ToLower());
            sanitizedEpisodeName = sanitizedEpisodeName.Replace("&quot;","\"");
            sanitizedEpisodeName = sanitizedEpisodeName.Replace("&apos;","'");

            bool hasSeasonAndEpisode = SetSeasonAndEpisodeNumbers(episodeName);

            if (hasSeasonAndEpisode)  //## Yes? then directly query the zipped xml.
            {
                // For season 2, episode 5 the query becomes "//Episode[SeasonNumber=2 and
                // EpisodeNumber=5]".
                string searchStr = "//Episode[SeasonNumber={0} and EpisodeNumber={1}]";
                searchStr = searchStr.Replace("{0}", mSeasonNo.ToString());
                searchStr = searchStr.Replace("{1}", mEpisodeNo.ToString());

                //## Should return exactly one "Episode" or zero episodes if the Season/Episode doesn't exist.
                episodeNodes = ProcessXPathQuery(showsHtml, searchStr);

                if (episodeNodes != null)
                {
                    // An empty result makes the indexer return null, which gives an empty title,
                    // and the check below then drops the result.
                    XmlNode firstEpisode = episodeNodes[0];
                    string nextReleaseTitle = firstEpisode == null ? "" : GetNodeInnerText(firstEpisode, "/EpisodeName");
                    nextReleaseTitle = SanitizeToken(nextReleaseTitle);
                    // The numbered hit is kept only if the requested name ends with its title.
                    // Otherwise the search falls back to scanning every episode, which handles a
                    // number that points at a different episode.
                    if (!sanitizedEpisodeName.EndsWith(nextReleaseTitle.ToLower()) || nextReleaseTitle == "")
                    {
                        episodeNodes = null;
                    }
                }
            }

            //## If we have not yet found episodes (possible they wanted to hit us with "just an episode name"
            if(episodeNodes == null)
            {
                episodeNodes = ProcessXPathQuery(showsHtml, "//Episode");
            }
            
            //## ELSE build the series URL that will allow us to query the TheTvDb shows database for a match.
            if(episodeNodes == null)
            {
                // Only reached when the whole-series query returns null, which ProcessXPathQuery
                // does after a parse or query error.
                tgtSeriesDownloadUrl = scTV_MIRRORURL + scGET_EPISODE_DETAIL;
                tgtSeriesDownloadUrl = tgtSeriesDownloadUrl.Replace("{0}", showId);
                tgtSeriesDownloadUrl = tgtSeriesDownloadUrl.Replace("&episodename={1}", "");
                tgtSeriesDownloadUrl = tgtSeriesDownloadUrl.Replace("{2}", "7");
                showsHtml = ProcessHttpRequest(tgtSeriesDownloadUrl);
                if(showsHtml == null)
                    return isFound;

                episodeNodes = ProcessXPathQuery(showsHtml, "//Episode/EpisodeName");
                if(episodeNodes == null)
                    return isFound;
            }

            // Stays -1 unless some episode title matches, which decides whether any detail is
            // built.
            int episodeIndex = -1;
            XmlNode bestMatchNode = null;
            int ndx = 0;
            string recordName = "";

            if(episodeNodes.Count > 0)
            {
                DebugLog("SearchSeriesForEpisode()",episodeNodes.Count + " episodes located.  Attempt to locate: " + episodeName);

                episodeIndex = -1;
                recordName = "";
                foreach(XmlNode episodeNode in episodeNodes)
                {
                    // ndx is 1-based, so the stored position is one above the list index used
                    // later.
                    ndx++;
                    recordName = SanitizeToken(GetNodeInnerText(episodeNode, "/EpisodeName"));
                    DebugLog("SearchSeriesForEpisode()", "Match episode to: " + recordName);
                    // Suffix match on lower-cased text: "S01E02 - Pilot Part 2" matches the record
                    // "Pilot Part 2". Empty titles never match, because every string ends with "".
                    if (sanitizedEpisodeName.EndsWith(recordName.ToLower()) && recordName != "")
                    {
                        // No break, so when several titles match, the last one in the list wins.
                        episodeIndex = ndx;
                    }
                    else
                    {
                        // Titles that do not match are collected for EpisodeList so the caller can
                        // offer alternatives.
                        if(recordName != "") mEpisodeList.Add(recordName);
                    }
                }
            }

            if (episodeIndex >= 0)
            {
                DebugLog("SearchSeriesForEpisode()", "Episode found.  Retrieve data.");
                // The 1-based position counted in the loop is a position in episodeNodes, which a
                // season/episode query narrows, so the matched node is taken from that list.
                bestMatchNode = episodeNodes[episodeIndex - 1].CloneNode(true);
                recordName = GetNodeInnerText(bestMatchNode, "EpisodeName");
                mEpisodeList.Add(recordName);

                // Builds mMovieInfo from the matched episode node and the series data in the same
                // en.xml.
                isFound = GetEpisodeDetail(seriesHtml, showsHtml, bestMatchNode);

                if (isFound)
                {
                    //- Not really the episode thumbnail, but it's better than nothing.
                    if (mMovieInfo != null && mMovieInfo.ThumbnailURL == "")
                    {
                        XmlNodeList seriesInfo = ProcessXPathQuery(showsHtml, "Data/Series");
                        if (seriesInfo != null)
                        {
                            string tmpBannerImage = GetNodeInnerText(seriesInfo[0], "poster");
                            if(tmpBannerImage != "")
                                mMovieInfo.ThumbnailURL = scTV_MIRRORURL + "/banners/" + tmpBannerImage;
                        }
                    }
                }
            }

            // The list is sorted so alternatives come out in alphabetical order.
            mEpisodeList.Sort();
            // Deletes the extracted XML files but keeps the zip, so the next lookup within the
            // cache window skips the download.
            RemoveFiles(mSeriesDir, "*.xml");
            return isFound;
        }

        /// <summary>
        /// Finds a season/episode pair in free text, stores it in mSeasonNo and mEpisodeNo, and
        /// returns true only when both are at least 1. Otherwise both fields are reset to -1.
        /// </summary>
        private bool SetSeasonAndEpisodeNumbers(string episodeName)
        {
            mSeasonNo = -1;
            mEpisodeNo = -1;
            string[] inPortions = episodeName.Split(new char[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string portion in inPortions)
            {
                if (isNumeric(portion))
                {
                    int x = -1;
                    try { x = Convert.ToInt32(portion); }
                    catch { }

                    // A plain number is read as season times 100 plus episode: "205" gives season
                    // 2, episode 5. "42" gives season 0, so scanning continues.
                    mSeasonNo = x/100;
                    mEpisodeNo = x%100;
                    // The scan stops early only when both parts are positive; a later token can
                    // still overwrite a weak reading.
                    if (mSeasonNo > 0 && mEpisodeNo > 0)
                    {
                        break;
                    }
                }
                else
                {
                    // Splitting on S, E and X lets "S02E05", "2x05" and "s2e5" all yield the two
                    // numbers 2 and 5. The token must give exactly two numeric pieces.
                    string[] eps = portion.ToUpper().Split(new char[] { 'S', 'E', 'X' }, StringSplitOptions.RemoveEmptyEntries);
                    if (eps.Length == 2)
                    {
                        if (isNumeric(eps[0]) && isNumeric(eps[1]))
                        {
                            mSeasonNo = Convert.ToInt32(eps[0]);
                            mEpisodeNo = Convert.ToInt32(eps[1]);
                            break;
                        }
                    }
                }
            }

            if (mSeasonNo >= 1 && mEpisodeNo >= 1)
                return true;

            mSeasonNo = -1;
            mEpisodeNo = -1;
            return false;
        }

        /// <summary>
        /// Decodes &amp;lt; and &amp;gt; and then strips any &lt;...&gt; markup, so HTML inside an
        /// episode title does not stop a match. A null token would fail at Trim.
        /// </summary>
        private string SanitizeToken(string token)
        {
            if (token != null)
            {
                token = token.Replace("&lt;", "<");
                token = token.Replace("&gt;", ">");
                token = RemoveTokens(token, "<", ">");
            }
            return token.Trim();
        }

        /// <summary>
        /// Removes every span from begToken through the next endToken. For example, "a&lt;b&gt;c"
        /// becomes "ac".
        /// </summary>
        private string RemoveTokens(string inString, string begToken, string endToken)
        {
            string outString = inString;
            if (outString != null)
            {
                int ndxBeg = outString.IndexOf(begToken);
                while (ndxBeg >= 0)
                {
                    int ndxEnd = outString.IndexOf(endToken);
                    // The loop stops when no end marker follows the start marker, leaving an
                    // unclosed "<" in place.
                    if (ndxEnd > ndxBeg)
                    {
                        // The string is re-searched from the start after each cut because the
                        // earlier indexes no longer apply.
                        outString = outString.Substring(0, ndxBeg) + outString.Substring(ndxEnd + 1);
                        ndxBeg = outString.IndexOf(begToken);
                    }
                    else
                        ndxBeg = -1;
                }
            }
            return outString;
        }

        /// <summary>
        /// Deletes each matching file on its own; a file that cannot be deleted is skipped
        /// silently.
        /// </summary>
        private void RemoveFiles(string tgtDir, string tgtPattern)
        {
            string[] allFiles = Directory.GetFiles(tgtDir, tgtPattern);
            foreach (string ele in allFiles)
            {
                try
                {
                    System.IO.File.Delete(ele);
                }
                catch { }
            }
        }

        /// <summary>
        /// Episode fields are read by child names relative to the episode node. Series fields come
        /// from the first Series element of the same XML. It returns true whenever it finishes.
        /// </summary>
        private bool GetEpisodeDetail(string seriesHtml, string episodeHtml, XmlNode episodeNode)
        {
            string episodeId = GetNodeInnerText(episodeNode, "id");
            string episodeName = GetNodeInnerText(episodeNode, "EpisodeName");
            string seasonId = GetNodeInnerText(episodeNode, "seasonid");
            string season = GetNodeInnerText(episodeNode, "SeasonNumber");
            string episodeNumber = GetNodeInnerText(episodeNode, "EpisodeNumber");
            string firstAired = GetNodeInnerText(episodeNode, "FirstAired");
            string guestStars = GetNodeInnerText(episodeNode, "GuestStars");
            string director = GetNodeInnerText(episodeNode, "Director");
            string writer = GetNodeInnerText(episodeNode, "Writer");
            string overview = GetNodeInnerText(episodeNode, "Overview");
            string filename = GetNodeInnerText(episodeNode, "filename");

            XmlNodeList showPtrNode = ProcessXPathQuery(episodeHtml, "//Series");
            // Assumes the XML contains a Series element; the node list is indexed without a check.
            XmlNode showPtr = showPtrNode[0];

            string seriesName = GetNodeInnerText(showPtr, "SeriesName");
            string network = GetNodeInnerText(showPtr, "Network");
            string runTime = GetNodeInnerText(showPtr, "Runtime");
            string genre = GetNodeInnerText(showPtr, "Genre");
            string actors = GetNodeInnerText(showPtr, "Actors");
            string seriesOverview = GetNodeInnerText(showPtr, "Overview");
            

            MovieInfo episode = new MovieInfo();
            episode.Cast = Cleanup(actors);
            // Guest stars are added on their own labelled line after the regular cast.
            if(guestStars != "") episode.Cast = episode.Cast + Environment.NewLine + "  -- GUEST STARS:" + Cleanup(guestStars);
            episode.Company = network;
            episode.Director = Cleanup(director);
            episode.Episode = episodeName;
            episode.SeasonNumber = season;
            episode.EpisodeNumber = episodeNumber;
            episode.Genres = Cleanup(genre);
            // A blank episode overview falls back to the series overview.
            episode.PlotOutline = overview.Trim() == "" ? seriesOverview : overview;
            episode.ReleaseDate = firstAired;
            episode.RunTime = runTime;
            episode.Title = seriesName;
            episode.Writers = Cleanup(writer);
            // The image file name is made into a full URL under the mirror's banners path.
            if (filename.Trim() != "") episode.ThumbnailURL = scTV_MIRRORURL + "/banners/" + filename;

            // Stored only here; getMovieInfo returns null until a search reaches this point.
            mMovieInfo = episode;
            DebugLog("GetEpisodeDetail()", episode.ToString(DebugMode));
            return true;
        }

        /// <summary>
        /// Turns pipe-separated lists into comma-separated text and removes one leading and one
        /// trailing comma. For example, "|A|B|" becomes "A,B".
        /// </summary>
        private string Cleanup(string token)
        {
            token = token.Replace("|", ",");
            if (token.StartsWith(","))
                token = token.Substring(1);
            if (token.EndsWith(","))
                token = token.Substring(0, token.Length - 1);
            return token;
        }

        /// <summary>
        /// Returns the inner text of the node selected by xpath, or "" when nothing is selected. A
        /// blank xpath returns the base node's own text.
        /// </summary>
        private string GetNodeInnerText(XmlNode baseNode, string xpath)
        {
            // The query runs against a deep copy of baseNode rather than the node itself.
            XmlNode tmpNode = baseNode.CloneNode(true);
            if (xpath.Trim() != "")
                tmpNode = tmpNode.SelectSingleNode(xpath);
            if (tmpNode != null)
                return tmpNode.InnerText;

            return "";
        }

        /// <summary>
        /// Creates fresh result lists and clears the last MovieInfo so nothing carries over from an
        /// earlier search.
        /// </summary>
        public override void Reset()
        {
            mMovieInfo = null;
            mPotentialSeriesHits = new ArrayList();
            mEpisodeList = new ArrayList();
        }

        /// <summary>
        /// True when the file exists and is not too old. A file found to be too old is deleted, and
        /// false is returned.
        /// </summary>
        private bool FileExistsAndIsRecent(string fileName, int numDays)
        {
            bool fileIsPresent = System.IO.File.Exists(fileName);
            if (fileIsPresent)
            {
                //## If the date & time are greater than the last time, ignore our cached version.
                FileInfo tempFile = new FileInfo(fileName);
                // TimeSpan.Days counts whole days, so with numDays 1 a file created 1 day 23 hours
                // ago is still used and one 2 days old is not. The age is measured from the
                // creation time, not the last write.
                if ((System.DateTime.Now - tempFile.CreationTime).Days > numDays)
                {
                    DebugLog("FileExistsAndIsRecent()", "File (" + fileName + ") exists, but more than " + numDays + " day old, returning FALSE.");
                    try { tempFile.Delete(); }
                    catch { }
                    fileIsPresent = false;
                }
            }

            return fileIsPresent;
        }

        /// <summary>
        /// Copies every non-directory entry of the zip into destinationPath, keeping each entry's
        /// relative folder. The first error is logged, and the remaining entries are skipped.
        /// </summary>
        private void ExtractZipFiles(string zipFileName, string destinationPath)
        {
            ZipFile zipfil = null;
            try
            {
                zipfil = new ZipFile(zipFileName);
                System.Collections.Generic.List<ZipEntry> allEntries = GetZippedFiles(zipfil);
                foreach (ZipEntry element in allEntries)
                {
                    //## Want to skip any nested folders (possibly renaming them) but still pull the zip elements out.
                    if (!element.isDirectory())
                    {
                        // Entry paths are joined under the destination, and the check below
                        // rejects any that resolve outside it, such as names with "..".
                        string entryDir = destinationPath + "\\" + Path.GetDirectoryName(element.getName());
                        string entryPath = Path.Combine(entryDir, Path.GetFileName(element.getName()));
                        if (!IsInsideFolder(destinationPath, entryPath))
                        {
                            DebugLog("ExtractZipFiles()", "Skipping zip entry outside of " + destinationPath + ": " + element.getName());
                            continue;
                        }
                        java.io.InputStream instream = zipfil.getInputStream(element);
                        try
                        {
                            Directory.CreateDirectory(entryDir);
                            FileOutputStream outstream = new FileOutputStream(entryPath);
                            try
                            {
                                // Copies in 7 KB chunks until the stream's read returns a negative
                                // value at end of stream.
                                int len = 0; sbyte[] buffer = new sbyte[1024 * 7];
                                while ((len = instream.read(buffer)) >= 0)
                                {
                                    outstream.write(buffer, 0, len);
                                }
                            }
                            finally
                            {
                                outstream.close();
                            }
                        }
                        finally
                        {
                            instream.close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WizInfo.LogErrorMessage("WizWebHelper", "ExtractZipFiles()", ex.Message);
            }
            finally
            {
                // The zip file is closed whether extraction succeeded or threw.
                if (zipfil != null) zipfil.close();
            }
        }

        /// <summary>
        /// Both paths are made absolute and normalised before the comparison, and the compare
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator keeps a sibling folder such as "seriesInfo2" from passing as
            // inside "seriesInfo".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the zip's entry enumeration into a list so extraction can iterate it with
        /// foreach.
        /// </summary>
        private System.Collections.Generic.List<ZipEntry> GetZippedFiles(ZipFile zipfil)
        {
            System.Collections.Generic.List<ZipEntry> tempArray = new System.Collections.Generic.List<ZipEntry>();
            java.util.Enumeration zipFiles = zipfil.entries();
            while (zipFiles.hasMoreElements())
            {
                ZipEntry tempEntry = (ZipEntry)zipFiles.nextElement();
                tempArray.Add(tempEntry);
            }
            return tempArray;
        }

        /// <summary>
        /// Writes only when DebugMode is set.
        /// </summary>
        private void DebugLog(string method, string msg)
        {
            if (DebugMode) WizInfo.LogMessage("WizWebHelper", method, msg);
        }

        /// <summary>
        /// Parses the text as XML and runs the query. It returns null when parsing or the query
        /// throws, and callers treat null as "nothing found".
        /// </summary>
        private XmlNodeList ProcessXPathQuery(string html, string query)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the downloaded XML are not
            // fetched.
            doc.XmlResolver = null;
            XmlNodeList nodeList = null;
            try
            {
                doc.LoadXml(html);
                nodeList = doc.SelectNodes(query);
                if (nodeList == null)
                {
                    if(LoggingActive) StatusNotification("XPath (" + query + ") : Returns 0 nodes.");
                }
                else
                {
                    if(LoggingActive) StatusNotification("XPath (" + query + ") : Returns " + nodeList.Count + " nodes.");
                }
            }
            catch (System.Exception ex)
            {
                if(LoggingActive) StatusNotification("XPath (" + query + ") : ERROR-" + ex.Message);
                WizInfo.LogMessage("TheTvDbScraper", "ProcessXPathQuery", "EXCEPTION: " + ex.Message, WizInfo.LOGLVL.VERBOSE);
                WizInfo.LogMessage("TheTvDbScraper", "ProcessXPathQuery", "           " + query, WizInfo.LOGLVL.VERBOSE);
            }
            return nodeList;
        }
    }
}
