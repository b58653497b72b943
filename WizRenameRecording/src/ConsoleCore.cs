/*
 * Runs one batch rename from the command line: it checks the two arguments, looks the source file
 * up in the recordings table, evaluates the rename pattern against that entry and asks Core to
 * rename it. ProcessCommandLineArgs is the only entry point and creates the Core instance that
 * every later step and showHelp depend on. Each check runs only while returnCode is still 0, so
 * the first failure sets the code that is reported and returned. Every path logs through Core,
 * then sleeps mDelayMS before returning.
 */
using System;
using System.Data.SQLite;

namespace WizRenameRecording
{
	/// <summary>
	/// Summary description for ConsoleCore.
	/// </summary>
	class ConsoleCore
	{

		/// <summary>
		/// Stays null until ProcessCommandLineArgs runs, so BusinessLogic returns null before then
		/// and showHelp must not be called earlier.
		/// </summary>
		private Core core = null;
		/// <summary>
		/// Milliseconds to wait before returning, giving time to read the console output; it
		/// defaults to 3000 and is overwritten from the DelayMS config value on each run.
		/// </summary>
		private int mDelayMS = 3000;
		/// <summary>
		/// Set only when args[0] is -help; it forces the ENTER pause at the end even if no key was
		/// pressed.
		/// </summary>
		private bool helpMode = false;

		#region New, Get, Let etc.
		public ConsoleCore()
		{
			// The assembly resolver is hooked in the constructor, before ProcessCommandLineArgs
			// creates Core, so failed assembly loads after that point go to
			// Core.ResolveAssemblyEventHandler.
			AppDomain currentDomain = AppDomain.CurrentDomain;
			currentDomain.AssemblyResolve +=
				new ResolveEventHandler(Core.ResolveAssemblyEventHandler);

		}

		public Core BusinessLogic
		{ 
			get { return core ; }
		}

		#endregion


		#region Command line Functions

		public int ProcessCommandLineArgs(string[] args)
		{
			// Convert.ToInt32 throws FormatException if DelayMS in the config is not numeric; a
			// missing key falls back to the current 3000.
			mDelayMS = Convert.ToInt32(Core.getCfgString("DelayMS", mDelayMS.ToString()));
			
			int returnCode = 0;

			// source filename
			string sourcefile = "";

			// replace pattern.
			// uid{[_]}filename{[_]}episode{[_]}show{[_]}month{[_]}day{[_]}year.ext
			string renameTemplate = "";

			string newFilename = "";
			Core.ShowEntry sed = null;

			/************************************************************
			* Instance CORE controller
			************************************************************/
			core = new Core(true);

			
			/************************************************************
			* Output program eyecatcher
			************************************************************/
			core.LogWriteLine("");
			core.LogWriteLine("");
			core.LogWriteLine("===========================================================");
			core.LogWriteLine("WizRenameRecording - Rename recording files and db entries.");
			core.LogWriteLine ("Run on: " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString()
				+" (v" + WizUtilities.WizInfo.getAssemblyVersion(this) + ")");
			core.LogWriteLine("===========================================================");
			core.LogWriteLine("");

			
			/************************************************************
			* Display input parameters
			************************************************************/
			if (args.Length > 0)
			{
				core.LogWriteLine("Parameters:");					
				
				for (int i = 0; i < args.Length; i++)
				{
					core.LogWriteLine("  [" + i + "]: " +args[i]);
				}

				core.LogWriteLine("");
				
			}


			/************************************************************
			* Display help and return.
			************************************************************/
			if (args.Length != 2)
			{
				// The length check is not 2, so a lone -help argument shows help, while any other
				// count, including three arguments starting with -help, gets the error. Both paths
				// return 1.
				if (args[0].ToLower() == "-help")
				{
					showHelp("");
					helpMode = true;
				}
				else
				{
					core.LogWriteLine("ERROR: Invalid parameters.  Two expected."); 
					core.LogWriteLine("       WizRenameRecording -help for Syntax.");
				}

				returnCode = 1;

			}
			
			/************************************************************
			* VERIFY FILE PARAMETER EXISTS 
			************************************************************/
			if (returnCode	== 0)
			{
				// With exactly two arguments, args[0] is the recording file and args[1] is the
				// pattern.
				sourcefile = args[0];
				
				if (! (System.IO.File.Exists(sourcefile)))
				{
					core.LogWriteLine("ERROR: Source file (parameter 0) does not exist."); 

					// FileInfo works on a path that does not exist, which lets the parent folder
					// be listed to help the user spot a mistyped name. If the folder is missing
					// too, only the heading is written.
					System.IO.FileInfo fi = new System.IO.FileInfo (sourcefile);
					string[] dirs = System.IO.Directory.Exists (fi.DirectoryName) ? System.IO.Directory.GetFiles (fi.DirectoryName) : new string[0];

					core.LogWriteLine("       Directory listing for " + fi.DirectoryName);
					foreach (string fileOnly in dirs)
					{
						fi = new System.IO.FileInfo (fileOnly);
						core.LogWriteLine("         " + fi.Name);
					}
				
					returnCode = 2;
				}

			}


			/************************************************************
			* FIND SHOW ENTRY
			************************************************************/
			if (returnCode == 0)
			{
				core.LogWriteLine("Retrieving entry from Recordings table...");
				// A null result means the file has no row in the recordings table (code 3). A row
				// whose status is anything but Completed is refused with code 6.
				sed = core.GetRecordingByFilename(sourcefile);

				if (sed == null)
				{
					core.LogWriteLine("ERROR: Source file not found in Recording table.");
					returnCode = 3;
				}
				else if (sed.Status != Core.LiveTVRecordingStatus.Completed)
				{
					// Statuses not covered by the switch leave desc empty, so the numeric status
					// is still logged with a blank description.
					string desc = ""; 
					switch (sed.Status)
					{
						case Core.LiveTVRecordingStatus.Pending:
							desc = "Pending Recording"; 
							break;

						case Core.LiveTVRecordingStatus.Recording:
							desc = "Recording in Progress"; 
							break;

						case Core.LiveTVRecordingStatus.RecordingError:
							desc = "Recording completed with error"; 
							break;

						case Core.LiveTVRecordingStatus.RecordingPlaceholder:
							desc = "Placeholder for recurring recording"; 
							break;

						case Core.LiveTVRecordingStatus.RecordingConflict:
							desc = "Recording Conflict"; 
							break;

						case Core.LiveTVRecordingStatus.RecordingDeleted:
							desc = "Recording Deleted"; 
							break;

					}

					core.LogWriteLine("ERROR: Invalid status on recording - ("+ sed.Status + "): " + desc);
					returnCode = 6;

				}
			}
			
			/************************************************************
			* EVALUATE TEMPLATE
			************************************************************/
			if (returnCode ==0)
			{
				renameTemplate = args[1];

				// handle default in config or command line
				if (renameTemplate.ToLower() == "-default")
					renameTemplate = Core.getCfgString("CurrentPattern", "");
				else if (renameTemplate.ToLower() == "-help")
				{
					// Help given as the pattern returns 0 at once and skips the completion log,
					// the final delay and the pause, although showHelp waits mDelayMS itself.
					showHelp("");
					return 0;
				}

				if (renameTemplate == "")
				{
					core.LogWriteLine("ERROR: Missing or undefined default/CurrentPattern"); 
					returnCode = 4;

				}
				else
				{
					newFilename = core.Evaluate(sed, renameTemplate);

					// The comparison ignores case, so a result differing only in letter case
					// counts as no change: nothing is renamed and the return code stays 0.
					if (newFilename.ToLower() == sed.Filename.ToLower())
						core.LogWriteLine("No Change.  Rename bypassed.");
					else
					{
						string renameResult = core.Rename(sed.Filename, newFilename);

						// Any result text from Core.Rename that does not start with "Successful"
						// counts as failure and gives code 5.
						if (!(renameResult.StartsWith("Successful"))) 
							returnCode = 5;

					}
				}
			}
			
			
			/*************************
			* DISPLAY RETURN CODE
			*************************/
			core.LogWriteLine ("Complete: " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString());
			core.LogWriteLine("Return code: " + returnCode);	
			// The new filename is echoed only on success. When the rename was bypassed it equals
			// the current filename.
			if (returnCode == 0)
				core.LogWriteLine(newFilename);

			System.Threading.Thread.Sleep(mDelayMS);

			/*************************
			* HANDLE PAUSE
			*************************/
			if (System.Console.KeyAvailable || helpMode) 
			{
				// perform debug pause
				System.Console.Write("Press ENTER to continue");
				System.Console.Out.Flush();
				System.Console.ReadLine();
				System.Console.WriteLine();
			}


			return returnCode;




		}
		#endregion

		#region Private Functions
			
		/// <summary>
		/// eyeCatcher is written as an ERROR line only when it is non-empty; the calls here pass an
		/// empty string. The token list comes from core.RenameTokens at run time, so it always
		/// matches what Evaluate accepts.
		/// </summary>
		private void showHelp(string eyeCatcher)
		{
			if (eyeCatcher != "")
				core.LogWriteLine("ERROR: " + eyeCatcher);

			core.LogWriteLine("");
			core.LogWriteLine("SYNTAX:");
			core.LogWriteLine(" INTERACTIVE Mode, no parameters:");
			core.LogWriteLine("    WizRenameRecording");
			core.LogWriteLine("");
			core.LogWriteLine(" BATCH Mode, 2 parameters, filename and pattern:");
			core.LogWriteLine("    WizRenameRecording \"%~f1\" \"{parm1}[text|parm2]... \"\n");
			core.LogWriteLine("  Where parms is: -default");
			core.LogWriteLine("    for the CurrentPattern in config file.");
			core.LogWriteLine("  OR");

			for (int i =0; i < core.RenameTokens.Length; i++)
			{
				string token = core.RenameTokens[i].Token;
				string desc = core.RenameTokens[i].Description;
				// PadRight(15) lines descriptions up in a column. Tokens of 15 characters or more
				// push their description further right.
				core.LogWriteLine("    " + token.PadRight(15) + " " + desc);
			}

			core.LogWriteLine("");
			core.LogWriteLine("EXAMPLES:");
			core.LogWriteLine("   A - Show is CSI Miami     Episode is Ashes to Ashes");
			core.LogWriteLine("   B - Show is Jurassic Park Episode is blank\n");

			core.LogWriteLine("  WizRenameRecordings \"%~f1\" \"Show-{show}{[ Episode-]}{episode}\"");
			core.LogWriteLine("   A - Show-CSI Miami Episode-Ashes to Ashes.mpg");
			core.LogWriteLine("   B - Show-Jurassic Park.mpg\n");

			core.LogWriteLine("  WizRenameRecordings \"%~f1\" \"{show}{[_]}{episode}\"");
			core.LogWriteLine("   A - CSI Miami_Ashes to Ashes.mpg");
			core.LogWriteLine("   B - Jurassic Park.mpg\n");

			core.LogWriteLine("  WizRenameRecordings \"%~f1\" \"{show} - {episode} Recorded on {yearshort}-{month}-{day}\"");
			core.LogWriteLine("   A - CSI Miami - Ashes to Ashes Recorded on yy-mm-dd.mpg");
			core.LogWriteLine("   B - Jurassic Park -  Recorded on yy-mm-dd.mpg\n");

			// This delay is on top of the one at the end of ProcessCommandLineArgs, so help
			// through args[0] waits twice.
			System.Threading.Thread.Sleep(mDelayMS);

		}
		#endregion
	}
}
