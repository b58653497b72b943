// Stand-in for the PVR host's GBPVR.Public assembly: the plug-in helper, the host logger, the
// database helper, the key bindings and the render element. A plain stand-in of the host program,
// not a rebuild: only the members the project's files call, plus the setters a host (the example,
// the tests) uses to set it up.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace GBPVR.Public
{
    /// <summary>What the host hands its plug-ins: its configuration and the client they run for.</summary>
    public class PluginHelper
    {
        private readonly XmlDocument mConfiguration;
        private readonly string mClientIdentifier;

        public PluginHelper(XmlDocument configuration, string clientIdentifier)
        {
            mConfiguration = configuration;
            mClientIdentifier = clientIdentifier;
        }

        public XmlDocument GetConfiguration()
        {
            return mConfiguration;
        }

        public string GetClientIdentifier()
        {
            return mClientIdentifier;
        }

        /// <summary>Releases the images of the render elements a plug-in no longer draws.</summary>
        public void DisposeResources(ArrayList elements)
        {
            if (elements == null) return;
            foreach (object o in elements)
            {
                GBPVRUiElement element = o as GBPVRUiElement;
                if (element != null && element.image != null)
                {
                    element.image.Dispose();
                    element.image = null;
                }
            }
        }
    }

    public static class PluginHelperFactory
    {
        private static PluginHelper mHelper;

        /// <summary>The helper the host has set, else null (outside the host).</summary>
        public static PluginHelper getPluginHelper()
        {
            return mHelper;
        }

        public static void setPluginHelper(PluginHelper helper)
        {
            mHelper = helper;
        }
    }

    public static class DatabaseHelperFactory
    {
        private static string mConnectionString;

        /// <summary>The connection string the host has set, else null.</summary>
        public static string getDbConnectionString()
        {
            return mConnectionString;
        }

        public static void setDbConnectionString(string connectionString)
        {
            mConnectionString = connectionString;
        }
    }

    /// <summary>
    /// The host's log: lines appended to logs/PREFIX.log in the install folder named in the
    /// registry (the current folder when there is none), filtered by the level.
    /// </summary>
    public static class Logger
    {
        private const int ERROR = 3, INFO = 1, ALL = 0;
        private static int mLevel = INFO;
        private static string mPrefix = "gbpvr";

        public static void SetLogFilePrefix(string prefix)
        {
            mPrefix = prefix;
        }

        public static void SetLogLevel(string level)
        {
            switch ((level ?? "").ToLower())
            {
                case "error": mLevel = ERROR; break;
                case "info": mLevel = INFO; break;
                default: mLevel = ALL; break;
            }
        }

        /// <summary>Every line is appended and closed at once, so the log is always flushed.</summary>
        public static void ActivelyFlushLog()
        {
        }

        public static string LogFileName
        {
            get
            {
                string dir = null;
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\devnz"))
                    if (key != null) dir = key.GetValue("GBPVR INSTALLDIR") as string;
                if (string.IsNullOrEmpty(dir)) dir = Directory.GetCurrentDirectory();
                return Path.Combine(Path.Combine(dir, "logs"), mPrefix + ".log");
            }
        }

        public static void Verbose(string message) { write(ALL, "VERBOSE", message); }
        public static void Info(string message) { write(INFO, "INFO", message); }
        public static void Warning(string message) { write(INFO, "WARNING", message); }
        public static void Error(string message) { write(ERROR, "ERROR", message); }

        private static void write(int level, string name, string message)
        {
            if (level < mLevel) return;
            string file = LogFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + name.PadRight(8) + message + Environment.NewLine);
        }
    }

    /// <summary>Maps keys to the host's commands ("HLIST_UP" and so on) from the host's bindings.</summary>
    public class KeyCommandHelper
    {
        private readonly Hashtable mBindings = new Hashtable();

        public void Bind(Keys key, string command)
        {
            mBindings[key] = command;
        }

        /// <summary>The command bound to the key with its modifiers, or null.</summary>
        public string KeyMapping(KeyEventArgs e)
        {
            return (string)mBindings[e.KeyData];
        }
    }

    /// <summary>One image the host draws at a rectangle of the screen.</summary>
    public class GBPVRUiElement
    {
        public string name;
        public RectangleF rect;
        public Image image;
        public int alpha;
        public bool forceRefresh;

        public GBPVRUiElement(string name, RectangleF rect, Image image) : this(name, rect, image, 255)
        {
        }

        public GBPVRUiElement(string name, RectangleF rect, Image image, int alpha)
        {
            this.name = name;
            this.rect = rect;
            this.image = image;
            this.alpha = alpha;
        }

        public void SetRect(RectangleF rect)
        {
            this.rect = rect;
        }
    }
}
