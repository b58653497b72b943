// Stand-in for the web sites the scrapers read (www.imdb.com, thetvdb.com, www.tvguide.com,
// movies.yahoo.com, epguides.com). One small HTTP proxy-style server: it takes requests in proxy
// form ("GET http://host/path HTTP/1.1"), searches the catalogue it ships (catalogue.xml) by the
// query each request carries and renders the pages in the markup each scraper reads. Covers are
// generated placeholder images.
//   WebSites.exe [port]   (default 8980; point http_proxy at http://127.0.0.1:PORT/)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace WebSites
{
    public class Response
    {
        public int Status = 200;
        public string ContentType = "text/html";
        public byte[] Body = new byte[0];

        public static Response Text(string text, string type = "text/html")
        {
            return new Response { ContentType = type, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static readonly Response NotFound = new Response { Status = 404, Body = Encoding.UTF8.GetBytes("Not Found") };
    }

    public class WebSitesServer : IDisposable
    {
        private readonly XmlDocument mCatalogue = new XmlDocument();
        private readonly TcpListener mListener;
        private Thread mThread;

        public WebSitesServer(int port) : this(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"))
        {
        }

        public WebSitesServer(int port, string catalogue)
        {
            mCatalogue.Load(catalogue);
            mListener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

        public void Start()
        {
            mListener.Start();
            mThread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = mListener.AcceptTcpClient(); }
                    catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            });
            mThread.IsBackground = true;
            mThread.Start();
        }

        public void Dispose()
        {
            mListener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    string host = "";
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                    string[] parts = requestLine.Split(' ');
                    string target = parts.Length > 1 ? parts[1] : "/";
                    Uri uri = target.StartsWith("http://") ? new Uri(target) : new Uri("http://" + host + target);
                    Response r;
                    try { r = Handle(uri); }
                    catch (Exception e) { r = Response.Text(e.ToString()); r.Status = 500; }
                    // Every status other than 200 is sent with the reason phrase "Error" in this
                    // stub, where web servers commonly send the standard phrase, such as "Not
                    // Found" for 404.
                    string head = "HTTP/1.1 " + r.Status + (r.Status == 200 ? " OK" : " Error") + "\r\nContent-Type: " + r.ContentType
                        + "\r\nContent-Length: " + r.Body.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(r.Body, 0, r.Body.Length);
                    stream.Flush();
                }
                catch (IOException) { }
            }
        }

        #region catalogue

        private static string Attr(XmlNode n, string name)
        {
            XmlAttribute a = n.Attributes[name];
            return a == null ? "" : a.Value;
        }

        private static string[] List(XmlNode n, string name)
        {
            return Attr(n, name).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private IEnumerable<XmlNode> Titles { get { return mCatalogue.SelectNodes("/catalogue/title").Cast<XmlNode>(); } }
        private IEnumerable<XmlNode> Series { get { return mCatalogue.SelectNodes("/catalogue/series").Cast<XmlNode>(); } }

        private static bool Has(string text, string query)
        {
            return query != "" && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Dictionary<string, string> Query(Uri uri)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string pair in uri.Query.TrimStart('?').Split('&', ';'))
            {
                int i = pair.IndexOf('=');
                if (i > 0) q[pair.Substring(0, i)] = HttpUtility.UrlDecode(pair.Substring(i + 1));
            }
            return q;
        }

        private static string Get(Dictionary<string, string> q, string key)
        {
            string v;
            return q.TryGetValue(key, out v) ? v.Trim() : "";
        }

        private static string H(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        #endregion

        /// <summary>Answers one request from the catalogue.</summary>
        public Response Handle(Uri uri)
        {
            string host = uri.Host.ToLower();
            string path = uri.AbsolutePath;
            Dictionary<string, string> q = Query(uri);
            // Any .jpg or .png path on any host is answered with a generated card rather than a
            // real picture, unlike the sites themselves. Only the epguides cast check and the
            // no-photo names below give 404.
            if (path.EndsWith(".jpg") || path.EndsWith(".png"))
                return Image(host, path);
            switch (host)
            {
                case "www.imdb.com": return Imdb(path, q);
                case "thetvdb.com": return TheTvDb(path, q);
                case "www.tvguide.com": return TvGuide(path, q);
                case "movies.yahoo.com": return Yahoo(path, q);
                case "epguides.com": return EpGuides(path);
            }
            return Response.NotFound;
        }

        #region www.imdb.com

        private Response Imdb(string path, Dictionary<string, string> q)
        {
            if (path == "/")
                return Response.Text("<html><body><p>IMDb</p></body></html>");
            if (path == "/find")
                return ImdbFind(Get(q, "q"), Get(q, "site") == "aka", Get(q, "ttype") == "ep");
            string[] p = path.Trim('/').Split('/');
            if (p.Length >= 2 && (p[0] == "title" || p[0] == "media"))
            {
                XmlNode t = Titles.FirstOrDefault(n => Attr(n, "id") == p[p.Length == 3 && p[0] == "media" ? 2 : 1]);
                if (t == null) return Response.NotFound;
                if (p[0] == "media")
                    return Response.Text("<html><body><table id=\"principal\"><tr><td><a href=\"/rg/photo/\"><img src=\"http://ia.media-imdb.com/images/M/"
                        + Attr(t, "id") + ".jpg\" height=\"140\" width=\"100\" /></a></td></tr></table></body></html>");
                if (p.Length == 3 && p[2] == "plotsummary")
                    return Response.Text("<html><body><p class=\"plotpar\">" + H(Attr(t, "fullplot")) + "</p></body></html>");
                return Response.Text(ImdbDetail(t));
            }
            return Response.NotFound;
        }

        /// <summary>
        /// A search that finds just one title of that very name lands on its page, as the site's
        /// does; otherwise the hits are listed under Popular, Exact and Partial sections.
        /// </summary>
        private Response ImdbFind(string query, bool aka, bool episodes)
        {
            Func<XmlNode, string> field = n => aka ? Attr(n, "aka") : Attr(n, "name");
            List<XmlNode> hits = Titles.Where(n => Has(field(n), query) && (!episodes || Attr(n, "kind") == "episode")).ToList();
            if (hits.Count == 1 && string.Equals(field(hits[0]), query, StringComparison.OrdinalIgnoreCase))
                return Response.Text(ImdbDetail(hits[0]));
            StringBuilder html = new StringBuilder("<html><head><title>IMDb Search</title></head><body>");
            if (hits.Count == 0) html.Append("<p>No Matches.</p>");
            List<XmlNode> popular = hits.Where(n => Attr(n, "popular") == "true").ToList();
            List<XmlNode> exact = hits.Except(popular).Where(n => string.Equals(field(n), query, StringComparison.OrdinalIgnoreCase)).ToList();
            ImdbSection(html, "Popular Titles", popular);
            ImdbSection(html, "Titles (Exact Matches)", exact);
            ImdbSection(html, "Titles (Partial Matches)", hits.Except(popular).Except(exact).ToList());
            return Response.Text(html.Append("</body></html>").ToString());
        }

        private static void ImdbSection(StringBuilder html, string heading, List<XmlNode> titles)
        {
            if (titles.Count == 0) return;
            html.Append("<p style=\"margin:0\"><b>" + heading + "</b> (Displaying " + titles.Count + " Results)<table>");
            int i = 0;
            foreach (XmlNode t in titles)
            {
                string kind = Attr(t, "kind") == "vg" ? " (VG)" : Attr(t, "kind") == "series" ? " (TV series)" : Attr(t, "kind") == "episode" ? " (TV episode)" : "";
                html.Append("<tr><td>" + (++i) + ".</td><td><a href=\"/title/" + Attr(t, "id") + "/\"><img src=\"/images/" + Attr(t, "id")
                    + ".jpg\" /></a></td><td><a href=\"/title/" + Attr(t, "id") + "/\">" + H(Attr(t, "name")) + "</a> (" + Attr(t, "year") + ")" + kind + "</td></tr>");
            }
            html.Append("</table></p>");
        }

        private static string Anchors(XmlNode t, string attribute, string linkBase)
        {
            return string.Join(" | ", List(t, attribute).Select((v, i) => "<a href=\"" + linkBase + i + "/\">" + H(v) + "</a>"));
        }

        private static string ImdbDetail(XmlNode t)
        {
            string id = Attr(t, "id");
            StringBuilder html = new StringBuilder("<html><head><title>" + H(Attr(t, "name")) + "</title></head><body>");
            html.Append("<div id=\"tn15title\"><h1>" + H(Attr(t, "name")) + " <span>(<a href=\"/year/" + Attr(t, "year") + "/\">" + Attr(t, "year") + "</a>)</span></h1></div>");
            if (Attr(t, "nophoto") == "true")
                html.Append("<div class=\"photo\"><a name=\"poster\" href=\"/title/" + id + "/\" title=\"Poster Not Submitted\"><img src=\"/images/nopicture.png\" /></a></div>");
            else
                html.Append("<div class=\"photo\"><a name=\"poster\" href=\"/media/rm1/" + id + "\" title=\"" + H(Attr(t, "name")) + "\"><img src=\"/images/" + id + "s.jpg\" /></a></div>");
            if (Attr(t, "director") != "")
                html.Append("<div class=\"info\"><h5>" + (List(t, "director").Length > 1 ? "Directors:" : "Director:") + "</h5>" + Anchors(t, "director", "/name/nm" + id) + "</div>");
            if (Attr(t, "writers") != "")
                html.Append("<div class=\"info\"><h5>Writers:</h5>" + Anchors(t, "writers", "/name/wr" + id) + "</div>");
            if (Attr(t, "release") != "")
                html.Append("<div class=\"info\"><h5>Release Date:</h5>" + H(Attr(t, "release")) + "</div>");
            if (Attr(t, "genres") != "")
                html.Append("<div class=\"info\"><h5>Genre:</h5>" + Anchors(t, "genres", "/Sections/Genres/") + "</div>");
            if (Attr(t, "plot") != "")
                html.Append("<div class=\"info\"><h5>Plot:</h5>" + H(Attr(t, "plot"))
                    + (Attr(t, "fullplot") != "" ? " <a class=\"tn15more\" href=\"/title/" + id + "/plotsummary\">full summary</a>" : "") + "</div>");
            if (Attr(t, "runtime") != "")
                html.Append("<div class=\"info\"><h5>Runtime:</h5>" + H(Attr(t, "runtime")) + "</div>");
            if (Attr(t, "country") != "")
                html.Append("<div class=\"info\"><h5>Country:</h5>" + Anchors(t, "country", "/Sections/Countries/") + "</div>");
            if (Attr(t, "language") != "")
                html.Append("<div class=\"info\"><h5>Language:</h5>" + Anchors(t, "language", "/Sections/Languages/") + "</div>");
            if (Attr(t, "cast") != "")
            {
                html.Append("<div class=\"info\"><table class=\"cast\">");
                foreach (string member in List(t, "cast"))
                    html.Append("<tr><td class=\"nm\">" + H(member) + "</td></tr>");
                html.Append("</table></div>");
            }
            if (Attr(t, "rating") != "")
                html.Append("<div class=\"general rating\"><div class=\"meta\"><b>" + Attr(t, "rating") + "</b></div></div>");
            return html.Append("</body></html>").ToString();
        }

        #endregion

        #region thetvdb.com

        private Response TheTvDb(string path, Dictionary<string, string> q)
        {
            string[] p = path.Trim('/').Split('/');
            if (path == "/api/GetSeries.php")
            {
                StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<Data>\n");
                foreach (XmlNode s in Series.Where(s => Has(Attr(s, "name"), Get(q, "seriesname"))))
                    xml.Append("<Series><seriesid>" + Attr(s, "id") + "</seriesid><language>en</language><SeriesName>" + H(Attr(s, "name"))
                        + "</SeriesName><banner>graphical/" + Attr(s, "id") + "-g.jpg</banner><Overview>" + H(Attr(s, "overview")) + "</Overview><id>"
                        + Attr(s, "id") + "</id></Series>\n");
                return Response.Text(xml.Append("</Data>\n").ToString(), "text/xml");
            }
            // /api/KEY/series/ID/all/en.zip: the series and all its episodes, zipped as en.xml.
            if (p.Length == 6 && p[0] == "api" && p[2] == "series" && p[5] == "en.zip")
            {
                XmlNode s = Series.FirstOrDefault(n => Attr(n, "id") == p[3]);
                if (s == null) return Response.NotFound;
                StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<Data>\n");
                xml.Append("<Series><id>" + Attr(s, "id") + "</id><Actors>" + H(Attr(s, "actors")) + "</Actors><Genre>" + H(Attr(s, "genre"))
                    + "</Genre><Network>" + H(Attr(s, "network")) + "</Network><Overview>" + H(Attr(s, "overview")) + "</Overview><Runtime>"
                    + Attr(s, "runtime") + "</Runtime><SeriesName>" + H(Attr(s, "name")) + "</SeriesName><poster>" + Attr(s, "poster") + "</poster></Series>\n");
                foreach (XmlNode e in s.SelectNodes("episode")) xml.Append(Episode(s, e));
                MemoryStream zip = new MemoryStream();
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("en.xml").Open(), new UTF8Encoding(false)))
                    w.Write(xml.Append("</Data>\n").ToString());
                return new Response { ContentType = "application/zip", Body = zip.ToArray() };
            }
            // /api/KEY/episodes/ID/en.xml: one episode's details.
            if (p.Length == 5 && p[0] == "api" && p[2] == "episodes")
            {
                foreach (XmlNode s in Series)
                    foreach (XmlNode e in s.SelectNodes("episode"))
                        if (Attr(e, "id") == p[3])
                            return Response.Text("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<Data>\n" + Episode(s, e) + "</Data>\n", "text/xml");
            }
            return Response.NotFound;
        }

        private static string Episode(XmlNode s, XmlNode e)
        {
            return "<Episode><id>" + Attr(e, "id") + "</id><Director>" + H(Attr(e, "director")) + "</Director><EpisodeName>" + H(Attr(e, "name"))
                + "</EpisodeName><EpisodeNumber>" + Attr(e, "number") + "</EpisodeNumber><FirstAired>" + Attr(e, "aired") + "</FirstAired><GuestStars>"
                + H(Attr(e, "guest")) + "</GuestStars><Overview>" + H(Attr(e, "overview")) + "</Overview><SeasonNumber>" + Attr(e, "season")
                + "</SeasonNumber><Writer>" + H(Attr(e, "writer")) + "</Writer><filename>" + Attr(e, "filename") + "</filename><seasonid>"
                + Attr(s, "id") + Attr(e, "season") + "</seasonid><seriesid>" + Attr(s, "id") + "</seriesid></Episode>\n";
        }

        #endregion

        #region www.tvguide.com, movies.yahoo.com, epguides.com

        private Response TvGuide(string path, Dictionary<string, string> q)
        {
            if (path == "/")
                return Response.Text("<html><body><p>TV Guide</p></body></html>");
            if (path == "/search/index.aspx")
            {
                List<XmlNode> hits = Titles.Where(t => Attr(t, "tvguide") != "" && Has(Attr(t, "name"), Get(q, "keyword"))).ToList();
                if (hits.Count == 0)
                    return Response.Text("<html><body><p>Your search returned 0 results</p></body></html>");
                StringBuilder html = new StringBuilder("<html><body><table class=\"results\">");
                foreach (XmlNode t in hits)
                    html.Append("<tr><td class=\"titleCell\"><a href=\"" + Attr(t, "tvguide") + "\">" + H(Attr(t, "name")) + "</a></td><td>" + Attr(t, "year") + "</td></tr>");
                return Response.Text(html.Append("</table></body></html>").ToString());
            }
            XmlNode show = Titles.FirstOrDefault(t => Attr(t, "tvguide") == path);
            // A title whose page attribute is "gone" answers 404 even though it still shows up in
            // search results.
            if (show == null || Attr(show, "page") == "gone") return Response.NotFound;
            string picture = Attr(show, "nophoto") == "true" ? "http://www.tvguide.com/images/no-photo.jpg" : "http://www.tvguide.com/images" + path + ".jpg";
            string div = Attr(show, "kind") == "series" ? "obj-news-pic" : "obj-review-pic";
            return Response.Text("<html><body><h1>" + H(Attr(show, "name")) + "</h1><div class=\"" + div + "\"><img src=\"" + picture + "\" alt=\"\" /></div></body></html>");
        }

        private Response Yahoo(string path, Dictionary<string, string> q)
        {
            if (path == "/mv/search")
            {
                List<XmlNode> hits = Titles.Where(t => Attr(t, "yahoo") != "" && Has(Attr(t, "name"), Get(q, "p"))).ToList();
                if (hits.Count == 0)
                    return Response.Text("<html><body><p>Sorry, no matches were found for " + H(Get(q, "p")) + "</p></body></html>");
                StringBuilder html = new StringBuilder("<html><body><table class=results>");
                foreach (XmlNode t in hits)
                    html.Append("<tr valign=top><td><a href=\"http://movies.yahoo.com/movie/" + Attr(t, "yahoo") + "/info\"><b>" + H(Attr(t, "name"))
                        + "</b> (" + Attr(t, "year") + ")</a></td></tr>\n");
                return Response.Text(html.Append("</table></body></html>").ToString());
            }
            string[] p = path.Trim('/').Split('/');
            XmlNode movie = p.Length == 3 && p[0] == "movie" ? Titles.FirstOrDefault(t => Attr(t, "yahoo") == p[1]) : null;
            if (movie == null || Attr(movie, "page") == "gone") return Response.NotFound;
            if (Attr(movie, "page") == "bare")
                return Response.Text("<html><body><h1>" + H(Attr(movie, "name")) + "</h1><!-- sneak peak feature --><p>Trailer</p></body></html>");
            if (Attr(movie, "nophoto") == "true")
                return Response.Text("<html><body><h1>" + H(Attr(movie, "name")) + "</h1><p>No Poster Available</p></body></html>");
            return Response.Text("<html><body><h1>" + H(Attr(movie, "name")) + "</h1><!-- sneak peak feature --><center><img src=http://movies.yahoo.com/images/"
                + Attr(movie, "yahoo") + ".jpg width=100 height=140></center></body></html>");
        }

        private Response EpGuides(string path)
        {
            if (path.StartsWith("/menu") && path.Length == 7)
            {
                char letter = path[5];
                StringBuilder html = new StringBuilder("<html><body><table><tr><td class='tdmenu'><ul>");
                foreach (XmlNode s in Series.Where(s => Attr(s, "epguides") != ""))
                {
                    char first = char.ToLower(Attr(s, "name")[0]);
                    if (first == letter || (letter == '.' && !char.IsLetter(first)))
                        html.Append("<li><a href=\"../" + Attr(s, "epguides") + "/\">" + H(Attr(s, "name")) + "</a></li>\n");
                }
                return Response.Text(html.Append("</ul></td></tr></table></body></html>").ToString());
            }
            return Response.NotFound;
        }

        #endregion

        /// <summary>A generated cover: the request's own path drawn on a plain card.</summary>
        private Response Image(string host, string path)
        {
            if (host == "epguides.com" && !Series.Any(s => Attr(s, "epguides") != "" && path == "/" + Attr(s, "epguides") + "/cast.jpg"))
                return Response.NotFound;
            if (path.Contains("no-photo") || path.Contains("nopicture"))
                return Response.NotFound;
            using (Bitmap bmp = new Bitmap(100, 140))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9))
            {
                g.Clear(Color.SteelBlue);
                g.DrawString(host + path, font, Brushes.White, new RectangleF(4, 4, 92, 132));
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
                return new Response { ContentType = path.EndsWith(".png") ? "image/png" : "image/jpeg", Body = ms.ToArray() };
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8980;
            using (WebSitesServer server = new WebSitesServer(port))
            {
                server.Start();
                Console.WriteLine("Web sites stand-in on http://127.0.0.1:" + server.Port + "/ (set http_proxy to it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
