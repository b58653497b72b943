using System.Net;
using WebSites;

namespace WizRenameRecording.Tests
{
    /// <summary>The web-site stand-in, started once in this process; WebClient reaches it as its proxy.</summary>
    public static class WebStandIn
    {
        public static readonly WebSitesServer Server = new WebSitesServer(0);

        static WebStandIn()
        {
            Server.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Server.Port);
        }

        public static string ProxyUrl { get { return "http://127.0.0.1:" + Server.Port + "/"; } }
    }

    public abstract class OnWeb : OnInstall
    {
        protected OnWeb()
        {
            WebStandIn.Server.ToString();
        }
    }
}
