/*
 * Lays out one PVR install per test process under the temp folder and gives tests helpers to add
 * recordings, run processes and query the install's SQLite database. The static constructor does
 * the layout: it writes the batch program's settings file, runs pvr_install.py through python3,
 * and makes the work folder the current directory. OnInstall's constructor touches PvrInstall so
 * this runs before any test body. The assembly attribute turns off test parallelization because
 * every test shares this install, its database and the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WizRenameRecording.Tests
{
    /// <summary>
    /// One stand-in PVR install for the whole test run, laid out by stubs/pvr-install, with a
    /// working folder holding WizRenameRecording.xml. The program's statics read it once, so every
    /// test shares it and adds the recordings it needs.
    /// </summary>
    /// <summary>Every test class starts on the install, before anything reads the registry.</summary>
    public abstract class OnInstall
    {
        /// <summary>
        /// Calling the empty Ensure touches PvrInstall, which runs its static constructor the first
        /// time, so the install exists before the test uses it.
        /// </summary>
        protected OnInstall()
        {
            PvrInstall.Ensure();
        }
    }

    public static class PvrInstall
    {
        /// <summary>
        /// The process id keeps concurrent test processes in separate temp folders, and InstallDir
        /// ends with a slash so callers append names directly.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "wizrr-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string InstallDir = Path.Combine(Root, "install") + "/";
        public static readonly string RecordingDir = Path.Combine(Root, "rec");
        public static readonly string WorkDir = Path.Combine(Root, "work");
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WizRenameRecording.exe");
        /// <summary>
        /// Counts recordings added in this process, so each file name gets its own number.
        /// </summary>
        static int counter = 0;

        static PvrInstall()
        {
            Directory.CreateDirectory(RecordingDir);
            Directory.CreateDirectory(WorkDir);
            // A DelayMS of 0 keeps batch runs from waiting, and CurrentPattern is the pattern
            // -default renames with.
            File.WriteAllText(Path.Combine(WorkDir, "WizRenameRecording.xml"), "<settings><DelayMS>0</DelayMS>"
                + "<CurrentPattern>{show}{[ - ]}{episode}</CurrentPattern><Pattern1>{show}</Pattern1><Pattern2>{show} {year}</Pattern2></settings>");
            Script("create", InstallDir);
            // The work folder becomes the current directory after the layout, so relative paths in
            // this process resolve against the folder holding WizRenameRecording.xml.
            Directory.SetCurrentDirectory(WorkDir);
        }

        /// <summary>Runs the static constructor, which lays out the install.</summary>
        public static void Ensure()
        {
        }

        /// <summary>
        /// Climbs from the test assembly's folder until stubs/pvr-install/pvr_install.py is found.
        /// Past the filesystem root, GetDirectoryName returns null and Path.Combine throws.
        /// </summary>
        static string ScriptPath()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "pvr-install", "pvr_install.py")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "pvr-install", "pvr_install.py");
        }

        /// <summary>
        /// Quotes the script path and each argument without escaping embedded quotes, runs python3
        /// in Root and returns the combined output; the exit code is not checked.
        /// </summary>
        static string Script(params string[] args)
        {
            string line = "\"" + ScriptPath() + "\"";
            foreach (string a in args) line += " \"" + a + "\"";
            return Run("python3", line, Root).Output;
        }

        /// <summary>A new recording file (name made unique) and its database row.</summary>
        public static string AddRecording(string name, string title, string episode, int status = Core.LiveTVRecordingStatus.Completed, string start = "2026-01-05 20:30:00")
        {
            // The first call with name "csi" gives rec/csi_1.mpg. The script creates the file and
            // its row on channel 7 named Seven, which is what {channel} renames to.
            string file = Path.Combine(RecordingDir, name + "_" + (++counter) + ".mpg");
            Script("add", InstallDir, file, "--title", title, "--episode", episode, "--status", status.ToString(), "--start", start, "--channel", "7", "--channel-name", "Seven");
            return file;
        }

        /// <summary>
        /// Extra environment entries come as name, value pairs, and a trailing unpaired name is
        /// skipped by the loop bound.
        /// </summary>
        public static (int Code, string Output) Run(string program, string arguments, string workDir, params string[] environment)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, arguments);
            psi.WorkingDirectory = workDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            // MONO_IOMAP=all makes Mono map backslashes and letter case in paths, which the
            // backslash-joined names in the database rely on.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            for (int i = 0; i + 1 < environment.Length; i += 2)
                psi.EnvironmentVariables[environment[i]] = environment[i + 1];
            using (Process p = Process.Start(psi))
            {
                // Closing stdin means a child waiting for input reads end of input instead of
                // blocking. Stdout is read to the end before stderr, so the two are joined, not
                // interleaved.
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>Runs the program's batch mode the way a user starts it.</summary>
        public static (int Code, string Output) Batch(params string[] args)
        {
            string line = "\"" + Exe + "\"";
            foreach (string a in args) line += " \"" + a + "\"";
            return Run("mono", line, WorkDir);
        }

        public static object Scalar(string sql, string filename)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + InstallDir + "gbpvr.db3"))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@f", filename);
                return cmd.ExecuteScalar();
            }
        }
    }
}
