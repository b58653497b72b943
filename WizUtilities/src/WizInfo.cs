using System;
using System.Drawing;
using System.Xml;
using System.ServiceProcess;

namespace WizUtilities
{
    public static class WizInfo
    {
        static LOGLVL logLvl;
        static bool mInPVRX2 = false;
        static XmlDocument defaultSettings = null;
        
        static WizInfo()
        {
            // This runs during type initialisation, so a missing LoggingLevel element or an
            // unreadable config.xml makes every later use of WizInfo fail with a
            // TypeInitializationException.
            String s = getGBPvrRootSetting("LoggingLevel");
            switch (s.ToLower())
            {
                case "debug":
                    logLvl = LOGLVL.VERBOSE;
                    break;
                case "info":
                    logLvl = LOGLVL.INFO;
                    break;
                case "error":
                    logLvl = LOGLVL.ERROR;
                    break;
                // An unrecognised level, such as "warning", logs everything.
                default:
                    logLvl = LOGLVL.VERBOSE;
                    break;
            }
            string AssList = getAssemblyListInfo();
            // Any loaded assembly whose name starts with "PVRX2" or "Config" switches logging and
            // settings to the host's logger; the trailing spaces match the 21-wide name column
            // built in getAssemblyListInfo, so a longer name such as "PVRX2Helper" does not match
            // "PVRX2   ".
            if (AssList.Contains("PVRX2   ") || AssList.Contains("Config  "))
                mInPVRX2 = true;
        }

        #region " WizInfo Members" 

        public static XmlDocument DefaultSettings
        {
            get
            {
                // The host's configuration is preferred and cached; config.xml is read from disk
                // only when no plugin helper exists or it returns null. After that the cached
                // document is reused until the setter replaces it.
                if (defaultSettings == null)
                {
                    if (GBPVR.Public.PluginHelperFactory.getPluginHelper() != null)
                        defaultSettings = GBPVR.Public.PluginHelperFactory.getPluginHelper().GetConfiguration();
                }
                if (defaultSettings == null)
                {
                    defaultSettings = new XmlDocument();
                    // A null resolver stops Load from fetching any external DTD or entity that
                    // config.xml refers to.
                    defaultSettings.XmlResolver = null;
                    // GBPVRDataDir can be null when no candidate folder exists; the concatenation
                    // then gives just "config.xml", which is resolved against the current
                    // directory.
                    defaultSettings.Load(GBPVRDataDir + "config.xml");
                }

                return defaultSettings;
            }
            set { defaultSettings = value; }
        }

        /// <summary>
        /// This function is defined for future enhancements. It will be less spammy.
        /// </summary>
        /// <param name="prefix">Prefix used to name the next new log file.</param>
        public static void setLogFilePrefix(String prefix)
        {
            if (mInPVRX2)
                GBPVR.Public.Logger.SetLogFilePrefix(prefix);
            else
                WizGenHelper.WLog.setLogFilePrefix(prefix);
        }

        /// <summary>
        /// Defiens the necessary logging level to record a message
        /// </summary>
        /// <param name="lvl">Level required to log this message</param>
        public static void setLogLevel(LOGLVL lvl)
        {
            if (mInPVRX2)
            {
                switch (lvl) {
                    case LOGLVL.ERROR:
                        GBPVR.Public.Logger.SetLogLevel("Error");
                        break;
                    case LOGLVL.INFO:
                        GBPVR.Public.Logger.SetLogLevel("Info");
                        break;
                    case LOGLVL.VERBOSE:
                    // The host logger has no separate warning level, so WARNING is widened to
                    // "All".
                    case LOGLVL.WARNING:
                        GBPVR.Public.Logger.SetLogLevel("All");
                        break;
                }
            }
            else
            {
                switch (lvl) {
                    case LOGLVL.ERROR:
                        WizGenHelper.WLog.setLogLevel(WizGenHelper.WLog.LOGLVL.ERROR);
                        break;
                    case LOGLVL.INFO:
                        WizGenHelper.WLog.setLogLevel(WizGenHelper.WLog.LOGLVL.INFO);
                        break;
                    case LOGLVL.VERBOSE:
                        WizGenHelper.WLog.setLogLevel(WizGenHelper.WLog.LOGLVL.VERBOSE);
                        break;
                    // WLog is also given VERBOSE for WARNING, so both back ends treat WARNING the
                    // same way.
                    case LOGLVL.WARNING:
                        WizGenHelper.WLog.setLogLevel(WizGenHelper.WLog.LOGLVL.VERBOSE);
                        break;
                }
            }
            // The level is stored even if the switch matched no case, so logLvl always holds the
            // caller's value.
            logLvl = lvl;
        }

        public static void LogFlush()
        {
            if (mInPVRX2)
                GBPVR.Public.Logger.ActivelyFlushLog();
            else
                WizGenHelper.WLog.ActiveFlush = true;
        }

        /// <summary>
        /// Used to pad a string to a particular length.
        /// </summary>
        /// <param name="inStr">The string to pad</param>
        /// <param name="len">The length to which you wish to pad</param>
        /// <returns></returns>
        private static string padRight(string inStr, int len)
        {
            if (inStr.Length < len)
                return inStr.PadRight(len);
            else return inStr;
        }

        /// <summary>
        /// Main logging routine - requires 4 parameters
        /// </summary>
        /// <param name="plugin">The name of the calling plugin</param>
        /// <param name="method">The method name within the calling pluging that is logging</param>
        /// <param name="message">An error message</param><param name="lvl">The logging level: ERROR, INFO, WARNING, VERBOSE, OFF</param>
        public static void LogMessage(string plugin, string method, string message, LOGLVL lvl)
        {          
            if (mInPVRX2)
            {
                // The host logger gets one pre-formatted line. The plugin name is padded to 20
                // characters and the method to 25 so messages line up, for example "Wiz: " + 15
                // spaces, then "Load- " + 19 spaces, then the text. Longer names are not cut. An
                // empty plugin or method adds no column. A null argument is not equal to "", so it
                // gets padded as well.
                string logMesg = "";
                if (plugin != "")
                    logMesg = padRight(plugin + ": ", 20);
                if (method != "")
                    logMesg += padRight(method + "- ", 25);
                logMesg += message;
                switch (lvl)
                {
                    case LOGLVL.VERBOSE:
                        GBPVR.Public.Logger.Verbose(logMesg);
                        break;
                    case LOGLVL.INFO:
                        GBPVR.Public.Logger.Info(logMesg);
                        break;
                    case LOGLVL.WARNING:
                        GBPVR.Public.Logger.Warning(logMesg);
                        break;
                    case LOGLVL.ERROR:
                        GBPVR.Public.Logger.Error(logMesg);
                        break;
                    // OFF drops the message on both back ends.
                    case LOGLVL.OFF:
                        break;
                    default:
                        GBPVR.Public.Logger.Verbose(logMesg);
                        break;
                }
            }
            else
            {
                // WLog gets the three parts separately and does its own formatting.
                switch (lvl)
                {
                    case LOGLVL.VERBOSE:
                        WizGenHelper.WLog.LogMessage(plugin, method, message);
                        break;
                    case LOGLVL.INFO:
                        WizGenHelper.WLog.LogInfoMessage(plugin, method, message);
                        break;
                    case LOGLVL.WARNING:
                        WizGenHelper.WLog.LogWarningMessage(plugin, method, message);
                        break;
                    case LOGLVL.ERROR:
                        WizGenHelper.WLog.LogErrorMessage(plugin, method, message);
                        break;
                    case LOGLVL.OFF:
                        break;
                    default:
                        WizGenHelper.WLog.LogMessage(plugin, method, message);
                        break;
                }
            }
        }

        /// <summary>
        /// Main logging routine - requires 3 parameters, message level will be VERBOSE
        /// </summary>
        /// <param name="plugin">>The name of the calling plugin</param>
        /// <param name="method">The method name within the calling pluging that is logging</param>
        /// <param name="message">An error message</param>
        public static void LogMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.VERBOSE);
        }

        /// <summary>
        /// Main logging routine - requires 3 parameters, message level will be INFO
        /// </summary>
        /// <param name="plugin">The name of the calling plugin</param>
        /// <param name="method">The method name within the calling pluging that is logging</param>
        /// <param name="message">An error message</param>
        public static void LogInfoMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.INFO);
        }

        /// <summary>
        /// Main logging routine - requires 3 parameters, message level will be WARNING
        /// </summary>
        /// <param name="plugin">The name of the calling plugin</param>
        /// <param name="method">The method name within the calling pluging that is logging</param>
        /// <param name="message">An error message</param>
        public static void LogWarningMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.WARNING);
        }


        /// <summary>
        /// Main logging routine - requires 3 parameters, message level will be ERROR
        /// </summary>
        /// <param name="plugin">>The name of the calling plugin</param>
        /// <param name="method">The method name within the calling pluging that is logging</param>
        /// <param name="message">An error message</param>
        public static void LogErrorMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.ERROR);
        }

        /// <summary>
        /// Makes sense to just make a single call to log the list of loaded assemblies at startup.
        /// </summary>
        /// <returns>Text containing the Assmbly & Version</returns>
        public static String getAssemblyListInfo()
        {
            Boolean SkipAssmbly = false;
            String Sl = "";
            try
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                System.Reflection.Assembly[] Aslist = currentDomain.GetAssemblies();

                foreach (System.Reflection.Assembly ass in Aslist)
                {
                    SkipAssmbly = false;
                    System.Reflection.AssemblyName aname = new System.Reflection.AssemblyName(ass.FullName);
                    String[] aParts = aname.Name.Split('.');
                    // The first dotted part of the name picks the filter: System.*, Microsoft.*,
                    // vshost.*, Accessibility.* and names starting with "msc" or "msv" are left
                    // out. System.Data.SQLite is the one System assembly that is kept.
                    switch (aParts[0])
                    {
                        case "System":
                            if (aname.Name != "System.Data.SQLite")
                                SkipAssmbly = true;
                            break;
                        case "vshost":
                        case "Microsoft":
                        case "Accessibility":
                            SkipAssmbly = true;
                            break;
                        default:
                            if (aParts[0].StartsWith ("msc") || aParts[0].StartsWith("msv"))
                                SkipAssmbly = true;
                            break;
                    }
                    // Dynamic assemblies have no Location, so they are left out of the list too.
                    String aLoc = ass.IsDynamic ? "" : ass.Location.Replace("file:///", "");
                    if (!SkipAssmbly && aLoc != "")
                    {
                        aname.CodeBase = ass.CodeBase;
                        Sl += aname.Name.PadRight(21) + "- v";
                        Sl += aname.Version.ToString().PadRight(17) + "| ";
                        Sl += aLoc;
                        Sl += System.Environment.NewLine;
                    }
                }
            }
            catch (System.Exception eX)
            {
                // On failure the text returned is the error message instead of the partial list.
                // The static constructor's checks for "PVRX2" and "Config" then find nothing.
                Sl = "WizInfo.getAssemblyList() - Unable to get assembly list: " + eX.Message;
            }
            return Sl;
        }

        /// <summary>
        /// Obtains the revision number of a dll or exe - returns as a string.
        /// Call it using WizInfo.getAssemblyVersion(this), or getAssemblyVersion(this)
        /// </summary>
        /// <param name="targetClass">The class you want the version for, typically pass (this)</param>
        /// <returns>A string containing w.x.y.z format such as 1.0.10.*</returns>
        public static String getAssemblyVersion(Object targetClass)
        {
            // Any failure, including a null targetClass, returns "*UNKNOWN*" and never throws.
            String versionString = "*UNKNOWN*";
            try
            {
                System.Type tClass = targetClass.GetType();
                System.Reflection.Assembly callingAssembly;

                //Get the assembly that this method is invoked from.
                callingAssembly = System.Reflection.Assembly.GetAssembly(tClass);
                System.Reflection.AssemblyName assemblyName = callingAssembly.GetName();

                System.Version version = assemblyName.Version;
                versionString = version.ToString();
            }
            catch { };
            return versionString;
        }

        /// <summary>
        /// This wraps the skin lookup so that a missing placement is logged before the error goes
        /// up. The exception thrown names the placement and keeps the original as its inner
        /// exception.
        /// </summary>
        public static RectangleF getPlacementRectangle(GBPVRX2.SkinHelper2 skinHelper, String placementName)
        {
            RectangleF myRect;
            try
            {
                myRect = skinHelper.getPlacementRect(placementName);
            }
            catch (Exception e)
            {
                String message = "Cannot locate placementName: " + placementName + " in skin.";
                LogErrorMessage("WizInfo", "getPlacementRectangle()", message);
                throw new Exception(message, e);
            }
            return myRect;
        }

        /// <summary>
        /// THIS IS NOW DEPRECATED AS OF GBPVR 3.1.15.0
        /// Uses registry to determine the CONFIG DIRECTORY
        /// This is the %ALLUSERSPROFILE%\Application Data\GB-PVR\ directory
        /// </summary>
        /// <param name="keyName">GBPVR DataDir or GBPVR InstallDir or possibly a new keyname</param>
        /// <returns>The directory from the registry key contents</returns>
        private static string getGbpvrDirRegKey(string keyName)
        {
            // by default we will look in SOFTWARE\devnz for our install info
            // this is important - if this is running in the VS2005 under W2k3/WinXP the system 
            // will migrate the section to WOW6432Node - so check the registry accordingly
            Microsoft.Win32.RegistryKey theKey = Microsoft.Win32.Registry.LocalMachine;
            string DevNzSubKey = @"SOFTWARE\devnz";
            string dataDirPath = null;
            Microsoft.Win32.RegistryKey GBPVRHome = null;
            try
            {
                GBPVRHome = theKey.OpenSubKey(DevNzSubKey);
            }
            catch
            {
                GBPVRHome = null;
            }
            // OpenSubKey returns null for a missing key, and throws when access is denied
            if (GBPVRHome == null)
            {
                // if that fails then it must be written in the WOW6432Node
                DevNzSubKey = @"SOFTWARE\Wow6432node\devnz";
                try
                {
                    GBPVRHome = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DevNzSubKey);
                }
                catch
                {
                    GBPVRHome = null;
                }
            }
            if (GBPVRHome != null)
            {
                try
                {
                    // The value name is upper-cased before the lookup, for example "GBPVR
                    // DATADIR".
                    dataDirPath = (string)GBPVRHome.GetValue(keyName.ToUpper());
                }
                catch
                {
                }
                GBPVRHome.Close();
            }

            // if this is still null then fall back to the default install location
            if (dataDirPath == null)
                dataDirPath = @"C:\Program Files\devnz\gbpvr\";
            else if (!dataDirPath.EndsWith(@"\"))
                dataDirPath = dataDirPath + @"\";

            // Even the hard-coded default is checked, so the result is either an existing folder
            // or null.
            if (!System.IO.Directory.Exists(dataDirPath))
                dataDirPath = null;
            
            return dataDirPath;
        }

        /// <summary>
        /// Obtain the GBPVR default datadiretory - should now be in the alluser section
        /// and not in the install dir - is obtained from the registry value
        /// </summary>
        /// <returns>The GBPvrDataDir value fromthe registry</returns>
        public static string GBPVRDataDir
        {
            get
            {
                String s = getGbpvrDirRegKey(@"GBPVR DataDir");
                // When there is no data folder, the install folder is used instead.
                if (s == null || s == "")
                    s = getGbpvrDirRegKey(@"GBPVR InstallDir");
                return s;
            }
        }

        private static string GBPvrRootDir
        {
            get
            {
                return getGbpvrDirRegKey(@"GBPVR InstallDir");
            }
        }

        /// <summary>
        /// Get the GBPVR databaseconnectionstring information for this installation to base its
        /// directory locations on. It extracts this data from the config.xml file in the GBPVRDataDir
        /// </summary>
        /// <returns>A string object with the location of the db connection string
        /// for thw wizengine to connect to</returns>
        public static string GBPvrDbConnectionString()
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            string s = "";
            document.Load(GBPVRDataDir + @"config.xml");
            // In client mode a relative ".\" in the database string is pointed at the remote
            // folder. Otherwise the host's database helper is asked first.
            if (isClient())
            {
                s = document.SelectSingleNode("/settings/DatabaseConnectionString").InnerText.Replace(@".\", getClientRemoteDirectory() + @"\");
            }
            else
            {
                s = GBPVR.Public.DatabaseHelperFactory.getDbConnectionString() ?? "";
            }

            // If the client replacement or the helper gives nothing, ".\" is resolved against the
            // install folder. GBPvrRootDir already ends with a backslash.
            if (s == "")
            {
                s = document.SelectSingleNode("/settings/DatabaseConnectionString").InnerText;
                s = s.Replace(@".\", GBPvrRootDir);
            }
            return s;
        }

        /// <summary>
        /// Due to the migration of the data files to the AllUser area then its also a good
        /// idea to keep the plugins part of that structure as well
        /// </summary>
        /// <returns>A string object of the plugin directory</returns>
        public static string GBPvrPluginDirectory()
        {
            return GBPvrRootDir + @"Plugins\";
        }

        public static XmlDocument GBPvrConfigDocument()
        {
            return DefaultSettings;
        }

        /// <summary>
        /// Get the windows registry install path for GBPVR 
        /// </summary>
        /// <returns>A string containing the directory path to the application directory.</returns>
        public static string GBPvrInstallDirectory()
        {
            return GBPvrRootDir;
        }

        public static string GBPvrLegacySkinRootDirectory()
        {
            string strRootSkinDirectory = cfgGetString("RootSkinDirectory", @"\skin\");
            string strActiveSkinDir = cfgGetString("ActiveSkin", "blue");
            // RootSkinDirectory defaults to "\skin\" with slashes at both ends, and the folder
            // from the registry also ends in a backslash, so the joined path has a doubled
            // separator, for example "...gbpvr\\skin\blue\".
            return GBPvrRootDir + @strRootSkinDirectory + strActiveSkinDir + @"\";
        }

        public static string GBPvrSkinRootDirectory()
        {
            // Hard wire until we get these settings back in the config.xml
            return GBPvrLegacySkinRootDirectory().Replace(@"\skin\", @"\skin2\");
        }

        public static string GBPvrLegacyStandardSkinDirectory()
        {
            //  used to obtain the Wiz skindirectory irrespective of the users current skin.
            //  THis allows us to obtain images and fonts etc for our pages regardless.
            string strRootSkinDirectory = cfgGetString("RootSkinDirectory", @"\skin\");
            string strActiveSkinDir = "blue";
            return GBPvrRootDir + @strRootSkinDirectory + strActiveSkinDir + @"\";
        }

        public static string GBPvrStandardSkinDirectory()
        {
            // Hard wire until we get these settings back in the config.xml
            return GBPvrLegacyStandardSkinDirectory().Replace(@"\skin\", @"\skin2\");
        }

        /// <summary>
        /// System sounds directory will be the alluser area so it should be obtained 
        /// from the config file.
        /// </summary>
        /// <returns>A string object pointing to the core system sounds location</returns>
        public static string GBPvrSoundsDirectory()
        {
            return getGBPvrRootSetting("SystemSoundsDirectory");
        }

	    /// <summary>
	    /// Used to determine if the GBPvr installation instance is running as a client
	    /// </summary>
	    public static bool isClient()
	    {
            // This is true only for "true" in any letter case. A missing ClientMode element
            // throws, as getGBPvrRootSetting does.
            return (getGBPvrRootSetting("ClientMode").ToLower() == "true");
	    }
	
	    public static string getClientRemoteDirectory()
        {
            return getGBPvrRootSetting("ClientRemoteDirectory");
        }

        public static bool isRunningOnMVP()
        {
            string clientIdentifier = "NONE";
            if (GBPVR.Public.PluginHelperFactory.getPluginHelper() != null)
            {
                clientIdentifier = GBPVR.Public.PluginHelperFactory.getPluginHelper().GetClientIdentifier();
            }
            // With no plugin helper the identifier stays "NONE", so the result is false.
            return clientIdentifier.Contains("MVP");
        }

        private static string ClientType()
        {
            string clientType;
            // The first four characters of the client identifier are dropped to form the MAC
            // element name. This throws if there is no plugin helper or the identifier is shorter
            // than four characters.
            string tempXML = "/settings/MVPSpecificSettings/MAC-" + GBPVR.Public.PluginHelperFactory.getPluginHelper().GetClientIdentifier().Substring(4) + "/MVPClientType";

            System.Xml.XmlDocument configDoco = GBPVR.Public.PluginHelperFactory.getPluginHelper().GetConfiguration();

            System.Xml.XmlNode tempNode = configDoco.SelectSingleNode(tempXML);
            if (tempNode != null)
            {
                clientType = tempNode.InnerText;
            }
            else
            {
                // "NotSet" is returned when the client has no MVPClientType element.
                clientType = "NotSet";
            }

            return clientType;
        }

        /// <summary>
        /// Gets an item from the root section of the gbpvr config file.
        /// </summary>
        /// <param name="key">String; name of element to ask config file for</param>
        /// <returns>String; the contents of the element value</returns>
        public static string getGBPvrRootSetting(string key)
        {
            String xPath = "/settings/" + key;
            XmlDocument configXml = GBPvrConfigDocument();

            XmlNode textNode;
            textNode = configXml.SelectSingleNode(xPath);
            // A missing element makes textNode null, so this throws a NullReferenceException.
            // Callers that need a default should use cfgGetString(property, default) instead.
            return textNode.InnerText;
        }

        public static string getGBPvrPluginSetting(string pluginSection, string key)
        {
            String xPath = "/settings/PluginSettings/" + pluginSection + "/" + key;
            XmlDocument configXml = GBPvrConfigDocument();

            XmlNode textNode;
            textNode = configXml.SelectSingleNode(xPath);
            return textNode.InnerText;
        }

        /// <summary>
        /// Checks to see if the GBPVR recording service is running.
        /// </summary>
        /// <returns>True if service is running</returns>
        public static bool isGbpvrRecordingServiceRunning()
        {
            String ServiceName = "GB-PVR Recording Service";
            using (ServiceController sc = new ServiceController(ServiceName))
            {
                // The ServiceController constructor does not check the name; Status throws
                // InvalidOperationException if the service is not installed.
                if (sc.Status.Equals(ServiceControllerStatus.Running))
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Checks to see if the GBPVR PVRX2.exe is running.
        /// </summary>
        /// <returns>True if PVRX2.EXE is running</returns>
        public static bool isGbpvrPvrX2Running()
        {
            bool rc = false;
            
            string fName = "";
            System.Diagnostics.Process[] Procs = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process P in Procs)
            {   // saints preserve us!  x64 doesn't like peeking into system processes...
                // The Process class contructor calls Windows API, and gives the exception:
                // NT AUTHORITY\SYSTEM (Error: 00000005) .... lots of porcess dropped like
                // System, Smss.exe, WinInit.exe, LogOnUI.exe, NIS.exe, Media Center.EXE/ehRecvr.exe
                // A process that ends while the list is walked has no name left to read; it is
                // passed over like Idle.
                string pName;
                try { pName = P.ProcessName; } catch { pName = "Idle"; }
                if  (pName != "System" && pName != "Idle")  {
                    // Also watch for TV/TvSignal.EXE, VMware-hostd.exe, vmware-vmx.exe, VmtoolsD.exe
                    try {
                        // MainModule also throws for other protected or cross-bitness processes;
                        // those count as not matching.
                        fName = P.MainModule.FileName.ToLower();
                    } catch {
                        fName = "";
                    }
                    if (fName.EndsWith("pvrx2.exe"))
                    {
                        rc = true;
                        break;
                    }

                    // But new GBPVR auto-upgrade may rename the executable!  Maybe
                    if (fName.EndsWith("gbpvr.exe"))
                    {
                        rc = true;
                        break;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Checks to see if the directory for the skin needs to be created from the
        /// default - if not the directory is created and the files are copied to it
        /// </summary>
        /// <param name="skinSubDir">The directory in the skin folders to check</param>
	    public static void populateSkinDirectoryIfNeccessary(string skinSubDir)
        {            
            LogMessage("WizUiHelper", "populateSkinDirectoryIfNecessary()",skinSubDir, LOGLVL.INFO);
            string targetSkin = GBPvrSkinRootDirectory() + skinSubDir;
            // This Replace changes nothing, because GBPvrSkinRootDirectory has already switched
            // \skin\ to \skin2\.
            targetSkin = targetSkin.Replace(@"\skin\", @"\skin2\");
            LogMessage("WizUiHelper", "populateSkinDirectoryIfNecessary()","TargetSkin: " + targetSkin, LOGLVL.INFO);
            string blueSkin = GBPvrStandardSkinDirectory() + skinSubDir;
            blueSkin = blueSkin.Replace(@"\skin\", @"\skin2\");         
            LogMessage("WizUiHelper", "populateSkinDirectoryIfNecessary()","BlueSkin: " + blueSkin, LOGLVL.INFO);
            // A failed CreateDirectory is only logged. The copy loop below then fails on the
            // missing directory.
            if (!System.IO.Directory.Exists(targetSkin))
            {
                LogMessage("WizUiHelper", "populateSkinDirectoryIfNecessary()","I don't think " + targetSkin + " directory exists", LOGLVL.INFO);
                try
                {
                    System.IO.Directory.CreateDirectory(targetSkin);
                }
                catch (Exception e)
                {
                    LogMessage("WizUiHelper", "populateSkinDirectoryIfNecessary()","Bummer, guess I was wrong. " + e.Message, LOGLVL.INFO);
                }
            }
            // We now have a directory - check and see if it matches the default one.  
            String[] filenames = System.IO.Directory.GetFiles(blueSkin, "*.*");
            for (int i = 0; i < filenames.Length; i++)
            {
                string fn = System.IO.Path.GetFileName(filenames[i]);
                if (!System.IO.File.Exists(targetSkin + @"\" + fn))
                {                   
                    System.IO.File.Copy(filenames[i], targetSkin + @"\" + fn);
                }
            }
        }

        public static Image getTaskImageIfExists(string skinSubDir)
        {
            Image image = null;
            string taskDir = GBPvrSkinRootDirectory() + skinSubDir + @"\";
            taskDir = taskDir.Replace(@"\skin\", @"\skin2\");            
            string taskJpg = taskDir + @"task.jpg";
            // task.jpg is preferred, and task.png is used only when there is no jpg. The result is
            // null when neither exists.
            if (!System.IO.File.Exists(taskJpg))
                taskJpg = taskDir + @"task.png";

            if (System.IO.File.Exists(taskJpg))
                image = Image.FromFile(taskJpg);

            return image;
        }

        public static void cfgCreateOrUpdatePluginProperty(string section, string property, object value)
        {
            XmlNode pluginNode = null;
            XmlNode tnode = null;

            XmlDocument configDoco = GBPvrConfigDocument();

            // A section or property name that is not a valid XPath name step makes
            // SelectSingleNode throw.
            pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section + "/" + property);

            if (pluginNode == null)
            {
                // try to find the plugin node.
                pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section);
                if (pluginNode == null)
                {
                    // Didn't find the PluginNode.
                    pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings");
                    tnode = configDoco.CreateNode(XmlNodeType.Element, section, null);
                    pluginNode.AppendChild(tnode);
                    pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section);
                }
                tnode = configDoco.CreateNode(XmlNodeType.Element, property, null);
                pluginNode.AppendChild(tnode);
                pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section + "/" + property);
            }

            // The value is stored as ToString() text. A null value throws before anything is
            // saved.
            pluginNode.InnerText = value.ToString();
            try
            {
                // The whole document is written to config.xml in the data folder, even when it
                // came from the host. If the write fails, the change still stays in the cached
                // document in memory.
                using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(GBPVRDataDir + @"config.xml", null))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    configDoco.Save(writer);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                GBPVR.Public.Logger.Error("WizInfo: Error trying to update/create config setting: " + section + "/" + property + " to " + value.ToString());
                GBPVR.Public.Logger.Error("WizInfo: " + e.Message);
            }
        }

        /// <summary>
        /// Removes a Property from the Pluign Section.  Returns True/False for success or failure.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="property"></param>
        /// <returns>True or False</returns>
        public static bool cfgRemovePluginProperty(string section, string property)
        {
            bool result = false;
            XmlNode pluginNode = null;

            XmlDocument configDoco = GBPvrConfigDocument();

            pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section + "/" + property);

            if (pluginNode != null)
            {   // remove the entry if it exists
                // The node is removed in memory before the save, so a failed save still leaves it
                // removed in the cached document. The method then returns false.
                pluginNode.ParentNode.RemoveChild(pluginNode);
                try
                {
                    using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(GBPVRDataDir + @"config.xml", null))
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;
                        configDoco.Save(writer);
                        writer.Close();
                    }

                    result = true;
                }
                catch (Exception e)
                {
                    GBPVR.Public.Logger.Error("WizInfo: Error trying to remove config setting: " + section + "/" + property);
                    GBPVR.Public.Logger.Error("WizInfo: " + e.Message);
                }

            }
            return result;
        }

        /// <summary>
        /// Returns the text of the requested plugin setting.
        /// The two param checks are useful for optional items, with defaults
        /// </summary>
        /// <param name="property">MUST always be a string, even if representing numbers or booleans</param>
        /// <returns>value of settings entry</returns>
        public static String cfgGetString(string section, string property, String defaultValue)
        {
            XmlNode pluginNode = null;

            XmlDocument configDoco = GBPvrConfigDocument();
            String retVal = "";

            // Any lookup error, such as a bad XPath, gives the default.
            try
            {
                if (configDoco != null)
                {
                    pluginNode = configDoco.SelectSingleNode("/settings/PluginSettings/" + section + "/" + property);
                }
                
                if (pluginNode != null)
                    retVal = pluginNode.InnerText;
            }
            catch
            {
                retVal = defaultValue;
            }
            // Empty or whitespace-only text counts as missing, so a setting can never be read back
            // as blank.
            if (retVal.Trim() == "")
                retVal = defaultValue;
            return retVal;
        }

        public static String cfgGetString(String property, String defaultValue)
        {
            XmlNode pluginNode = null;
            XmlDocument configDoco = GBPvrConfigDocument();
            String retVal = "";

            if (configDoco != null)
            {
                pluginNode = configDoco.SelectSingleNode("/settings/" + property);
            }

            if (pluginNode != null)
                retVal = pluginNode.InnerText;
            if (retVal.Trim() == "")
                retVal = defaultValue;
            return retVal;
        }

        public static int cfgGetInt(String section, String property, int defaultValue)
        {
            int myRetVal = defaultValue;
            try
            {
                // A non-numeric stored value falls back to the default instead of throwing.
                myRetVal = Convert.ToInt32(cfgGetString(section, property, Convert.ToString(defaultValue)));
            }
            catch
            {
                myRetVal = defaultValue;
            }
            return myRetVal;
        }

        public static int cfgGetInt(String property, int defaultValue)
        {
            // Unlike the section overload, bad text here throws FormatException.
            return Convert.ToInt32(cfgGetString(property, Convert.ToString(defaultValue)));
        }

        public static bool cfgGetBool(String section, String property, bool defaultValue)
        {
            // The value must be "True" or "False" in any letter case; any other text throws
            // FormatException.
            return Convert.ToBoolean(cfgGetString(section, property, Convert.ToString(defaultValue)));
        }

        public static bool cfgGetBool(String property, bool defaultValue)
        {
            return Convert.ToBoolean(cfgGetString(property, Convert.ToString(defaultValue)));
        }

        public static bool isInteger(string token)
        {
            bool b = true;
            // Int32.Parse accepts leading and trailing spaces and a sign, so " -5" counts as an
            // integer. Null or out-of-range input gives false.
            try { int x = Int32.Parse(token); }
            catch { b = false; }
            return b;
        }
        #endregion "Wizinfo"
	
        #region "Enums"
	public enum LOGLVL { VERBOSE = 0, INFO = 1, WARNING = 2, ERROR = 3, OFF = 4 };
        #endregion
    }
}
