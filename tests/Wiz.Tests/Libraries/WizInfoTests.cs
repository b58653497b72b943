/*
 * Checks how WizInfo reads the PVR install. It covers folders and connection strings from the
 * registry and config.xml, plugin settings written to and read from config.xml, log routing inside
 * and outside a host program, host process and MVP client detection, skin placements and filling a
 * plugin's skin folder. Setting edits nodes in the document WizInfo hands out and returns a
 * Restore that puts the old text back on dispose. AssemblyMaker builds assemblies in a throwaway
 * AppDomain, and host-side logging runs in another AppDomain, so this domain never loads an
 * assembly with a host program's name.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using GBPVR.Public;
using WizUtilities;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class WizInfoTests : OnInstall
    {
        /// <summary>
        /// InstallDir already ends with a slash, so Root ends with a slash then a backslash, and
        /// the expected paths below are built from it the same way.
        /// </summary>
        static string Root { get { return PvrInstall.InstallDir + "\\"; } }

        /// <summary>Sets a root setting in the cached configuration for the length of a test.</summary>
        static IDisposable Setting(string name, string value)
        {
            // A name with no node under /settings makes node null, so the next line throws
            // NullReferenceException; only existing root settings can be changed.
            XmlDocument doc = WizInfo.GBPvrConfigDocument();
            XmlNode node = doc.SelectSingleNode("/settings/" + name);
            string old = node.InnerText;
            node.InnerText = value;
            // The lambda keeps the node and its old text, so disposing the result restores it, and
            // nested using blocks restore in reverse order.
            return new Restore(() => node.InnerText = old);
        }

        /// <summary>
        /// Runs its action on each Dispose call.
        /// </summary>
        class Restore : IDisposable
        {
            readonly Action mAction;
            public Restore(Action action) { mAction = action; }
            public void Dispose() { mAction(); }
        }

        [Fact]
        public void FoldersAndConnectionStringComeFromRegistryAndConfig()
        {
            // The install and data folders are both Root. The skin root adds another backslash
            // before skin2\blue, blue being the ActiveSkin setting, and the sounds folder hangs
            // straight off InstallDir.
            Assert.Equal(Root, WizInfo.GBPvrInstallDirectory());
            Assert.Equal(Root, WizInfo.GBPVRDataDir);
            Assert.Equal(Root + "Plugins\\", WizInfo.GBPvrPluginDirectory());
            Assert.Equal(Root + "\\skin2\\blue\\", WizInfo.GBPvrSkinRootDirectory());
            Assert.Equal(PvrInstall.InstallDir + "sounds", WizInfo.GBPvrSoundsDirectory());
            Assert.Equal("Debug", WizInfo.getGBPvrRootSetting("LoggingLevel"));
            // getGBPvrRootSetting reads the text of a /settings child, and a missing child ends in
            // NullReferenceException rather than a default.
            Assert.Throws<NullReferenceException>(() => WizInfo.getGBPvrRootSetting("NoSuchSetting"));

            // With no override the database is gbpvr.db3 in Root. A string set through
            // DatabaseHelperFactory wins, and setting null in the finally block clears it for
            // later tests.
            Assert.Equal("Data Source=" + Root + "gbpvr.db3", WizInfo.GBPvrDbConnectionString());
            DatabaseHelperFactory.setDbConnectionString("Data Source=/host/given.db3");
            try { Assert.Equal("Data Source=/host/given.db3", WizInfo.GBPvrDbConnectionString()); }
            finally { DatabaseHelperFactory.setDbConnectionString(null); }

            // In client mode the database is looked for in ClientRemoteDirectory joined with a
            // backslash. Both settings return to their old text when the using blocks end, so
            // isClient is false again.
            using (Setting("ClientMode", "True"))
            using (Setting("ClientRemoteDirectory", "/mnt/server"))
            {
                Assert.True(WizInfo.isClient());
                Assert.Equal("Data Source=/mnt/server\\gbpvr.db3", WizInfo.GBPvrDbConnectionString());
            }
            Assert.False(WizInfo.isClient());
        }

        [Fact]
        public void PluginSettingsCreateUpdateRemoveAndRead()
        {
            // Int, bool and string values are accepted, and the second write to Name replaces the
            // first, with config.xml on disk holding the new value.
            WizInfo.cfgCreateOrUpdatePluginProperty("WizTest", "Count", 5);
            WizInfo.cfgCreateOrUpdatePluginProperty("WizTest", "Flag", true);
            WizInfo.cfgCreateOrUpdatePluginProperty("WizTest", "Name", "first");
            WizInfo.cfgCreateOrUpdatePluginProperty("WizTest", "Name", "second");
            Assert.Contains("<Name>second</Name>", File.ReadAllText(PvrInstall.InstallDir + "config.xml"));

            Assert.Equal("second", WizInfo.cfgGetString("WizTest", "Name", "dflt"));
            Assert.Equal("second", WizInfo.getGBPvrPluginSetting("WizTest", "Name"));
            // A missing property and a name that is not a valid XML element name both give the
            // default.
            Assert.Equal("dflt", WizInfo.cfgGetString("WizTest", "Missing", "dflt"));
            Assert.Equal("dflt", WizInfo.cfgGetString("WizTest", "bad name", "dflt"));
            Assert.Equal(5, WizInfo.cfgGetInt("WizTest", "Count", 1));
            // cfgGetInt falls back to the default on text that is not a number, but cfgGetBool
            // throws FormatException.
            Assert.Equal(1, WizInfo.cfgGetInt("WizTest", "Name", 1));
            Assert.True(WizInfo.cfgGetBool("WizTest", "Flag", false));
            Assert.Throws<FormatException>(() => WizInfo.cfgGetBool("WizTest", "Name", false));
            // The two-argument overloads read root settings. There a missing setting gives the
            // default, but non-numeric text throws, unlike the plugin overload.
            Assert.Equal("blue", WizInfo.cfgGetString("ActiveSkin", "x"));
            Assert.Equal(7, WizInfo.cfgGetInt("NoSuchRoot", 7));
            Assert.Throws<FormatException>(() => WizInfo.cfgGetInt("ActiveSkin", 7));

            // Removing reports true the first time and false once the property is gone, and the
            // file loses the element.
            Assert.True(WizInfo.cfgRemovePluginProperty("WizTest", "Name"));
            Assert.False(WizInfo.cfgRemovePluginProperty("WizTest", "Name"));
            Assert.DoesNotContain("<Name>", File.ReadAllText(PvrInstall.InstallDir + "config.xml"));

            // Leading space and a sign are accepted; trailing letters and null are not.
            Assert.True(WizInfo.isInteger(" -5"));
            Assert.False(WizInfo.isInteger("5x"));
            Assert.False(WizInfo.isInteger(null));
        }

        [Fact]
        public void LogMessageGoesToWLogOutsideTheHostAndToTheHostLoggerInside()
        {
            // Outside a host, log lines go to logs/WizInfoTest.log beside the running executable,
            // and the INFO level drops the verbose message while keeping the error. The level goes
            // back to VERBOSE before the file is read.
            WizInfo.setLogFilePrefix("WizInfoTest");
            WizInfo.setLogLevel(WizInfo.LOGLVL.INFO);
            WizInfo.LogMessage("WizInfoTest", "Outside", "verbose outside");
            WizInfo.LogErrorMessage("WizInfoTest", "Outside", "error outside");
            WizInfo.setLogLevel(WizInfo.LOGLVL.VERBOSE);
            string wlog = File.ReadAllText(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "logs", "WizInfoTest.log"));
            Assert.Contains("error outside", wlog);
            Assert.DoesNotContain("verbose outside", wlog);

            // A host program is an assembly named Config (or PVRX2) loaded before WizInfo starts.
            string hostDir = Path.Combine(PvrInstall.Root, "host");
            Directory.CreateDirectory(hostDir);
            // AssemblyMaker builds Config.dll in its own domain, so this domain never loads an
            // assembly named Config.
            AssemblyMaker.Save("Config", hostDir);
            // The new domain copies this domain's setup, so it can load the test assembly and
            // start WizInfo afresh with its statics unset, after Config is loaded.
            AppDomain host = AppDomain.CreateDomain("host", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // HostSide derives from MarshalByRefObject, so this call runs inside the host
                // domain through a proxy; unloading in the finally block discards that domain and
                // the Config it loaded.
                HostSide side = (HostSide)host.CreateInstanceAndUnwrap(typeof(HostSide).Assembly.FullName, typeof(HostSide).FullName);
                side.Log(Path.Combine(hostDir, "Config.dll"));
            }
            finally { AppDomain.Unload(host); }
            string hostLog = File.ReadAllText(PvrInstall.InstallDir + "logs/gbpvr.log");
            // Inside a host, messages go to the install's logs/gbpvr.log in fixed-width columns,
            // and the ERROR level set there drops the verbose line.
            Assert.Contains("ERROR   WizInfoTest:        Inside-                  error inside", hostLog);
            Assert.DoesNotContain("verbose inside", hostLog);
        }

        /// <summary>Saves an empty assembly of the given name, made in a domain of its own.</summary>
        public class AssemblyMaker : MarshalByRefObject
        {
            /// <summary>
            /// Builds the assembly in a temporary domain and unloads it, so the dynamic assembly,
            /// which may carry a host program's name, never stays loaded in the caller's domain.
            /// </summary>
            public static void Save(string name, string dir)
            {
                AppDomain maker = AppDomain.CreateDomain("maker", null, AppDomain.CurrentDomain.SetupInformation);
                try { ((AssemblyMaker)maker.CreateInstanceAndUnwrap(typeof(AssemblyMaker).Assembly.FullName, typeof(AssemblyMaker).FullName)).Make(name, dir); }
                finally { AppDomain.Unload(maker); }
            }

            /// <summary>
            /// With AssemblyBuilderAccess.Save and a folder, one module named after the file is
            /// defined, and Save writes dir/name.dll holding no types.
            /// </summary>
            public void Make(string name, string dir)
            {
                AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
                ab.DefineDynamicModule(name, name + ".dll");
                ab.Save(name + ".dll");
            }
        }

        public class HostSide : MarshalByRefObject
        {
            public void Log(string hostAssembly)
            {
                // The host assembly is loaded before any WizInfo call in this domain, then the
                // level is set to ERROR so only the error message should reach the log.
                Assembly.LoadFrom(hostAssembly);
                WizInfo.setLogLevel(WizInfo.LOGLVL.ERROR);
                WizInfo.LogMessage("WizInfoTest", "Inside", "verbose inside");
                WizInfo.LogErrorMessage("WizInfoTest", "Inside", "error inside");
            }
        }

        [Fact]
        public void HostProgramMvpClientAndPlacement()
        {
            string exe = Path.Combine(PvrInstall.Root, "PVRX2.exe");
            // A copy of /bin/sleep named PVRX2.exe gives a process of that name that runs for 30
            // seconds. The finally block kills it if needed and waits, so it is gone before the
            // last check.
            File.Copy("/bin/sleep", exe, true);
            Assert.False(WizInfo.isGbpvrPvrX2Running());
            using (Process p = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false }))
            {
                try { Assert.True(WizInfo.isGbpvrPvrX2Running()); }
                finally { if (!p.HasExited) p.Kill(); p.WaitForExit(); }
            }
            Assert.False(WizInfo.isGbpvrPvrX2Running());

            // A plugin helper built with a client name of the MVP- form makes isRunningOnMVP true,
            // and setting null afterwards restores the default.
            Assert.False(WizInfo.isRunningOnMVP());
            PluginHelperFactory.setPluginHelper(new PluginHelper(WizInfo.GBPvrConfigDocument(), "MVP-00D0E0112233"));
            try { Assert.True(WizInfo.isRunningOnMVP()); }
            finally { PluginHelperFactory.setPluginHelper(null); }

            string skin = Path.Combine(PvrInstall.Root, "placement-skin.xml");
            // The placement's loc gives x and y and size gives width and height, so loc 10,20 and
            // size 30,40 read back as RectangleF(10, 20, 30, 40).
            File.WriteAllText(skin, "<settings><Placements><Placement name=\"Box\" loc=\"10,20\" size=\"30,40\"/></Placements></settings>");
            GBPVRX2.SkinHelper2 helper = new GBPVRX2.SkinHelper2(skin);
            Assert.Equal(new RectangleF(10, 20, 30, 40), WizInfo.getPlacementRectangle(helper, "Box"));
            // An unknown placement name throws a plain Exception with this message, wrapping the
            // error that caused it.
            Exception e = Assert.Throws<Exception>(() => WizInfo.getPlacementRectangle(helper, "Nowhere"));
            Assert.Equal("Cannot locate placementName: Nowhere in skin.", e.Message);
            Assert.NotNull(e.InnerException);
        }

        [Fact]
        public void SkinFolderIsFilledFromTheBlueSkin()
        {
            // The blue skin folder of plugin WizTest holds a skin.xml and a task.png, to be copied
            // into other skins.
            string blue = PvrInstall.InstallDir + "skin2/blue/WizTest/";
            Directory.CreateDirectory(blue);
            File.WriteAllText(blue + "skin.xml", "<settings/>");
            using (Bitmap bmp = new Bitmap(8, 4)) bmp.Save(blue + "task.png", ImageFormat.Png);

            // The task image is found, but Image.FromFile under Mono does not map the backslashes
            // of its path, so only the case with no image is checked here.
            using (Setting("ActiveSkin", "dark"))
            {
                string dark = PvrInstall.InstallDir + "skin2/dark/WizTest/";
                Directory.CreateDirectory(dark);
                File.WriteAllText(dark + "skin.xml", "<settings><mine/></settings>");
                // With ActiveSkin set to dark, filling copies the missing task.png from blue but
                // leaves the skin.xml already in dark untouched.
                WizInfo.populateSkinDirectoryIfNeccessary("WizTest");
                Assert.Equal("<settings><mine/></settings>", File.ReadAllText(dark + "skin.xml"));
                Assert.True(File.Exists(dark + "task.png"));

                // A plugin with no task image gives null.
                Assert.Null(WizInfo.getTaskImageIfExists("NoSuchPlugin"));
            }
        }
    }
}
