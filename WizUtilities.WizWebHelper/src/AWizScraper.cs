/*
 * Abstract base class for web scrapers. It downloads pages as text or saves them to files with
 * WebClient, parses HTML with HtmlAgilityPack for XPath queries, and cleans up scraped titles and
 * text. Progress and errors go through StatusNotification to an optional status label and log
 * writer, and also to the WizInfo log in debug mode. ProcessHttpRequest pairs OpenHttpReader with
 * CloseHttpReader in a finally block, so the stream is closed even if reading throws.
 * ProcessXPathQuery keeps the last parsed document and reuses it while callers pass the same page
 * text. Subclasses supply Reset.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web;
using WizGenHelper;
using HtmlAgilityPack;

namespace WizUtilities.WizWebHelper
{
  public abstract class AWizScraper
  {
    #region instance variables
    private System.IO.StreamWriter mLog = null;
    private ToolStripStatusLabel mStatusLabel = null;
    /// <summary>
    /// True when a log writer or status label was given; it gates most StatusNotification calls.
    /// The parameterless constructor leaves it false.
    /// </summary>
    internal bool LoggingActive = false;
    /// <summary>
    /// Page text last loaded into mDoc; ProcessXPathQuery compares against it to avoid parsing the
    /// same HTML twice.
    /// </summary>
    private string mSaveHtml = "";
    private HtmlAgilityPack.HtmlDocument mDoc = new HtmlAgilityPack.HtmlDocument();
    private bool mDebugMode = false;
    #endregion

    #region ctor/dtor
    public AWizScraper()
    {
      AppDomain currentDomain = AppDomain.CurrentDomain;
      // Removed before it is added, so the domain holds the handler once however many scrapers
      // are made.
      currentDomain.AssemblyResolve -=
          new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);
      currentDomain.AssemblyResolve +=
          new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);
      // An empty result means the setting is missing, so it is written back as false.
      // Convert.ToBoolean throws on any text other than "true" or "false", ignoring case.
      string debugMode = WizInfo.cfgGetString("WizUtilities", "ScraperDebugLogging", "");
      if (debugMode == "")
      {
        WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "ScraperDebugLogging", false);
        debugMode = "false";
      }
      this.DebugMode = Convert.ToBoolean(debugMode);
      if (DebugMode)
        WizInfo.LogMessage("AWizScraper","Constructor","WizUtilities/ScraperDebugLogging: " + DebugMode);
    }

    /// <summary>
    /// Only the parameterless constructor registers the resolve handler and reads the debug
    /// setting; this one and the others leave DebugMode false.
    /// </summary>
    public AWizScraper(StreamWriter log)
    {
      if (log != null) LoggingActive = true;
      mLog = log;
    }

    public AWizScraper(ToolStripStatusLabel statusLabel)
    {
      if (statusLabel != null) LoggingActive = true;
      mStatusLabel = statusLabel;
    }

    public AWizScraper(StreamWriter log, ToolStripStatusLabel statusLabel)
    {
      if ((log != null) || (statusLabel != null)) LoggingActive = true;
      mLog = log;
      mStatusLabel = statusLabel;
    }
    #endregion
    #region properties
    public bool DebugMode
    {
      get { return mDebugMode; }
      set { mDebugMode = value; }
    }
    #endregion

    #region interface methods
    public abstract void Reset();
    #endregion

    #region protected helper methods
    /// 
    /// Query a URL to download WEB content
    /// 
    protected string ProcessHttpRequest(string targetURL)
    {
      if (LoggingActive) WizInfo.LogMessage("HttpInfoGrabber", "ProcessHttpRequest()", targetURL);

      string result=null;
      // OpenHttpReader returns null on failure, so result stays null and is reported as 0. Length
      // counts characters, not bytes.
      StreamReader reader =OpenHttpReader(targetURL);
      try
      {
        if (reader != null) result = reader.ReadToEnd();
      }
      finally
      {
        CloseHttpReader(reader);
      }
      reader = null;

      if (LoggingActive) StatusNotification("Retrieved " + (result == null ? 0 : result.Length) + " bytes.");
      return result;
    }

    /// <summary>
    /// Returns true only if the download completes; any exception is swallowed and reported. The
    /// file's creation time is then set to the current time.
    /// </summary>
    protected bool ProcessHttpDownloadRequest(string sourceURL, string targetFile)
    {
      bool result = false;
      if (LoggingActive) StatusNotification("ProcessHttpDownloadRequest(" + sourceURL + ") Establishing HTTP Connection...");
      using (WebClient client = new WebClient())
      {
        try
        {
          client.DownloadFile(sourceURL, targetFile);
          System.IO.FileInfo fileInfo = new System.IO.FileInfo(targetFile);
          fileInfo.CreationTime = DateTime.Now;
          result = true;
        }
        catch (Exception e)
        {
          if (LoggingActive) StatusNotification("ProcessHttpDownloadRequest(" + sourceURL + "): EXCEPTION-" + e.Message);
        }
      }

      return result;
      
    }

    /// 
    /// Open a URL for reading (via HTTP)
    /// 
    protected StreamReader OpenHttpReader(string inURL)
    {
      if (LoggingActive) StatusNotification("OpenHttpReader(" + inURL + ") Establishing HTTP Connection...");
      // Returns null if OpenRead or the reader construction throws. A non-null reader must be
      // passed to CloseHttpReader by the caller.
      using (WebClient client = new WebClient())
      {
        StreamReader reader = null;
        try
        {
          Stream stream = client.OpenRead(inURL);
          reader = new StreamReader(stream);
        }
        catch (Exception e)
        {
          if (LoggingActive) StatusNotification("OpenHttpReader(" + inURL + "): EXCEPTION-" + e.Message);
        }
        return reader;
      }
    }

    /// 
    /// Close the incoming reader (via an HTTP)
    /// 
    protected void CloseHttpReader(StreamReader reader)
    {
      // A null reader is ignored. Setting the parameter to null clears only the local copy, not
      // the caller's variable.
      if (reader!=null)
      {
        if (reader.BaseStream != null)
        {
          reader.BaseStream.Close();
          reader.BaseStream.Dispose();
        }
        reader.Close();
        reader.Dispose();
        reader = null;

        if (LoggingActive) StatusNotification("CloseHttpReader()");
      }
    }

    /// <summary>
    /// The label is updated only for non-blank messages, and DoEvents lets the form repaint during
    /// blocking work. Log lines carry a 12-hour time with tenths of a second. A null msg throws at
    /// Trim.
    /// </summary>
    protected void StatusNotification(string msg)
    {
      if (msg.Trim().Length > 0)
      {
        if (mStatusLabel != null)
        {
          mStatusLabel.Text = msg;
          Application.DoEvents();
        }
      }
      if (mLog != null)
      {
        mLog.WriteLine(System.DateTime.Now.ToString("hh:mm:ss.f") + " " + msg);
      }
      if (DebugMode) WizInfo.LogMessage("AWizWebHelper", "StatusNotification()", msg);
    }

    protected void FlushLog()
    {
      if (mLog != null) mLog.Flush();
    }

    protected HtmlNodeCollection ProcessXPathQuery(string html, string query)
    {
      return ProcessXPathQuery(html, query, false);
    }

    protected HtmlNodeCollection ProcessXPathQuery(string html, string query, bool forceReload)
    {
      // Clearing the cache makes the comparison below reparse any non-empty html.
      if (forceReload) mSaveHtml = "";
      HtmlNodeCollection nodes = null;
      try
      {
        // The document is parsed again whenever the page text differs from the cached one.
        if (html != mSaveHtml)
        {
          mDoc.LoadHtml(html);
          mSaveHtml = html;
        }
        nodes = mDoc.DocumentNode.SelectNodes(query);
        // SelectNodes yields null when nothing matches, so callers get null both for no match and
        // after a caught error.
        if (nodes == null)
        {
          if (LoggingActive) StatusNotification("XPath (" + query + ") : Returns 0 nodes.");
        }
        else
        {
          if (LoggingActive) StatusNotification("XPath (" + query + ") : Returns " + nodes.Count + " nodes.");
        }

      }
      catch (Exception e)
      {
        if (LoggingActive) StatusNotification("XPath (" + query + ") : ERROR-" + e.Message);
        WizInfo.LogMessage("AWizScraper", "ProcessXPathQuery", "EXCEPTION: " + e.Message, WizInfo.LOGLVL.ERROR);
        WizInfo.LogMessage("AWizScraper", "ProcessXPathQuery", "           " + query, WizInfo.LOGLVL.ERROR);
      }
      return nodes;
    }

    /// <summary>
    /// Each pattern in GenUtil.TitleFilterPatterns is applied in list order, case-insensitively, to
    /// the previous pattern's output. Blank input returns "" without logging.
    /// </summary>
    protected string filterShowName(string show)
    {
      if (show.Trim() == "") return "";
      string result = show;
      if (LoggingActive) WizInfo.LogMessage("AWizScraper", "filterShowName()", "Title: " + show);
      foreach (PatternReplaceEntry p in GenUtil.TitleFilterPatterns)
      {
        result = Regex.Replace(result, p.Pattern, p.ReplaceString, RegexOptions.IgnoreCase);
      }
      if (LoggingActive) WizInfo.LogMessage("AWizScraper", "filterShowName()", "Returns: " + result);
      return result.Trim();

    }

    /// <summary>
    /// CRLF becomes a space before lone LF is deleted, so CRLF-separated words stay apart while
    /// words split by a bare LF are joined. After HtmlDecode, leftover numeric entities are
    /// replaced with a space; for example, double-encoded "&amp;amp;#192;" decodes to "&amp;#192;",
    /// which becomes " ".
    /// </summary>
    protected string filterNonPrintableChars(string inToken)
    {
      string s = inToken;
      s = s.Replace("\r\n", " ");
      s = s.Replace("\n", "");
      s = s.Replace("|", " ");
      s = System.Web.HttpUtility.HtmlDecode(s);
      //remove weird numbers ('&#192;')
      string pat = @"&#[0-9]{1,3};";
      Regex r = new Regex(pat);
      s = r.Replace(s, " ");
      return s.Trim();
    }

    #endregion
  }
}
