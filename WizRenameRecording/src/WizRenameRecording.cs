namespace WizRenameRecording {
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections;
    using System.Security.Cryptography;
    using Microsoft.Win32;
	using System.Data.SQLite;
	using WizUtilities;
	using WizUtilities.WizWebHelper;		
	using System.Reflection;

    public class Core {
        private bool batchMode = false;
        static XmlDocument mSettings = null;
        static string mLogFile = null;
		static string mSettingsFilename = ".\\WizRenameRecording.xml";
		private RenameToken[] renameTokens = new RenameToken[] { 
			new RenameToken("{show}", "Show title"), 
			new RenameToken("{episode}", "Episode name of series"), 
			new RenameToken("{seasonNo}", "Season number"), 
			new RenameToken("{episodeNo}", "Episode number"), 
			new RenameToken("{month}", "Numeric month number (01-12) based on start time in EPG"), 
			new RenameToken("{monthName}", "Month based on start time in EPG"), 
			new RenameToken("{monthNameShort}", "Abbreviated Month (3 char) based on start time in EPG"), 
			new RenameToken("{day}", "Numeric day of month (01-31) based on start time in EPG"), 
			new RenameToken("{dayName}", "Day of month  based on start time in EPG"), 
			new RenameToken("{dayNameShort}", "Abbreviated day of month (3 char) based on start time in EPG"), 
			new RenameToken("{year}", "Numeric year (yyyy) based on start time in EPG"), 
			new RenameToken("{yearShort}", "Numeric year (yy) based on start time in EPG"), 
			new RenameToken("{hour}", "Hour (00-24) based on start time in EPG"), 
			new RenameToken("{minute}", "Minute (00-59) based on start time in EPG "), 
			new RenameToken("{uid}", "EPG Unique ID"), 
			new RenameToken("{[...]}", "Conditional seperator.\n  Text between delimiters '...' will appear as long as there is text AFTER the seperator."), 
			new RenameToken("(xx{or}yy)", "Conditional expression.\n  Display xx statement if it does not resolve to empty string, else display yy statement."),
			new RenameToken("{channel}", "Channel number recording was created from."),
			new RenameToken("{channelName}", "Channel name recording was created from."),
		};
		private ShowEntry mTargetShowEntry = null;

		public RenameToken[] RenameTokens {
			get { return renameTokens; }
		}

        public Core(bool batchMode) : this() {
            this.batchMode = batchMode;
        }

        public Core() {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.AssemblyResolve += new ResolveEventHandler(ResolveAssemblyEventHandler);  
            init();
        }              	       

        private void init() {
            WizUtilities.WizInfo.setLogLevel(WizInfo.LOGLVL.VERBOSE);
            mLogFile = WizInfo.GBPvrInstallDirectory() + @"\logs\WizRenameRecording.log";
            if (File.Exists(mLogFile)) {
                FileInfo info = new FileInfo(mLogFile);
                // The log is rolled when it is at least 7 days old or larger than 256000 bytes.
                if (((DateTime.Now - info.LastWriteTime).Days >= 7) || (info.Length > 256000)) {
                    RollLogs();
                }
            }
        }

		/// <summary>
		/// Keeps up to five old logs. The oldest, ".5", is deleted, then each ".n" is shifted to
		/// ".n+1", and the current log becomes ".1". Errors from missing files are ignored.
		/// </summary>
		private void RollLogs() {
            String LogFile = WizInfo.GBPvrInstallDirectory() + @"\logs\WizRenameRecording.log";
            try { File.Delete(LogFile + ".5"); } catch { }
            int i = 5;
            while (i > 1) {
                try { File.Move(LogFile + "." + (i - 1), LogFile + "." + i); } catch { }
                i--;
            }
            try { File.Move(LogFile, LogFile + "." + 1); } catch { }
        }

    /// <summary>
    /// The steps run in order: the main file, companion files with the same base name, thumbnails
    /// in media\art, then the database row. If the database update fails or a later step throws,
    /// BackoutRename reverts the files. Returns a status string for display.
    /// </summary>
    public string Rename(string source, string target) {
        int step = 0;
        string result = "";
		FileInfo sourceInfo = new FileInfo(source);
		FileInfo targetInfo = new FileInfo(target);
		LogWriteLine("Rename called.");
        LogWriteLine("  Source : " + source);
        LogWriteLine("  Target : " + target);
        try {
            LogWrite("    Step1: Rename file-            ");
            File.Move(source, target);
            LogWriteLine("Successful.");
            step++;

            LogWrite("    Step2: Comskip/support files-  ");            
			// The base name is taken by removing the extension text wherever it occurs in the
			// name, not only at the end.
			string sourceFilename = sourceInfo.Name.Replace(sourceInfo.Extension, "");
			string targetFilename = targetInfo.Name.Replace(targetInfo.Extension, "");
            // Finds every file in the recording's folder whose name is the base name plus any
            // extension. The main file has already been moved, so it is not matched again.
            string[] files = Directory.GetFiles(sourceInfo.DirectoryName, @sourceFilename + ".*", SearchOption.TopDirectoryOnly);
            int count = 0;
            foreach (string file in files) {
                FileInfo fileInfo = new FileInfo(file);
                try {
                    string newfile = fileInfo.Name.Replace(fileInfo.Extension, "");
                    // The file name is rebuilt by replacing the old base name with the new one
                    // in the name, then re-adding the extension; the folder stays.
                    newfile = Path.Combine(fileInfo.DirectoryName, newfile.Replace(sourceFilename, targetFilename) + fileInfo.Extension);
                    // These project files contain the recording's name inside them. Their contents
                    // are rewritten before the file itself is moved. A failure in one file is
                    // logged and the loop continues.
                    if (".cpf;.vprj;".Contains(fileInfo.Extension.ToLower())) InnerRename(file, sourceFilename, targetFilename);
                    File.Move(file, newfile);
                    count++;
                } catch (Exception) {
                    LogWrite("\n        Unable to rename " + file + " to " + targetFilename + fileInfo.Extension);
                }
            }
            LogWriteLine(count + " comskip/support files renamed.");
            step++;

            LogWrite("    Step3: Rename thumbnails-      ");
            string thumbDir = WizInfo.GBPvrInstallDirectory() + @"\media\art\";
            if (!Directory.Exists(thumbDir)) {
                LogWriteLine("media\\art directory does not exist. Bypass.");
            } else {
				sourceFilename = sourceInfo.Name.Replace(sourceInfo.Extension, "");
                targetFilename = targetInfo.Name.Replace(targetInfo.Extension, "");
				string[] thumbs = Directory.GetFiles(thumbDir, @sourceFilename + ".*", SearchOption.TopDirectoryOnly);
                foreach (string thumb in thumbs) {
                    FileInfo thumbInfo = new FileInfo(thumb);
                    // Unlike companion files, one thumbnail that cannot be moved throws to the
                    // outer catch and triggers a full backout.
                    File.Move(thumb, thumbDir + targetFilename + thumbInfo.Extension);
                }
                LogWriteLine(thumbs.Length + " thumbnails renamed.");
            }
            step++;
            
            LogWrite("    Step4: Update recording table- ");
            if (UpdateRecordingFilename(source, target)) {
                result = "Successful.";
            } else {                
				BackoutRename(sourceInfo, targetInfo);
                result = "Unable to update db.";
            }
        } catch (Exception e) {
            result = "ERROR: " + e.Message;
            LogWriteLine(result);
			// Only the steps already done are reverted; when the file itself was not moved
			// nothing has changed, and files that carry the target name belong to another
			// recording.
			if (step > 0) BackoutRename(sourceInfo, targetInfo);
            result = "Backout complete.";
        }
        LogWriteLine(result);
        return result;
    }

    //
    // Rename strings contained within file....
    //
    private bool InnerRename(string fileName, string oldName, string newName) {
        bool success = false;
        int count = 0;
        string tempFilename = fileName + ".temp";
        string backupFilename = fileName+".origBkup";
        try {
            // Erase old files if present...
            if (File.Exists(tempFilename)) File.Delete(tempFilename);
            if (File.Exists(backupFilename)) File.Delete(backupFilename);

            // Filter source to target while adjusting contents (newName)....
            using(StreamWriter outfile = File.CreateText(tempFilename)) {            
                using (StreamReader infile = File.OpenText(fileName)) {
                    string currentLine = "";
                    string newLine = "";
                    for (currentLine = infile.ReadLine(); currentLine != null; currentLine = infile.ReadLine()) {
                        newLine = currentLine;
                        if (currentLine.Contains(oldName)) {
                            count++;
                            newLine = currentLine.Replace(oldName, newName);
                        } 
                        outfile.WriteLine(newLine);
                    }
                }
            }
            // Perform file adjustments...
            if (count > 0) {
                // The original is moved aside before the temp file takes its name, since File.Move
                // does not overwrite an existing file.
                File.Move(fileName, backupFilename);
                File.Move(tempFilename, fileName);            
                File.Delete(backupFilename);
            } else {
                File.Delete(tempFilename);
            }
            success = true;
        } catch (Exception e) {
            LogWriteLine("\nERROR: " + e.Message);
            LogWriteLine("  InnerRename(" + fileName + ", " + oldName + ", " + newName + ");");            
        }
        return success;
    }

	/// <summary>
	/// Reverses Rename one stage at a time. Each stage has its own try, so a failure in one is
	/// logged and the later stages are still attempted.
	/// </summary>
	private void BackoutRename(FileInfo source, FileInfo target) {
		LogWriteLine("***Backout triggered***");
		try {
			LogWrite("  1-Set filename back. ");
			// target.MoveTo would point target at the source name, and the steps below need its own.
			File.Move(target.FullName, source.FullName);
			LogWriteLine("Successful.");
		} catch (Exception e) {
			LogWriteLine(" Failed: " + e.Message);
		}

		try {
			// Set comskip back... 
			LogWrite("  2-Set comskip files back. ");
			string sourceFilename = source.Name.Replace(source.Extension, "");
			string targetFilename = target.Name.Replace(target.Extension, "");
			// Matches files by the target base name, so only files that were already renamed are
			// moved back.
			string[] files = Directory.GetFiles(target.DirectoryName, @targetFilename + ".*", SearchOption.TopDirectoryOnly);
			foreach (string file in files) {
				FileInfo fileInfo = new FileInfo(file);
				string newfile = fileInfo.Name.Replace(fileInfo.Extension, "");
				newfile = Path.Combine(fileInfo.DirectoryName, newfile.Replace(targetFilename, sourceFilename) + fileInfo.Extension);
				File.Move(file, newfile);
			}
			LogWriteLine("Successful.");
		} catch (Exception e) {
			LogWriteLine(" Failed: " + e.Message);
		}

		try {
			// Set thubnails back...
			LogWrite("  3-Set thumbnail files back. ");
			string thumbDir = WizInfo.GBPvrInstallDirectory() + @"\media\art\";
			if (!Directory.Exists(thumbDir)) {
				LogWriteLine("media/art directory does not exist.  Bypass.");
			} else {
				string sourceFilename = source.Name.Replace(source.Extension, "");
				string targetFilename = target.Name.Replace(target.Extension, "");
				string[] thumbs = Directory.GetFiles(thumbDir, @targetFilename + ".*", SearchOption.TopDirectoryOnly);
				foreach (string thumb in thumbs) {
					FileInfo fileInfo = new FileInfo(thumb);
					File.Move(thumb, thumbDir + sourceFilename + fileInfo.Extension);
				}
				LogWriteLine("Successful.");
			}
		} catch (Exception e) {
			LogWriteLine(" Failed: " + e.Message);
		}
	}

    /// <summary>
    /// Provide the substitution string & the target string to the provided entry.
    /// </summary>
    /// <param name="entry">The recording for which to build the target.</param>
    /// <param name="pattern">The rename pattern.</param>
    /// <returns>The full target path including extension.</returns>
    public string Evaluate(ShowEntry entry, string pattern) {
		LogWriteLine("Evalute called.");
        LogWriteLine("  Source : " + entry.Title);
        LogWriteLine("  Pattern: " + pattern);
		mTargetShowEntry = entry;
		// Check if extended info was provided....
		if (pattern.ToLower().Contains("{seasonno}") || pattern.ToLower().Contains("episodeno")) {
			if (entry.Episode != "") entry = GetExtendedData(entry);
		}
        // Evaluate pattern....
		String target = EvaluateString(pattern).Trim();
		// Normalize target filename....
		target = Normalize(target);
        LogWriteLine("  Result : " + target);
        LogWriteLine("");
		FileInfo sourceInfo = new FileInfo(entry.Filename);
		return sourceInfo.DirectoryName + @"\" + target + sourceInfo.Extension;
	}

	private ShowEntry GetExtendedData(ShowEntry entry) {
		LogWriteLine("Getting extended data...");
		TheTvDbScraper ttv = new TheTvDbScraper();
        if (ttv.SearchForShow(entry.Title, entry.Episode)) {
            MovieInfo mInfo = ttv.getMovieInfo();
            if (mInfo.SeasonNumber != "") entry.SeasonNumber = mInfo.SeasonNumber;
            if (mInfo.EpisodeNumber != "") entry.EpisodeNumber = mInfo.EpisodeNumber;
        }
        return entry;
    }
    
    /// <summary>
    /// Replaces every character that Windows forbids in filenames with a space. '$' is also
    /// replaced. Directory separators are included, so the pattern can never move the file to
    /// another folder.
    /// </summary>
    private string Normalize(string inputString) {
		string outputString = inputString;
		outputString = outputString.Replace('\\', ' ');
		outputString = outputString.Replace('/', ' ');
		outputString = outputString.Replace(':', ' ');
		outputString = outputString.Replace('*', ' ');
		outputString = outputString.Replace('?', ' ');
		outputString = outputString.Replace('$', ' ');
		outputString = outputString.Replace('"', ' ');
		outputString = outputString.Replace('<', ' ');
		outputString = outputString.Replace('>', ' ');
		outputString = outputString.Replace('|', ' ');
        return outputString.Trim();
    }

	/// <summary>
	/// Resolve a string.
	///    First resolve to a token, then pass remainder of string as argument recursively.
	///    the recursive function then uses accumulated attributes to return the final string.
	/// </summary>
	/// <param name="inputString">String to be evaluated</param>
	/// <returns>A string</returns>
	private string EvaluateString(string inputString) {
		string outputString = "";
		string token = GetToken(inputString);

		// Remove the token from the input string...
		string remainderStr = inputString.Substring(token.Length);

		// A separator token "{[...]}" is emitted only if everything after it evaluates to
		// non-blank text. For example, with pattern "{show}{[ - ]}{episode}" and an empty episode,
		// the result is just the show title, with no trailing " - ".
		if (token.StartsWith(@"{[")) {
			// **** bracketed seperator ****
			string seperator = token.Substring(2, token.Length - 4);
			// The rest is TrimEnd'ed before the emptiness test, so trailing spaces alone do not
			// count as text after the separator.
			outputString = EvaluateString(remainderStr).TrimEnd();
			if (outputString != "") outputString = seperator + outputString;
		} else if (token.StartsWith(@"\")) {
			// **** character template ****
			outputString = token.Substring(1) + EvaluateString(remainderStr);
		} else if (token.StartsWith("{")) {
			// **** token template ****
			outputString = EvalDelimitedToken(token) + EvaluateString(remainderStr);
		} else if (token.StartsWith("(")) {
			// *** compound parenthetic expression ****
			string leftToken = GetCompoundLeft(token);
			string rightToken = GetCompoundRight(token);

			// The left branch is evaluated on its own, so its tokens resolve against the same
			// entry. If it is empty, the right branch is used instead. For example,
			// "({seasonNo}{or}{year})" gives the year when there is no season number.
			outputString = EvaluateString(leftToken);
			// If first expression's value is empty, then process second expression...
			if (outputString == "") outputString = EvaluateString(rightToken);
			outputString = outputString + EvaluateString(remainderStr);
		} else if (token == "") {
			// **** end of string ****
			outputString = remainderStr;
		} else {
			// **** unpunctuated text ****
			outputString = token + EvaluateString(remainderStr);
		}
		return outputString;
	}

    /// <summary>
    /// Retrieve the next token
    /// </summary>
    private string GetToken(string inputString) {
        string token = "";
        int endPoint;
        string[] substrings;

        if (inputString.StartsWith("{")) {
            endPoint = inputString.IndexOf('}');
            // If no "}" follows, the token instead runs up to the next space or "{". That text is
            // then passed to EvalDelimitedToken, which returns it unchanged.
            if (endPoint > 0) token = inputString.Substring(0, endPoint + 1);
            else {
                substrings = inputString.Split(new char[] { ' ', '{' }, StringSplitOptions.None);
                token = substrings[0];
            }
        } else if (inputString.StartsWith("(")) {
            int pCount = 1;
            int pLen = inputString.Length;
            int charNo = -1;
            // The loop counts nested parentheses and stops just past the matching ")". If the
            // parentheses are unbalanced, the token takes the rest of the string.
            for (charNo = 1; (pCount > 0) && charNo < pLen; charNo++) {
                string mychar = inputString.Substring(charNo, 1);
                if (mychar == "(") pCount++;
                else if (mychar == ")") pCount--;
            }
            token = inputString.Substring(0, charNo);
        } else if (inputString.StartsWith("\\")) {
            // The escaped character is output literally. This is how "{", "(" or "\" can appear in
            // the result.
            token = inputString.Substring(0, Math.Min(2, inputString.Length));
        } else {
            // For text that contains none of the split characters, substrings[0] is the whole
            // remaining string.
            substrings = inputString.Split(new char[] { '\\', '{', '(' }, StringSplitOptions.None);
            token = substrings[0];
        }
        return token;
    }    
    /// <summary>
    /// Returns the left portion of a compound token
    /// </summary>
	private string GetCompoundLeft(string inputString) {
		int midPoint = inputString.ToLower().IndexOf("{or}");

		// The text is searched in lower case, so "{OR}" also splits the expression.
		if (midPoint > 0) return inputString.Substring(1, midPoint - 1);
		else return inputString.Substring(1, inputString.Length - 2);
	}
	private string GetCompoundRight(string inputString) {
		int midPoint = inputString.ToLower().IndexOf("{or}");
		if (midPoint > 0) {
			// The text after "{or}" has its final character, the closing ")", dropped.
			string rightPart = inputString.Substring(midPoint + "{or}".Length);
			return rightPart.Substring(0, rightPart.Length - 1);
		} else return "";
	}

	/// <summary>
	/// Maps a token to its value from mTargetShowEntry, comparing case-insensitively. An unknown
	/// token is returned unchanged, so text in braces that is not a token stays in the filename.
	/// </summary>
	private string EvalDelimitedToken(string inputString) {
		string retval = "";
		switch (inputString.ToLower()) {
			case "{month}": retval = mTargetShowEntry.StartTime.ToString("MM"); break;
			case "{monthname}": retval = mTargetShowEntry.StartTime.ToString("MMMM"); break;
			case "{monthnameshort}": retval = mTargetShowEntry.StartTime.ToString("MMM"); break;
			case "{day}": retval = mTargetShowEntry.StartTime.ToString("dd"); break;
			case "{dayname}": retval = mTargetShowEntry.StartTime.ToString("dddd"); break;
			case "{daynameshort}": retval = mTargetShowEntry.StartTime.ToString("ddd"); break;
			case "{year}": retval = mTargetShowEntry.StartTime.ToString("yyyy"); break;
			case "{yearshort}": retval = mTargetShowEntry.StartTime.ToString("yy"); break;
			case "{hour}": retval = mTargetShowEntry.StartTime.ToString("HH"); break;
			case "{minute}": retval = mTargetShowEntry.StartTime.ToString("mm"); break;
			case "{show}": retval = mTargetShowEntry.Title; break;
			case "{episode}": retval = mTargetShowEntry.Episode; break;
			case "{seasonno}": retval = mTargetShowEntry.SeasonNumber; break;
			case "{episodeno}": retval = mTargetShowEntry.EpisodeNumber; break;
			case "{uid}": retval = mTargetShowEntry.UID; break;
			// ChannelNumber is -1 when the database value was null or could not be read. That case
			// yields an empty string rather than "-1".
			case "{channel}": retval = (mTargetShowEntry.ChannelNumber >= 0) ? mTargetShowEntry.ChannelNumber.ToString() : ""; ; break;
			case "{channelname}": retval = mTargetShowEntry.ChannelName; break;
			default: retval = inputString; break;
		}
		return retval;
	}

    public void LogWrite(String msg) {
        // write to console...
        if (batchMode) {
            Console.Write(msg);
        }
        // write to log file too
        using (StreamWriter fs = new StreamWriter(mLogFile, true)) {
            fs.Write(msg);
        }
    }

    public void LogWriteLine(String msg) {
        // write to console...
        if (batchMode) {
            Console.WriteLine(msg);
        }
        // write to log file too
        using (StreamWriter fs = new StreamWriter(mLogFile, true)) {
            fs.WriteLine(msg);
        }
    }

	/// <summary>
	/// Status codes of the Recording_Schedule table.
	/// </summary>
	public class LiveTVRecordingStatus {
		public const int Pending = 0;
		public const int Recording = 1;
		public const int Completed = 2;
		public const int RecordingError = 3;
		public const int RecordingPlaceholder = 4;
		public const int RecordingConflict = 5;
		public const int RecordingDeleted = 6;
	}
	public class ShowEntry {
		private string filename = "";
		private string title = "";
		private string episode = "";
		private DateTime startTime = DateTime.MaxValue;
		private string uid = "";
		private int channelNumber = -1;
		private string channelName = "";
		private int status = -1;
		private string seasonNumber = "";
		private string episodeNumber = "";

		public string Filename {
			get { return filename; }
			set { filename = value; }
		}
		public string Title {
			get { return title; }
			set { title = value; }
		}
		public string Episode {
			get { return episode; }
			set { episode = value; }
		}
		public DateTime StartTime {
			get { return startTime; }
			set { startTime = value; }
		}
		public string UID {
			get { return uid; }
			set { uid = value; }
		}
		public int ChannelNumber {
			get { return channelNumber; }
			set { channelNumber = value; }
		}
		public string ChannelName {
			get { return channelName; }
			set { channelName = value; }
		}
		public int Status {
			get { return status; }
			set { status = value; }
		}
		public string SeasonNumber {
			get { return seasonNumber; }
			set { seasonNumber = value; }
		}
		public string EpisodeNumber {
			get { return episodeNumber; }
			set { episodeNumber = value; }
		}
		public bool hasSeasonAndEpisodeNumber() {
			return ((seasonNumber != "") && (episodeNumber != ""));
		}
	}
	public class RenameToken {
		private string token = "";
		private string description = "";
		public RenameToken(string token, string desc) {
			this.token = token;
			this.description = desc;
		}

		public string Token {
			get { return token; }
		}
		public string Description {
			get { return description; }
		}
    }

    /// <summary>
    /// Loaded lazily and only once. If the file is missing or unreadable, it falls back to an empty
    /// &lt;settings/&gt; root, so lookups return their defaults.
    /// </summary>
    private static XmlDocument Settings {
        get {
            if (mSettings == null) {
                mSettings = new XmlDocument();
                mSettings.XmlResolver = null;
                try {
                    mSettings.Load(mSettingsFilename);
                } catch (Exception) {
                    mSettings.LoadXml("<settings/>");
                }
                if (mSettings.DocumentElement == null) mSettings.LoadXml("<settings><settings/>");
            }
            return mSettings;
        }
    }

    public static String getCfgString(string key, string defaultValue) {
        XmlNode n = null;
        string value = defaultValue;

        try {
            if (Settings != null) {
                n = Settings.SelectSingleNode("/settings/" + key);
            }
            if (n != null) value = n.InnerText;
        } catch {
            value = defaultValue;
        }

        return value;
    }

    /// <summary>
    /// Creates the element under /settings if it is absent, then writes the whole document back to
    /// disk. Errors while saving are ignored.
    /// </summary>
    public static void setCfgString(String property, Object value) {
        XmlNode node = null;
        XmlNode newNode = null;
        node = Settings.SelectSingleNode("/settings/" + property);
        if (node == null) {
            // Not yet available in this configuration, so add it...
            node = Settings.SelectSingleNode("/settings");
            newNode = Settings.CreateNode(XmlNodeType.Element, property, null);
            node.AppendChild(newNode);
            node = Settings.SelectSingleNode("/settings/" + property);
        }
        // Set the value...
        node.InnerText = value.ToString();

        try {
            using (XmlTextWriter writer = new XmlTextWriter(mSettingsFilename, null)) {
                writer.Formatting = Formatting.Indented;
                Settings.Save(writer);
                writer.Close();
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Resolves assemblies the runtime cannot find by loading them from the PVR install directory
    /// read from the registry. The Plugins\common folder is checked first. The part of the name
    /// before the first comma gives the DLL name.
    /// </summary>
    public static Assembly ResolveAssemblyEventHandler(object sender, ResolveEventArgs args) {
        RegistryKey hklm = Registry.LocalMachine;
        string subkeyStr = "SOFTWARE\\devnz";
        RegistryKey gb = hklm.OpenSubKey(subkeyStr);
        if (gb == null) return null;
        string keyStr = "GBPVR InstallDir";
        string gbDirName = (string)gb.GetValue(keyStr.ToUpper());
        string partName = (args.Name.Substring(0, args.Name.IndexOf(",")));
        string fileName = partName + ".dll";

        //Now, check where it exists
        string filePath = gbDirName + fileName;
        if (File.Exists(gbDirName + @"Plugins\common\" + fileName)) {
            filePath = gbDirName + @"Plugins\common\" + fileName;
        } else if (File.Exists(gbDirName + fileName)) {
            filePath = gbDirName + fileName;
        }

        if (!File.Exists(filePath)) return null;
        return Assembly.LoadFrom(filePath);
    }

	/// <summary>
	/// Returns an entry associated with provided filename or null if the entry is not found.
	/// </summary>
	/// <param name="filename">The filename for which to return information.</param>
	/// <returns>A ShowEntry object or null if the filename does not exist as a recording in the database.</returns>
	public ShowEntry GetRecordingByFilename(string filename) {
		ShowEntry retEntry = null;
		string connectionString = WizInfo.GBPvrDbConnectionString();
		SQLiteConnection conn = new SQLiteConnection(connectionString);
		SQLiteDataReader dataReader = null;
		try {
			conn.Open();
			// The filename is matched with LIKE, so the case is ignored and any wildcards passed
			// by the caller take effect. Only the first matching row is returned.
			string sql = "SELECT rs.filename, p.name, p.sub_title, p.start_time, p.unique_identifier, c.channel_number, c.display_name, rs.status "
					+ " FROM Recording_Schedule rs, Programme p, Channel c "
					+ " WHERE rs.filename like @filename"
					+ "   AND rs.programme_oid = p.oid" 
					+ "   AND rs.manual_channel_oid = c.oid;";
			SQLiteCommand cmd = new SQLiteCommand(sql, conn);
			cmd.Parameters.AddWithValue("@filename", filename);
			dataReader = cmd.ExecuteReader();
			if (dataReader.HasRows) {
				dataReader.Read();
				retEntry = new ShowEntry();
				retEntry.Filename = transFieldString(dataReader, "filename");
				retEntry.Title = transFieldString(dataReader, "name");
				retEntry.Episode = transFieldString(dataReader, "sub_title");
				retEntry.StartTime = transFieldDateTime(dataReader, "start_time");
				retEntry.UID = transFieldString(dataReader, "unique_identifier");
				retEntry.ChannelNumber = transFieldInt(dataReader, "channel_number");
				retEntry.ChannelName = transFieldString(dataReader, "display_name");
				retEntry.Status = transFieldInt(dataReader, "status");
			}
		} catch (SQLiteException e) {
			throw e;
		} finally {
			if (dataReader != null) dataReader.Close();
			if (conn != null) conn.Close();
		}
		return retEntry;
	}
	
	/// <summary>
	/// Returns an array containing all recordings.
	/// </summary>
	/// <returns>An array of ShowEntry objects.</returns>
	public ShowEntry[] GetRecordingsArrayList() {
		ArrayList al = new ArrayList();
		string connectionString = WizInfo.GBPvrDbConnectionString();
		SQLiteConnection conn = new SQLiteConnection(connectionString);
		SQLiteDataReader dataReader = null;
		try {
			conn.Open();
			string sql = "SELECT rs.filename, p.name, p.sub_title, p.start_time, p.unique_identifier, c.channel_number, c.display_name "
					+ " FROM Recording_Schedule rs, Programme p, Channel c "
					+ " WHERE rs.status=2 "
					+ "   AND rs.programme_oid = p.oid" 
					+ "   AND rs.manual_channel_oid = c.oid;";
			SQLiteCommand cmd = new SQLiteCommand(sql, conn);
			dataReader = cmd.ExecuteReader();
			while (dataReader.Read()) {
				ShowEntry entry = new ShowEntry();
				entry.Filename = transFieldString(dataReader, "filename");
				entry.Title = transFieldString(dataReader, "name");
				entry.Episode = transFieldString(dataReader, "sub_title");
				entry.StartTime = transFieldDateTime(dataReader, "start_time");
				entry.UID = transFieldString(dataReader, "unique_identifier");
				entry.ChannelNumber = transFieldInt(dataReader, "channel_number");
				entry.ChannelName = transFieldString(dataReader, "display_name");
				al.Add(entry);
			}
		} catch (SQLiteException e) {
			throw e;
		} finally {
			if (dataReader != null) dataReader.Close();
			if (conn != null) conn.Close();
		}
		return (ShowEntry[]) al.ToArray(typeof(ShowEntry));		
	}

    /// <summary>
    /// Points the schedule row at the new filename inside a transaction. SQLite errors are
    /// rethrown. Returns true even when no row matched.
    /// </summary>
    public bool UpdateRecordingFilename(string source, string target) {
        bool retval = false;
		string connectionString = WizInfo.GBPvrDbConnectionString();
		SQLiteConnection conn = new SQLiteConnection(connectionString);
		try {
			conn.Open();
			using (SQLiteTransaction tr = conn.BeginTransaction()) {
				using (SQLiteCommand cmd = new SQLiteCommand(conn)) {
					string sql = "UPDATE RECORDING_SCHEDULE"
							+ "   SET filename=@target"
							+ "  WHERE filename=@source"
							+ ";";
					cmd.CommandText = sql;
					cmd.Parameters.AddWithValue("@target", target.Trim());
					cmd.Parameters.AddWithValue("@source", source.Trim());
					cmd.ExecuteNonQuery();
				}
				tr.Commit();
			}
			retval = true;
		} catch (SQLiteException e) {
			throw e;
		} finally {
			if (conn != null) conn.Close();
		}
		return retval;
    }
    
	#region stringParsing
	private string parm(string val) {
		return "'" + val.Trim().Replace("'", "''") + "'";
	}
	private string parmLike(string val) {
		return "'%" + val.Trim().Replace("'", "''") + "%'";
	}
/// <summary>
/// Retrieves a field's value as a byte array, specifically meant for handling blob data.
/// </summary>
/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
/// <param name="columnName">The column name for which to retrieve the value.</param>
/// <returns>The value at the specified field as a byte array.</returns>
	private byte[] transFieldByteArray(SQLiteDataReader dr, string columnName) {
		byte[] retval;
		if (dr[columnName] == DBNull.Value) {
			retval = new byte[0];
		} else {
			try {
				retval = ((byte[])dr[columnName]);
			} catch (Exception) {
				retval = new byte[0];
			}
		}
		return retval;
	}
/// <summary>
/// Retrieves a field's value as a long data type.
/// </summary>
/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
/// <param name="columnName">The column name for which to retrieve the value.</param>
/// <returns>The value at the specified field as a long data type.  -1 is returned if there is any form of error.</returns>
	private long transFieldLong(SQLiteDataReader dr, string columnName) {
		long retval;
		if (dr[columnName] == DBNull.Value) {
			retval = -1;
		} else {
			try {
				retval = ((long)dr[columnName]);
			} catch (Exception) {
				retval = -1;
			}
		}
		return retval;
	}
/// <summary>
/// Retrieves a field's value as an integer.
/// </summary>
/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
/// <param name="columnName">The column name for which to retrieve the value.</param>
/// <returns>The value at the specified field as an integer.  -1 is returned if there is any form of error.</returns>
	private int transFieldInt(SQLiteDataReader dr, string columnName) {
		int retval;
		if (dr[columnName] == DBNull.Value) {
			retval = -1;
		} else {
			try {
				retval = (Convert.ToInt32(dr[columnName]));
			} catch (Exception) {
				retval = -1;
			}
		}
		return retval;
	}
/// <summary>
/// Retrieves a field's value as a boolean.
/// </summary>
/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
/// <param name="columnName">The column name for which to retrieve the value.</param>
/// <returns>The value at the specified field as an boolean.  false is returned if there is any form of error.</returns>
	private bool transFieldBool(SQLiteDataReader dr, string columnName) {
		bool retval = false;
		if (dr[columnName] != DBNull.Value) {
			try { retval = Convert.ToBoolean(dr[columnName]); } catch {
				string myField = this.transFieldString(dr, columnName);
				if (myField == "") myField = "false";
				try { retval = Convert.ToBoolean(myField); } catch { }
			}
		}
		return retval;
	}
/// <summary>
/// Retrieves a field's value as a string.
/// </summary>
/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
/// <param name="columnName">The column name for which to retrieve the value.</param>
/// <returns>The value at the specified field as a string.  An empty string is returned if there is any form of error.</returns>
	private string transFieldString(SQLiteDataReader dr, string columnName) {
		string retval;
		if (dr[columnName] == DBNull.Value) {
			retval = "";
		} else {
			try {
				retval = ((string)dr[columnName]) + "";
			} catch (Exception) {
				retval = "";
			}
		}
		return retval;
	}
	/// <summary>
	/// Retrieves a field's value as a DateTime.
	/// </summary>
	/// <param name="dr">The sqlite datareader from which to retrieve the value.</param>
	/// <param name="columnName">The column name for which to retrieve the value.</param>
	/// <returns>The value at the specified field as a DateTime.  DateTime.MinValue is returned for an empty field, DateTime.MaxValue if it cannot be converted.</returns>
	private DateTime transFieldDateTime(SQLiteDataReader dr, string columnName) {
		// Conversion is tried directly first, then through the string form. An empty string gives
		// MinValue, and an unparsable value gives MaxValue.
		DateTime retval;
		try {
			retval = (Convert.ToDateTime(dr[columnName]));
		} catch (Exception) {
			string sqliteDate = this.transFieldString(dr, columnName);
			if (sqliteDate == "") {
				retval = DateTime.MinValue;
			} else {
				try {
					retval = Convert.ToDateTime(sqliteDate);
				} catch {
					retval = DateTime.MaxValue;
				}
			}
		}
		return retval;
	}
	#endregion stringParsing
    }    
}
