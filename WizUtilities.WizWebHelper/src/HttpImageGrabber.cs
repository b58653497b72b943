/*
 * Looks up a thumbnail image URL for a show or movie title from one of several web sources chosen
 * by a WizThumbnail.ImageSource value. processTitleRequest dispatches to TheTvDbScraper or
 * ImdbScraper, a cached epguides listing, or HTML scraping of TVGuide or Yahoo search and detail
 * pages. Every page is fetched through ProcessHttpRequest, which can first drive an attached
 * WebBrowser and then downloads the HTML with one shared WebClient. Scraping rests on
 * parseStringForValue, which pulls out the text between two marker strings. Progress goes to the
 * console and, when a status label is set, to that label, with message pumping so the UI repaints
 * during the synchronous work.
 */
using System;
using System.Collections.Generic;
using System.Net;
using HtmlAgilityPack;

using System.Web;
using System.Windows.Forms;


using System.IO;

using WizUtilities;

namespace WizUtilities.WizWebHelper
{
    /// <summary>
    /// One instance holds the WebClient, optional browser and status label; the epguides title
    /// cache is static and shared by all instances.
    /// </summary>
    public class HttpImageGrabber
    {
        /// <summary>
        /// Source names appended to the "Image FOUND." log message when a URL is found.
        /// </summary>
        private const string scEPGUIDE_NAME = "EPGuide";
        private const string scTVGUIDE_NAME = "TVGuide";

        private const string scTVGUIDE_URL = "http://www.tvguide.com";

        private const string scYAHOO_NAME = "Yahoo";
        private const string scYAHOO_URL = "http://movies.yahoo.com/mv/search?p=";
        /// <summary>
        /// Text on a Yahoo results page that means the search found nothing; processYahooRequest
        /// then returns an empty string.
        /// </summary>
        private const string scYAHOO_NOMATCHES = "Sorry, no matches were found";

        private static string scIMAGE_ISAVAILABLE = "    Image FOUND.";
        
        /// <summary>
        /// Maps a series title, with bracketed extras removed, to its epguides base URL; filled
        /// once by loadEPGuideCache when empty and kept for the life of the process.
        /// </summary>
        private static Dictionary<string, string> epguide = new Dictionary<string, string>();

        private WebBrowser mWebBrowser = null;
        private ToolStripStatusLabel mStatusCtl = null;
        private StreamWriter mConsoleSWO = null;

        /// <summary>
        /// This is a way for the client to capture any general console messages.
        /// </summary>
        private TextWriter mConsoleSAVE = System.Console.Out;
        private bool mbLogToFile = true;

        /// <summary>
        /// Shared by every request; OpenHttpReader replaces it with a new client after a
        /// WebException.
        /// </summary>
        private WebClient mClient = new WebClient();

        /// <summary>
        /// Write-only; when set, ProcessHttpRequest also navigates this browser to each URL before
        /// downloading it.
        /// </summary>
        public WebBrowser HIGBrowser
        {
            set { mWebBrowser = value; }
        }
        public bool LogToFile
        {
            get { return mbLogToFile; }
            set { mbLogToFile = value; }
        }

        public HttpImageGrabber(bool logToFile)
        {
            // wire up Event Handler to address libraries
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Removed before it is added, so the AppDomain holds the handler once however many
            // instances are made.
            currentDomain.AssemblyResolve -= new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);
            currentDomain.AssemblyResolve += new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);

            // Only stores the logging flag through the LogToFile property.
            init(logToFile);
        }
        public void setStatusControl(ToolStripStatusLabel ctl)
        {
            mStatusCtl = ctl;
        }
        /// <summary>
        /// Opens and immediately closes a reader on the TVGuide home page; a failure is only
        /// logged.
        /// </summary>
        public void InitHttpConnection()
        {
             StreamReader srSearch = OpenHttpReader(scTVGUIDE_URL);
            CloseHttpReader(srSearch);
        }
        /// <summary>
        /// When append is false the label text is replaced, otherwise msg is added to it;
        /// Application.DoEvents lets the label repaint while the caller keeps the UI thread busy.
        /// </summary>
        private void ReflectStatus(string msg, bool append)
        {
            if (mStatusCtl != null)
            {
                if (append)
                    mStatusCtl.Text += msg;
                else
                    mStatusCtl.Text = msg;
                Application.DoEvents();
            }
        }
        // with time stamp
        private void LogWriteLine()
        {
            LogWriteLine("");
        }
        /// <summary>
        /// The short-time stamp is written only when mConsoleSWO is set; the status label is
        /// overwritten with the bare message either way.
        /// </summary>
        private void LogWriteLine(string msg)
        {
            if (mConsoleSWO != null)
                System.Console.WriteLine("{0:t}- {1:s}", DateTime.Now, msg);
            else
                System.Console.WriteLine(msg);
            ReflectStatus(msg, false);
        }
        /// <summary>
        /// Appending an empty string leaves the label text as it is but still pumps UI messages.
        /// </summary>
        private void LogEndLine()
        {
            System.Console.WriteLine();
            ReflectStatus("", true);
        }
        // without time stamp
        private void LogWrite(string msg)
        {
            LogWrite(msg, false);
        }
        /// <summary>
        /// startNewLine chooses both the time stamp (when mConsoleSWO is set) and whether the
        /// status label is replaced (true) or appended to (false).
        /// </summary>
        private void LogWrite(string msg, bool startNewLine)
        {
            if (mConsoleSWO != null)
                if (startNewLine)
                    System.Console.Write("{0:t}- {1:s}", DateTime.Now, msg);
                else
                    System.Console.Write(msg);
            else
                System.Console.Write(msg);

            ReflectStatus(msg, !startNewLine);
        }
        /// <summary>
        /// Returns null on a WebException instead of throwing, so every caller must check the
        /// reader.
        /// </summary>
        private StreamReader OpenHttpReader(string inURL)
        {
            StreamReader reader = null;

            try
            {
                Stream mStream = mClient.OpenRead(inURL);
                reader = new StreamReader(mStream);
            }
            catch (WebException e)
            {
                LogEndLine();
                LogWriteLine("OpenHttpReader ERROR: " + e.Message + System.Environment.NewLine +
                             "               URL:" + inURL);
                // The failed client is dropped and a new one created so later requests start from
                // a fresh WebClient.
                mClient.Dispose();
                mClient = new WebClient();
            }
            return reader;
            
        }


        /// <summary>
        /// Returns the whole response body, or null when the download failed.
        /// </summary>
        private string ProcessHttpRequest(string targetURL)
        {
            LogWriteLine("ProcessHttpRequest(" + targetURL + ")");
            string htmlBuffer = null;

            if (mWebBrowser != null)
            {
                // The browser only displays the page; the returned HTML always comes from the
                // separate WebClient download below.
                mWebBrowser.Url = new Uri(targetURL);
                Application.DoEvents();
                // Pumps messages until the browser finishes loading, so this call blocks until
                // then.
                while (mWebBrowser.IsBusy)
                    Application.DoEvents();
            }

            StreamReader reader = OpenHttpReader(targetURL);
            if (reader != null)
                htmlBuffer = reader.ReadToEnd();
            CloseHttpReader(reader);
            if (reader != null)
                reader.Dispose();
            return htmlBuffer;
        }

        /// <summary>
        /// Null readers are accepted, so callers can pass the result of a failed OpenHttpReader
        /// straight in.
        /// </summary>
        private void CloseHttpReader(StreamReader reader)
        {
            // shut 'er down
            if (reader != null)
            {
                if (reader.BaseStream != null)
                {
                    reader.BaseStream.Close();
                    reader.BaseStream.Dispose();
                }
                reader.Close();
                reader.Dispose();
            }
        }
        /// <summary>
        /// Reads line by line and returns the first line containing "&lt;title&gt;", or null if the
        /// stream ends first.
        /// </summary>
        private string locateTitleHTML(StreamReader reader)
        {
            // look for the line holding the 'title' element
            string buffer = reader.ReadLine();
            while (buffer != null && !buffer.Contains("<title>"))
            {
                buffer = reader.ReadLine();
            }
            return buffer;
        }

        /// <summary>
        /// Repeatedly cuts out the first begToken…endToken group until none with content remain,
        /// e.g. "Show (2005) (US)" with "(" and ")" becomes "Show  " after two passes. An empty
        /// pair such as "()" makes parseStringForValue return null, which ends the loop and leaves
        /// it in place.
        /// </summary>
        private string removeTokensFromString(string sourceString, string begToken, string endToken)
        {
            string remove = parseStringForValue(sourceString, begToken, endToken);
            while (remove != null && remove != "")
            {
                sourceString = sourceString.Replace(begToken + remove + endToken, "");
                remove = parseStringForValue(sourceString, begToken, endToken);
            }
            return sourceString;
        }
        /// <summary>
        /// Strips {…}, (…) and […] groups and every asterisk, e.g. "Lost (2004) *" becomes "Lost
        /// "; callers Trim the result.
        /// </summary>
        private string removeEpgExtras(string sourceString)
        {
            sourceString = removeTokensFromString(sourceString, "{", "}");
            sourceString = removeTokensFromString(sourceString, "(", ")");
            sourceString = removeTokensFromString(sourceString, "[", "]");
            sourceString = sourceString.Replace("*", "");
            return sourceString;
        }

        private string parseStringForValue(string buffer, string begToken, string endToken)
        {
            return parseStringForValue(buffer, begToken, endToken, 0);
        }
        /// <summary>
        /// Returns the text between the first begToken at or after start and the next endToken, or
        /// null if either marker is missing or nothing lies between them. For "a(bc)d" with "(" and
        /// ")", begPos becomes 2, endPos is 4 and the result is "bc".
        /// </summary>
        private string parseStringForValue(string buffer, string begToken, string endToken, int start)
        {
            string returnValue = null;

            int begPos = buffer.IndexOf(begToken, start);
            if (begPos >= 0)
            {
                begPos += begToken.Length;

                // make sure end token comes after begin token
                int endPos = buffer.IndexOf(endToken, begPos);
                if (endPos > begPos)
                {
                    returnValue = buffer.Substring(begPos, endPos - begPos);
                }
            }
            return returnValue;
        }


        /// <summary>
        /// Returns null if a page could not be fetched, an empty string when no usable image is
        /// found, and otherwise the image path taken from the movie page.
        /// </summary>
        private string processYahooRequest(string targetURL, string title)
        {
            string result = null;
            string html = ProcessHttpRequest(targetURL);
            if (html == null)
            {
                return null;
            }

            result = "";
            if (html.Contains(scYAHOO_NOMATCHES))
            {
            }
            else
            {
                // Starting one character before the results marker lets the first row be parsed
                // from startPos; a missing marker gives -2 and skips the loop.
                int startPos = html.IndexOf("class=results>") - 1;
                while (startPos > 0)
                {
                    string foundTitle = parseStringForValue(html, "http://movies.yahoo.com/movie", "</a>", startPos) ?? "";
                    // A hit needs the whole title in bold right after info"> inside the row's link
                    // text, compared in lower case.
                    bool match = foundTitle.ToLower().Contains("info\"><b>" + title.ToLower() + "</b>");
                    if (!match)
                    {
                        foundTitle = removeHtmlElements(foundTitle);
                        match = foundTitle.ToLower().Contains("info\"><b>" + title.ToLower() + "</b>");
                    }
                    if (!match)
                    {
                        // After a miss the title is reduced in place to its lower-case form
                        // without bracketed extras, so this and later rows are also tried with the
                        // looser info"> prefix test below.
                        title = removeEpgExtras(title).Trim().ToLower();
                    }
                    if (match || foundTitle.ToLower().Contains("info\">" + title.ToLower()))
                    {
                        string redirect = parseStringForValue(foundTitle, "/", "\"");
                        html = ProcessHttpRequest("http://movies.yahoo.com/movie/" + redirect);
                        // Setting startPos to 0 ends the loop, so only the first matching row is
                        // followed and html now holds that movie's page.
                        startPos = 0;
                    }
                    else
                    {
                        // Moves to the next result row; -1 when none is left, which ends the loop.
                        startPos = html.IndexOf("<tr valign=top>", startPos + 10);
                    }
                }
                // The movie's own page could not be fetched.
                if (html == null)
                    return null;
                if (html.Contains("No Poster Available"))
                    result = "";
                else
                {
                    // The poster is looked for in the <center> block that follows this marker
                    // text.
                    int pos = html.IndexOf("sneak peak feature");
                    if (pos > 0)
                    {
                        string paragraph = parseStringForValue(html, "<center>", "</center>", pos) ?? "";

                        // Takes the text between "<img src=" and "width=", so the result can keep
                        // whatever quoting the page uses.
                        result = (parseStringForValue(paragraph, "<img src=", "width=") ?? "").Trim();
                    }
                    if (result != null && result != "")
                    {
                        // Only .jpg images count as a found poster.
                        if (!result.Contains(".jpg"))
                        {
                            result = "";
                        }
                        else
                        {
                            LogWrite(scIMAGE_ISAVAILABLE + " YAHOO");
                        }
                    }
                    else
                        result = "";
                }
            }
            return result;
        }
        private string removeHtmlElements(string token)
        {
            token = token.Replace("<b>", "");
            token = token.Replace("</b>", "");
            return token;
        }


        /// <summary>
        /// Returns null when a page could not be fetched, an empty string when the search has no
        /// hits or no usable picture, and otherwise the src of the picture on the show's page.
        /// </summary>
        private string processTVGuideRequest(string targetURL, string title)
        {
            ReflectStatus("processTVGuideRequest(" + targetURL + ", '" + title + "')", false);
            string result = null;

            string html = ProcessHttpRequest(targetURL);
            if (html == null)
                return null;

            result = "";

            if (html.Contains("Your search returned 0 results"))
            {
                return result;
            }
            int startPos = html.IndexOf("<td class=\"titleCell\">") - 1;
            while (startPos > 0)
            {
                string foundTitle = parseStringForValue(html, "<td class=\"titleCell\">", "</td>", startPos) ?? "";
                string simpleTitle = removeEpgExtras(title).Trim().ToLower();
                // A cell matches when its text, lower-cased, holds the title or its simplified
                // form exactly between '>' and '<', e.g. ">lost<".
                if (foundTitle.ToLower().Contains(">" + title.ToLower() + "<") ||
                    foundTitle.ToLower().Contains(">" + simpleTitle + "<"))
                {
                    string redirect = parseStringForValue(foundTitle, "<a href=\"", "\"");
                    // The link is relative to the site root, so it is appended to the TVGuide base
                    // URL; startPos 0 then ends the loop.
                    html = ProcessHttpRequest(scTVGUIDE_URL + redirect);

                    startPos = 0;
                }
                else
                {
                    startPos = html.IndexOf("<td class=\"titleCell\">", startPos + 10);
                }
            }
            // The show's own page could not be fetched.
            if (html == null)
                return null;


            // The news picture block is preferred; the review picture block is used only when no
            // news block exists.
            string artDiv = parseStringForValue(html, "<div class=\"obj-news-pic\">", "</div>");
            if (artDiv == null)
                artDiv = parseStringForValue(html, "<div class=\"obj-review-pic\">", "</div>");

            if (artDiv != null)
            {
                result = parseStringForValue(artDiv, "<img src=\"", "\"");
                if (result == null) result = "";
                // no-photo.jpg is the placeholder image and is treated as no image.
                if (result.Contains("no-photo.jpg"))
                {
                    result = "";
                }
                else
                {
                    LogWrite(scIMAGE_ISAVAILABLE + " " + scTVGUIDE_NAME);
                }
            }
            return result;
        }


        /// <summary>
        /// Looks the title up in the epguides cache, loading it on first use, and checks that the
        /// show's cast.jpg can be downloaded. The lookup is case-sensitive and needs the exact
        /// listed title after bracketed extras are removed.
        /// </summary>
        private string processEPGuideRequest(string title)
        {
            string result = "";

            if (epguide.Count == 0)
                loadEPGuideCache();

            string target = removeEpgExtras(title).Trim();

            if (epguide.ContainsKey(target))
            {
                result = epguide[target] + "cast.jpg";
                if (ProcessHttpRequest(result) != null)
                    LogWrite(scIMAGE_ISAVAILABLE + " " + scEPGUIDE_NAME);
                else
                    result = "";
            }
            return result;
        }

        /// <summary>
        /// Returns the image URL found for the chosen source; null or an empty string both mean no
        /// image, with null also coming from failed requests or sources that found nothing.
        /// </summary>
        public string processTitleRequest(WizThumbnail.ImageSource target, string title)
        {

            string result = null;
            string baseURL = "";
            string searchURL = "";

            switch (target)
            {
                case WizThumbnail.ImageSource.THETVDB:
                    string seriesName = title;
                    string episodeTitle = "";
                    // A '|' separates series and episode; '-' is used only when there is no '|'.
                    // "Lost | Pilot" gives series "Lost" and episode "Pilot", while a separator at
                    // position 0 leaves the whole text as the series name.
                    int idx = title.IndexOf("|");
                    if (idx < 0)
                        idx = title.IndexOf("-");
                    if (idx > 0)
                    {
                        seriesName = title.Substring(0, idx).Trim();
                        episodeTitle = title.Substring(idx + 1).Trim();
                    }
                    TheTvDbScraper tvScraper = new WizUtilities.WizWebHelper.TheTvDbScraper();
                    // A URL is taken only when the search succeeds and the scraper reports a
                    // non-empty ThumbnailURL.
                    if (tvScraper.SearchForShow(seriesName, episodeTitle))
                        if (tvScraper.getMovieInfo() != null)
                            if (tvScraper.getMovieInfo().ThumbnailURL != null &&
                                tvScraper.getMovieInfo().ThumbnailURL != "")
                                result = tvScraper.getMovieInfo().ThumbnailURL;
                    break;
                case WizThumbnail.ImageSource.EPGUIDE:
                    result = processEPGuideRequest(title);
                    break;
                case WizThumbnail.ImageSource.TVGUIDE:
                    baseURL = "http://www.tvguide.com/search/index.aspx?keyword=";
                    searchURL = baseURL + HttpUtility.UrlEncode(title);
                    result = processTVGuideRequest(searchURL, title);
                    break;
                case WizThumbnail.ImageSource.IMDB:
                    // The IMDB scraper gets the same console writer and status label so its
                    // progress shows in the same places.
                    ImdbScraper imdb = new ImdbScraper(mConsoleSWO, mStatusCtl);
                    if (imdb.SearchForMovie(title))
                        result = imdb.getMovieInfo().ThumbnailURL;
                    break;
                case WizThumbnail.ImageSource.YAHOO:
                    baseURL = scYAHOO_URL;
                    searchURL = baseURL + HttpUtility.UrlEncode(title);
                    result = processYahooRequest(searchURL, title);
                    break;
            }
            return result;
        }




        private int loadEPGuideCache()
        {
            int dups = 0;
            string host = "http://epguides.com/";
            LogWrite("Connecting to EPGuide...", true);
            string html = ProcessHttpRequest(host + "menu./");
            string[] delimiter = { "<li>" };

            LogWrite("Loading EPGuide cache.", true);
            
            // One request per letter page; a page that cannot be fetched is skipped and the rest
            // still load.
            for (char c = 'a'; c <= 'z'; c++)
            {
                int startPos = 0;
                html = ProcessHttpRequest(host + "menu" + c + "/");
                LogWrite(".");
                if (html != null)
                {
                    while (startPos > -1)
                    {
                        startPos = html.IndexOf("<td class='tdmenu'>", startPos);

                        if (startPos > -1)
                        {
                            int endPos = html.IndexOf("</td>", startPos);
                            string target = html.Substring(startPos, endPos - startPos);
                            string[] titles = target.Split(delimiter, System.StringSplitOptions.None);
                            for (int i = 0; i < titles.Length; i++)
                            {
                                string title = parseStringForValue(titles[i], "/\">", "</a>");
                                string href = parseStringForValue(titles[i], "../", "\">");
                                if (title != null && href != null)
                                {
                                    try
                                    {
                                        // Dictionary.Add throws for a title that is already
                                        // present; the first URL is kept and the repeat is only
                                        // counted.
                                        epguide.Add(title, host + href);
                                    }
                                    catch
                                    {
                                        dups++;
                                    }
                                }
                            }

                            // The next search for a cell resumes at this cell's closing "</td>".
                            startPos = endPos++;
                        }
                    }
                }
            }
            LogWrite("  " + epguide.Count + " entries loaded.  " + dups + " dups");
            LogEndLine();
            return epguide.Count;
        }



        /// <summary>
        /// Only stores the flag; nothing else is set up here.
        /// </summary>
        private void init(bool logToFile)
        {
            LogToFile = logToFile;
        }

    }
}
