/*
 * Looks up a movie on IMDb and parses its detail page into a MovieInfo. SearchForMovie builds a
 * find URL and fetches it through the inherited ProcessHttpRequest. If the response is already a
 * detail page it is parsed at once; otherwise ProcessListHtml sorts the hits into four match
 * lists, one link is picked from them, and RetrieveMovieByURL loads it. ProcessDetailHtml hands
 * each labelled block and a few fixed page regions to UpdateData, which maps the label to a
 * MovieInfo field. mMovieInfo and the match lists are instance state, replaced on each search and
 * cleared by Reset, so the getters reflect only the latest call.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Windows.Forms;
using HtmlAgilityPack;
using WizGenHelper;

namespace WizUtilities.WizWebHelper
{
	/// <summary>
	/// Uses members of AWizScraper that are called here without qualification: HTTP fetching, XPath
	/// queries, name and text filters, status notification and the LoggingActive and DebugMode
	/// flags.
	/// </summary>
	public class ImdbScraper : AWizScraper
	{
		/// <summary>
		/// Prefixed to the site-relative hrefs taken from result and detail pages, such as
		/// /title/tt1112393/.
		/// </summary>
		private const string scIMDB_BASEURL = "http://www.imdb.com";
		/// <summary>
		/// Stays null until a detail page has been parsed, so getMovieInfo returns null after a
		/// failed or unresolved search.
		/// </summary>
		private MovieInfo mMovieInfo = null;
		private WebBrowser mWebBrowser = null;

		/// <summary>
		/// Each entry is a "title|href" string built by GetTitleAndLinksInSection. Searches assign
		/// new lists rather than clearing these, so a list a caller got from an earlier search
		/// keeps its old contents.
		/// </summary>
		private ArrayList	exactMatches	= new ArrayList();
		private ArrayList	partialMatches	= new ArrayList();
		private ArrayList	approxMatches	= new ArrayList();
		private ArrayList	popularMatches	= new ArrayList();

		/// <summary>
		/// Only changes the query parameters of the find URL; the encoded name is the same for all
		/// three.
		/// </summary>
		public enum SEARCH_TYPE
		{
			TITLE,
			AKA,
			EPISODE
		};

		#region Constructors
		public ImdbScraper()
		{
		}

		/// <summary>
		/// The constructors only forward an optional log writer and status label to the base class.
		/// </summary>
		public ImdbScraper(StreamWriter log) : base(log)
		{
		}

		public ImdbScraper(ToolStripStatusLabel statusLabel) : base(statusLabel)
		{
		}

		public ImdbScraper(StreamWriter log, ToolStripStatusLabel statusLabel) : base(log, statusLabel)
		{
		}
		#endregion


		/// <summary>
		///	SearchForMovie
		///		Searches by title (default), AKA or episode.
		///		
		/// 	1)	If the search lands on a detail page, or yields a single exact or popular match, that movie is retrieved.
		///
		///		2)	If the search comes up with more than one hit, the first title starting with the searched name is retrieved.
		/// </summary>
		/// <param name="movieName"></param>
		/// <returns></returns>
		public bool SearchForMovie(string movieName)
		{
			// A plain title search.
			return SearchForMovie(movieName, SEARCH_TYPE.TITLE); 
		}

		/// <summary>
		/// Returns true only when mMovieInfo ends up filled. Any exception is logged with its stack
		/// trace and swallowed, and mMovieInfo was set to null first, so a failure part way through
		/// returns false unless a detail page was already parsed.
		/// </summary>
		public bool SearchForMovie(string movieName, SEARCH_TYPE searchType)
		{
			try
			{
				if (LoggingActive) StatusNotification("SearchForMovie(" + movieName + ", " + searchType.ToString() + ")");

				// Cleared first so a failed fetch cannot leave the previous search's matches or
				// movie visible.
				exactMatches	= new ArrayList();
				partialMatches	= new ArrayList();
				approxMatches	= new ArrayList();
				popularMatches	= new ArrayList();
				mMovieInfo = null;

				// The filtered name is used both in the query and in the StartsWith check that
				// narrows multiple hits.
				string match, targetUrl, processedMovieName = filterShowName(movieName), url = "";
				switch (searchType)
				{
					case SEARCH_TYPE.TITLE: url = "http://www.imdb.com/find?s=tt;q=" + HttpUtility.UrlEncode(processedMovieName); break;
					case SEARCH_TYPE.AKA: url = "http://www.imdb.com/find?s=tt;site=aka;q=" + HttpUtility.UrlEncode(processedMovieName); break;
					case SEARCH_TYPE.EPISODE: url = "http://www.imdb.com/find?s=tt;ttype=ep;q=" + HttpUtility.UrlEncode(processedMovieName); break;
				}

				string html = ProcessHttpRequest(url);
				if (null == html || html.Length == 0) return false;

				string Url = null;
				// Any h1 on the response counts as a detail page, and it is parsed without a
				// second request.
				if (isDetailPage(html))
				{
					mMovieInfo = ProcessDetailHtml(html);
				}
				else
				if (ProcessListHtml(html))
				{
					// A single exact match wins over a single popular match. The popular branch is
					// also reached when there are several exact matches but exactly one popular
					// match, so that popular entry is taken before the exact list is scanned.
					if (exactMatches.Count == 1)
					{
						if (LoggingActive) StatusNotification("SearchForMovie()-Looks like we have an EXACT match");
						Url = parseUrlFromTitleUrlEntry((string)exactMatches[0]);
					}
					else
					if (popularMatches.Count == 1)
					{
						if (LoggingActive) StatusNotification("SearchForMovie()-Looks like we have a POPULAR match");
						Url = parseUrlFromTitleUrlEntry((string)popularMatches[0]);
					}

					// Fallback: scan the exact list if it has several entries, otherwise the
					// popular list, and take the first title that starts with the filtered name,
					// ignoring case. List order decides. For "Alien", an entry "Aliens (1986)"
					// listed before "Alien (1979)" is the one chosen. Partial and approximate
					// matches are never chosen here. If nothing matches, no detail fetch happens
					// and false is returned, but the match lists stay filled for the caller.
					if (Url == null)
					{
						if (exactMatches.Count > 1)
						{
							if (LoggingActive) StatusNotification("SearchForMovie()-Multiple POPULAR Match hits, parsing to narrow result...");
							foreach (object titleLine in exactMatches)
							{
								match = (string)titleLine;
								targetUrl = parseTitleFromTitleUrlEntry(match);
								if (targetUrl.StartsWith(processedMovieName, StringComparison.CurrentCultureIgnoreCase))
								{
									Url = parseUrlFromTitleUrlEntry(match);
									break;
								}
							}
						}
						else
						if (popularMatches.Count > 1)
						{
							if (LoggingActive) StatusNotification("SearchForMovie()-Multiple POPULAR Match hits, parsing to narrow result...");
							foreach (object titleLine in popularMatches)
							{
								match = (string)titleLine;
								targetUrl = parseTitleFromTitleUrlEntry(match);
								if (targetUrl.StartsWith(processedMovieName, StringComparison.CurrentCultureIgnoreCase))
								{
									Url = parseUrlFromTitleUrlEntry(match);
									break;
								}
							}
						}
					}
				}

				// The return value is not needed because the final result is read from mMovieInfo.
				if (Url != null) RetrieveMovieByURL(Url);
			}
			catch (Exception ex) { WizInfo.LogErrorMessage("WizWebHelper", "SearchForMovie()", ex.StackTrace); }

			return (null != mMovieInfo);
		}


		/// <summary>
		///	Retrieve Movie By URL
		///	This is usefull if no search is required and the targetted URL is know. NOTE: URL is the parsed version ( /title/tt1112393/ for example)
		///	
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public bool RetrieveMovieByURL(string url)
		{
			if (LoggingActive) StatusNotification("RetrieveMovieByURL(" + url + ")");
			mMovieInfo = null;

			string targetURL = "";
			if (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"))
				targetURL = url;
			else
				targetURL = scIMDB_BASEURL + url;

			string html = ProcessHttpRequest(targetURL);
			if (null != html && html.Length > 0)
			{
				mMovieInfo = ProcessDetailHtml(html);
			};

			return (null != mMovieInfo);
		}



		//------------------------------------------
		//	BROWSER PROPERTY
		//------------------------------------------
		public WebBrowser HIGBrowser
		{
			// Write-only; the value is stored in mWebBrowser.
			set
			{
				mWebBrowser = value;
			}
		}


		//	ACCESSORS
		//###########################################
		public MovieInfo getMovieInfo()
		{
			// Returns the movie from the most recent search or retrieval, or null if none was
			// parsed.
			return mMovieInfo;
		}

		//###########################################


		private bool isDetailPage(string html)
		{
			// A null query result is taken to mean no h1 exists.
			HtmlNodeCollection items = ProcessXPathQuery(html, "//h1");
			if (null == items) return false;
			return true;
		}


		private bool ProcessListHtml(string html)
		{
			// Each section is located by its bold header text. The method returns true when at
			// least one entry was parsed across all four sections.
			exactMatches	= GetTitleAndLinksInSection(html, "//p[b='Titles (Exact Matches)']");
			partialMatches	= GetTitleAndLinksInSection(html, "//p[b='Titles (Partial Matches)']");
			approxMatches	= GetTitleAndLinksInSection(html, "//p[b='Titles (Approx Matches)']");
			popularMatches	= GetTitleAndLinksInSection(html, "//p[b='Popular Titles']");

			if (numberOfPotentialHits() > 0) return true; else return false;
		}

		public static string parseTitleFromTitleUrlEntry(string token)
		{
			// Splits at the first '|'. "Heat (1995)|/title/tt1112393/" gives "Heat (1995)". The
			// result is "" when there is no bar or the bar is the first character.
			int i = token.IndexOf("|");
			if (i > 0) return token.Substring(0, i);
			return "";
		}

		public static string parseUrlFromTitleUrlEntry(string token)
		{
			// Returns everything after the first '|', or "" under the same conditions as the title
			// parser.
			int i = token.IndexOf("|");
			if (i > 0) return token.Substring(i+1);
			return "";
		}


		public ArrayList getPotentialTitleHits()
		{
			// Titles are added in the order popular, exact, partial, approximate, the same order
			// as getPotentialTitlesArrayList, so an index into one list matches the same hit in
			// the other.
			ArrayList titles = new ArrayList();
			foreach (object el in popularMatches)
			{
				string title = (string)el;
				titles.Add(parseTitleFromTitleUrlEntry(title));
			}

			foreach (object el in exactMatches)
			{
				string title = (string)el;
				titles.Add(parseTitleFromTitleUrlEntry(title));
			}

			foreach (object el in partialMatches)
			{
				string title = (string)el;
				titles.Add(parseTitleFromTitleUrlEntry(title));
			}

			foreach (object el in approxMatches)
			{
				string title = (string)el;
				titles.Add(parseTitleFromTitleUrlEntry(title));
			}

			return titles;
		}


		public ArrayList getPotentialTitlesArrayList()
		{
			ArrayList titles = new ArrayList();

			// Raw "title|href" entries, so a caller can pass the chosen entry's URL part to
			// RetrieveMovieByURL.
			titles.AddRange(popularMatches);
			titles.AddRange(exactMatches);
			titles.AddRange(partialMatches);
			titles.AddRange(approxMatches);

			return titles;
		}


		public ArrayList ExactMatches
		{
			// These return the live lists, so a caller that modifies one changes what
			// numberOfPotentialHits counts until the next search.
			get { return exactMatches;}
		}

		public ArrayList PopularMatches
		{
			get { return popularMatches; }
		}

		public ArrayList PartialMatches
		{
			get {	return partialMatches; }
		}

		public ArrayList ApproxMatches
		{
			get { return approxMatches; }
		}

		public int numberOfPotentialHits()
		{
			// Equals the sum of the four list sizes; it builds the whole title list to count it.
			return getPotentialTitleHits().Count;
		}


		/// <summary>
		/// InitHttpConnection
		/// Want to run this as a Thread to wakeup and setup initial connection, ahead of time. Will not finish processing, 
		/// jsut go through the motions to start off. Use this, usually when the application main UI has initialized
		/// </summary>
        public void InitHttpConnection()
        {
			// No response body is read; opening and closing the reader is all this method does.
			StreamReader reader = OpenHttpReader(scIMDB_BASEURL);
			CloseHttpReader(reader);
			
			Console.WriteLine("worker thread: terminating gracefully.");
		}


        #region Private Methods

		/// <summary>
		/// Rows are read only when the section query matches exactly one paragraph; with none or
		/// several, an empty list is returned. For each table row, the text of the third cell is
		/// the title and the href of its first anchor is the link.
		/// </summary>
		private ArrayList GetTitleAndLinksInSection(string html, string query)
		{
			ArrayList titles = new ArrayList();
			string found = "", link = "";

			HtmlNodeCollection items = ProcessXPathQuery(html, query);
			if (null == items)
			{
				if (LoggingActive) StatusNotification("No section for: " + query);
			}
			else
			if (items.Count == 1)
			{
				string rowsQuery = query + "/table/tr";
				items = ProcessXPathQuery(html, rowsQuery);
				if (null != items)
				{
					if (LoggingActive) StatusNotification(items.Count + " nodes found for: " + rowsQuery);
					// XPath positions are 1-based, so the loop runs from 1 up to and including
					// Count.
					for (int i=1; i<=items.Count; i++)
					{
						found = "";
						link = "";

						string cellQuery = query + "/table/tr[" + i + "]/td[3]";

						HtmlNodeCollection cells = ProcessXPathQuery(html, cellQuery);
						if (null != cells)
						{
							found = GetValueFromNode(cells);
						}

						// Rows whose title contains "(VG)" are logged and skipped.
						if (found.Contains("(VG)"))
						{
							WizInfo.LogInfoMessage("ImdbScraper", "GetTitleAndLinksInSection()", "Dropping title: " + found);
							continue;
						}

						cells = ProcessXPathQuery(html, cellQuery + "/a");
						if (null != cells) link = cells[0].Attributes["href"].Value;
						// Rows missing either the text or the link are left out, so every stored
						// entry contains a title before its bar.
						if (found.Length > 0 && link.Length > 0) titles.Add(found + "|" + link);
					}
				}
			}
		
			return titles;
		}


		private MovieInfo ProcessDetailHtml(string html)
		{
			// Besides the page passed in, this can make two more requests: one to the poster's
			// media page and one to the full plot page.
			MovieInfo mi = new MovieInfo();

			//-------------------------------------------
			//	Get Outer-Nodes
			//-------------------------------------------
			int outerNodesCount = 0;
			string token = "";
			string query = "//div[@class='info']";

			HtmlNodeCollection items1 = null, items2 = null, anchors = null;
			HtmlNodeCollection items = ProcessXPathQuery(html, query);
			string[] outernodes = null;
			// Each info block's OuterHtml is kept so it can be queried again on its own.
			if (null != items)
			{
				outerNodesCount = items.Count;
				outernodes = new string[outerNodesCount];
				for (int n=0; n<outerNodesCount; n++) outernodes[n] = items[n].OuterHtml;
			}


			//-------------------------------------------
			//	Process Outer-Nodes
			//-------------------------------------------
			for (int o=1; o<=outerNodesCount; o++)
			{
				string onode = outernodes[o-1];
				items1 = ProcessXPathQuery(onode, "//h5");
				if (null != items1)
				{
					token = items1[0].InnerText;
					items2 = ProcessXPathQuery(onode, query);
					for (int i=0; i<items1.Count; i++)
					{
						anchors = ProcessXPathQuery(onode, "//a");
						UpdateData(mi, token, items[o-1], items2, anchors);
					}
				}
				else
				{
					// A block without an h5 is logged unless it holds the cast table, which is
					// read separately below.
					if (!onode.Contains("<table class=\"cast\">"))
						WizInfo.LogInfoMessage("ImdbScraper", "ProcessDetailHtml()", "Unable to locate H5 nodes: " + onode);
				}
			}


			//--------------------------------
			//	TITLE
			//--------------------------------
			items2 = ProcessXPathQuery(html, "//h1");
			// The h1 text goes through the "Title:" case, which cuts off the IMDbPro promotion
			// text.
			if (null != items2)
				UpdateData(mi, "Title:", null, items2, null);
			else
				WizInfo.LogInfoMessage("ImdbScraper", "ProcessDetailHtml()", "Unable to locate TITLE node");
				
			
			//--------------------------------
			//	CAST
			//--------------------------------
			items2 = ProcessXPathQuery(html, "//table[@class='cast']/tr");
			// Cast rows are joined with commas by GetValueFromNode.
			if (null != items2)
				UpdateData(mi, "Cast:", null, items2, null);
			else
				WizInfo.LogInfoMessage("ImdbScraper", "ProcessDetailHtml()", "Unable to locate CAST node");


			//--------------------------------
			//	USER RATING
			//--------------------------------
			items2 = ProcessXPathQuery(html, "//div[@class='general rating']/div[@class='meta']/b");
			if (null != items2)
				UpdateData(mi, "User Rating:", null, items2, null);
			else
				WizInfo.LogInfoMessage("ImdbScraper", "ProcessDetailHtml()", "Unable to locate USER RATING node");


			//--------------------------------
			//	IMAGE
			//--------------------------------
			items2 = ProcessXPathQuery(html, "//div[@class='photo']/a");
			// The poster is followed only when its anchor's title is not "Poster Not Submitted".
			// The image src found on the media page becomes ThumbnailURL through the "ImageURL:"
			// key.
			if (null != items2)
			{
				HtmlNode node = items2[0];
				if (node.HasAttributes)
				{
					if (node.Attributes["title"].Value != "Poster Not Submitted")
					{
						string mediaUrl = scIMDB_BASEURL + node.Attributes["href"].Value;
	
						string mediaHtml = ProcessHttpRequest(mediaUrl);
						if (null != mediaHtml)
						{
							items2 = ProcessXPathQuery(mediaHtml, "//table[@id='principal']/tr/td/a/img");
							if (null != items2)
							{
								UpdateData(mi, "ImageURL:", null, items2, null);
							}
						}
					}
				}
			}

			//--------------------------------
			//	PLOT
			//--------------------------------
			if (mi.PlotOutline.Trim().EndsWith("..."))
			{
				// When the outline ends in "...", the first link in the Plot block is followed,
				// and the plotpar paragraphs from that page replace PlotOutline.
				items2 = ProcessXPathQuery(html, "//div[@class='info'][h5='Plot:']/a");
				if (null != items2)
				{
					HtmlNode node = items2[0];
					string plotURL = scIMDB_BASEURL + node.Attributes["href"].Value;

					string plotHtml = ProcessHttpRequest(plotURL);
					if (null != plotHtml)
					{
						items2 = ProcessXPathQuery(plotHtml, "//p[@class='plotpar']");
						if (null != items2)
						{
							UpdateData(mi, "Plot:", null, items2, null);
						}
					}
				}
			}

			// DebugLog writes only when DebugMode is set.
			DebugLog("ProcessDetailHtml()", mi.ToString(DebugMode));			
			return mi;
		}


		/// <summary>
		/// Labels are normalised to end at their first colon. "Genre:\n" has its colon at index 5
		/// and becomes "Genre:". A label with no colon stays as it is and falls to the default
		/// case, where it is logged as unknown. An exception in one field is reported and
		/// swallowed, so the rest of the page is still parsed.
		/// </summary>
		private void UpdateData(MovieInfo mi, string key, HtmlNode baseNode, HtmlNodeCollection itemNodes, HtmlNodeCollection anchorNodes)
		{
			string data = "";

			if (!key.EndsWith(":"))
			{
				int index = key.IndexOf(":");
				if (index > 0) key = key.Substring(0, index+1);
			}

			try
			{
				switch (key)
				{
					case "Title:"	:	
						data = GetValueFromNode(itemNodes);

						// tindex must be greater than 0, so a title that starts with the promotion
						// text is not cut down to nothing.
						int tindex = data.IndexOf("More at IMDb Pro");
						if (tindex < 0) tindex = data.IndexOf("More at IMDbPro");

						if (tindex > 0) data = data.Substring(0, tindex);

						mi.Title = data;
						break;

					case "Director:": 
					case "Directors:"	:
						data = GetValueFromNode(anchorNodes);
						// Multi-valued fields are appended, so several blocks with the same label
						// add to one comma-separated value.
						mi.Director = AppendField(mi.Director, data, ", ");
						break;

					case "Writers (WGA):":
					case "Writer (WGA):":
					case "Writers:": 
					case "Writer:": 
						data = GetValueFromNode(anchorNodes);
						mi.Writers = AppendField(mi.Writers, data, ", ");
						break;

					case "Release Date:"	: 
						data = GetValueFromTextNodes(itemNodes);
						mi.ReleaseDate = data;
						break;

					case "Genre:"	:	
						data = GetValueFromNode(anchorNodes);
						mi.Genres = AppendField(mi.Genres, data, ", ");
						break;

					case "Tagline:": 
						data = GetValueFromTextNodes(itemNodes);
						mi.TagLine = data;
						break;

					case "Plot Summary:"	:
					case "Plot Outline:"	:
					case "Plot:"	:
						data = GetValueFromTextNodes(itemNodes);
						mi.PlotOutline = data;
						break;

					case "Plot Synopsis:"	: 
						break;

					case "MPAA:"	:
						data = GetValueFromTextNodes(itemNodes);
						mi.MPAA = data;
						break;

					case "Runtime:"	:
					case "US Showtimes:"	:	
						// Only the first of "Runtime:" or "US Showtimes:" to arrive fills RunTime
						// while it is still empty.
						if (mi.RunTime == "") 
						{
							data = GetValueFromTextNodes(itemNodes);
							mi.RunTime = data;
						}
						break;

					case "Country:"	:	
						data = GetValueFromNode(anchorNodes);
						mi.Country = AppendField(mi.Country, data, ", ");
						break;

					case "Language:" : 	
						data = GetValueFromNode(anchorNodes);
						mi.Language = AppendField(mi.Language, data, ", ");
						break;

					case "Aspect Ratio:" : 
						break;

					case "Filming Locations:" : 
						break;

					case "Trivia:" :	
						// Takes the whole text of the block with the label removed, rather than
						// just its text nodes.
						data = GetValueFromBaseNode(key, itemNodes[0]);
						mi.Trivia = data;
						break;

					case "Goofs:" :	
						data = GetValueFromTextNodes(itemNodes);
						mi.Goofs = data;
						break;

					case "Quotes:" : 
					case "Creator:"	:
					case "Parents Guide:" : 
					case "MOVIEmeter:" : 
					case "Plot Keywords:" : 
					case "User Comments:" :
					case "Also Known As:"	: 
					case "US TV Schedule:"	:
					case "Color:"	:
					case "Seasons:"	:
					// Known labels that are not stored are matched here so they never reach the
					// unknown-key log.
					case "NewsDesk:"	: break;

					case "Soundtrack:" :	
						data = GetValueFromTextNodes(itemNodes);
						mi.SoundTrack = data;
						break;

					case "Certification:" :	
						data = GetValueFromNode(anchorNodes);
						mi.Certification = data;
						break;

					case "Movie Connections:" :	
						data = GetValueFromBaseNode(key, itemNodes[0]);
						mi.MovieConnections = data;
						break;

					case "Cast:" :	
						data = GetValueFromNode(itemNodes);
						mi.Cast = data;
						break;

					case "User Rating:" :
						data = GetValueFromTextNodes(itemNodes);
						mi.Rating = data;
						break;

					case "Sound Mix:" : 
						break;

					case "Company:" :	
						data = GetValueFromNode(anchorNodes);
						mi.Company = data;
						break;

					case "Awards:" :	
						data = GetValueFromTextNodes(itemNodes);
						mi.Awards = data;
						break;

					case "ImageURL:" :	
						// Uses the src of the first matched img.
						HtmlNode node = itemNodes[0];
						if (node.HasAttributes)
						{
							data = node.Attributes["src"].Value;
							mi.ThumbnailURL = data;
						}
						break;

					default:	WizInfo.LogErrorMessage("ImdbScraper", "UpdateData()", "Unknown token key (" + key + ")"); break;
				}
			}
			catch (Exception ex)
			{
				if (LoggingActive) StatusNotification("Exception processing " + key + " - " + ex.Message);
			}
		}
		

		private string GetValueFromNode(HtmlNodeCollection nodes)
		{
			string data = "";

			// A null collection yields an empty string rather than an exception, so a field whose
			// anchors are missing ends up empty.
			if (null != nodes)
			{
				string nodeVal;
				for (int i=0; i<nodes.Count; i++)
				{
					nodeVal = nodes[i].InnerText;
					data += nodeVal + ", ";
				}
			}

			data = filterNonPrintableChars(data); // We need this to get rid of EOF chars (26)
			if (data.EndsWith(" more,")) data = data.Substring(0, data.Length-5).Trim();
			if (data.EndsWith(",")) data = data.Substring(0, data.Length-1);

			return data.Trim();
		}


		private string GetValueFromTextNodes(HtmlNodeCollection itemNodes)
		{
			string data = "";
	
			// Collects only text nodes: the listed nodes themselves and their direct text
			// children. Text nested deeper, such as inside links, is not included. A null
			// collection throws here, and UpdateData catches it.
			foreach (HtmlNode node in itemNodes)
			{
				if (node.NodeType == HtmlNodeType.Text)
					data += node.InnerText + " ";
            
				if (node.HasChildNodes)
				{
					foreach (HtmlNode childNode in node.ChildNodes)
						if (childNode.NodeType == HtmlNodeType.Text)
							data += childNode.InnerText + " ";
				}
			}

			data = filterNonPrintableChars(data); // We need this to get rid of EOF chars (26)
			if (data.EndsWith(" more,")) data = data.Substring(0, data.Length-5).Trim();
            if (data.EndsWith(",")) data = data.Substring(0, data.Length-1);

			return data.Trim();
		}


		private string GetValueFromBaseNode(string key, HtmlNode node)
		{
			string data = "";

			// Every occurrence of the label is removed. For "Trivia: Some fact more" a trailing
			// "more" is cut off and the rest trimmed. Without that suffix the text is returned
			// untrimmed.
			data = filterNonPrintableChars(node.InnerText.Replace(key, "")); // We need this to get rid of EOF chars (26)
			if (data.EndsWith("more")) data = data.Substring(0, data.Length-4).Trim();

			return data;
		}

	    private string AppendField(string field, string value, string seperator)
		{
			// An empty field takes the value as it is; otherwise the separator goes between them,
			// so "Drama" then "Thriller" gives "Drama, Thriller".
			if (field == "")
				field = value;
			else
				field += (seperator + value);
			return field;
		}

		#endregion


		#region Overridden Access
		public override void Reset()
		{
			// Gives the same cleared state that SearchForMovie sets up before each search.
			mMovieInfo = null;

			exactMatches	= new ArrayList();
			partialMatches	= new ArrayList();
			approxMatches	= new ArrayList();
			popularMatches	= new ArrayList();
		}
		#endregion


		#region DebugLogging
		private void DebugLog(string method, string msg)
		{
			if (DebugMode) WizInfo.LogMessage("WizWebHelper", method, msg);
		}
		#endregion
	}
}
