/*
 * Appends timestamped, level-tagged lines to a log file in a logs folder beside the running
 * executable, named after it. The static constructor fixes the path and rotates old logs once;
 * setLogFilePrefix changes the name and rotates again, so rotation happens only at those two
 * points, never per message. Each message opens, appends and closes the file, retrying briefly if
 * it cannot be opened, and is left out of the file if every attempt fails. Level, console echo and
 * flush flags are static state shared by the whole process.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace WizGenHelper
{
    public static class WLog
    {
        /// <summary>
        /// Minimum level written; starts at VERBOSE, so everything is logged until setLogLevel
        /// raises it.
        /// </summary>
        private static LOGLVL mLogLvl;
        private static string exeName = Application.ExecutablePath;
        private static string mLogDir = null;
        private static string mLogPrefix = null;
        private static string mLogFileName = null;
        private static bool mActiveFlush = false;
        private static bool mWriteToConsole = false;

        //Log Levels
        public enum LOGLVL
        {
            VERBOSE = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3,
            OFF = 4
        }

        static WLog()
        {
            mLogLvl = LOGLVL.VERBOSE;

            FileInfo fi = new FileInfo(exeName);
            mLogDir = fi.DirectoryName;
            mLogPrefix = "\\logs\\" + fi.Name;
            // Example: C:\app\tool.exe logs to C:\app\logs\tool.exe.log.
            mLogFileName = mLogDir + mLogPrefix + ".log";

            RollLogs();
        }

        public static void setLogFilePrefix(string prefix)
        {
            // The prefix is relative to the logs folder; the directory part stays the executable's
            // folder.
            mLogPrefix = "\\logs\\" + prefix;
            mLogFileName = mLogDir + mLogPrefix + ".log";
            RollLogs();
        }

        public static bool WriteToConsole
        {
            get { return mWriteToConsole; }
            set { mWriteToConsole = value; }
        }

        private static void RollLogs()
        {
            FileInfo fi = new FileInfo(mLogFileName);
            if (!fi.Directory.Exists)
                fi.Directory.Create();

            if (fi.Exists)
            {
                // Rolls when the file reaches 0x10000 * 4 = 262,144 bytes or was created at least
                // a day ago.
                if (fi.Length >= 0x10000 * 4 || fi.CreationTime.AddDays(1) <= DateTime.Now)
                {
                    string nextFile = "";
                    string currFile = "";
                    // Any exception abandons the remaining renames silently, and logging goes on
                    // into whatever file then has the current name.
                    try
                    {
                        // Shifts .4 to .5 down to .1 to .2, deleting each target first so Move can
                        // succeed; the old .5 is dropped, keeping at most five rolled files plus
                        // the current one.
                        for (int i = 4; i > 0; i--)
                        {
                            nextFile = mLogFileName + "." + (i + 1);
                            currFile = mLogFileName + "." + i;
                            int cnt = 0;

                            // A delete that throws is retried up to 5 times, 250 ms apart.
                            while (File.Exists(nextFile) && cnt < 5)
                            {
                                try
                                {
                                    File.Delete(nextFile);
                                }
                                catch
                                {
                                    cnt++;
                                    Thread.Sleep(250);
                                }
                            }

                            if (File.Exists(currFile))
                            {
                                File.Move(currFile, nextFile);
                            }
                            Application.DoEvents();
                        }

                        if (File.Exists(mLogFileName))
                        {
                            nextFile = mLogFileName + ".1";
                            currFile = mLogFileName;
                            File.Move(currFile, nextFile);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public static void setLogLevel(LOGLVL lvl)
        {
            mLogLvl = lvl;
        }

        public static bool ActiveFlush
        {
            get { return mActiveFlush; }
            set { mActiveFlush = value; }
        }

        /// <summary>
        /// Pads only, never truncates, so longer names push the later columns right.
        /// </summary>
        private static string padRight(string inStr, int len)
        {
            if (inStr.Length < len)
                return inStr.PadRight(len);
            else
                return inStr;
        }

        private static void initLog()
        {
            // Creates an empty file when none exists, for instance right after a roll moved the
            // log to .1.
            if (!File.Exists(mLogFileName))
            {
                FileInfo fi = new FileInfo(mLogFileName);

                StreamWriter w = null;
                try
                {
                    w = fi.CreateText();
                }
                finally
                {
                    if (w != null)
                        w.Close();
                }
            }
        }

        public static void LogMessage(string className,
                                    string method,
                                    string message,
                                    LOGLVL lvl)
        {
            // Writes when lvl is at or above the minimum: with WARNING set, INFO (1 < 2) is
            // dropped and ERROR kept; OFF drops everything.
            if (mLogLvl > lvl || mLogLvl == LOGLVL.OFF)
                return;

            string timeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ");

            if (className != "")
            {
                className = "[" + className + "] ";
                className = padRight(className, 15);
            }

            if (method != "")
            {
                method = "[" + method + "] ";
                method = padRight(method, 20);
            }

            // WARNING, the longest level name, has 7 characters, so the level column lines up.
            string slvl = padRight(lvl.ToString(), 7);

            string msg = method + " " + message;

            initLog();

            StreamWriter sw = null;
            int cnt = 0;
            // Up to five open attempts 10 ms apart, pumping Windows messages between them; if all
            // fail the line is not written.
            while (sw == null && cnt++ < 5)
            {
                try
                {
                    sw = File.AppendText(mLogFileName);
                }
                catch (Exception)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
            }

            if (sw != null)
            {
                sw.WriteLine(timeStamp + " " + slvl + " " + className + " " + msg);

                // Closing the writer also flushes, so ActiveFlush only adds an explicit flush
                // before the close.
                if (mActiveFlush)
                    sw.Flush();
                sw.Close();
                sw = null;
            }

            if (mWriteToConsole)
                Console.WriteLine(message);
        }

        /// <summary>
        /// These overloads fix the level; this plain one logs at VERBOSE.
        /// </summary>
        public static void LogMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.VERBOSE);
        }

        public static void LogInfoMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.INFO);
        }

        public static void LogWarningMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.WARNING);
        }

        public static void LogErrorMessage(string plugin, string method, string message)
        {
            LogMessage(plugin, method, message, LOGLVL.ERROR);
        }

    }
}
