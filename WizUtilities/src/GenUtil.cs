/*
 * Static helpers for a plugin. They provide a config-backed list of title filter
 * pattern/replacement pairs, a modal text-input dialog, image and byte-array conversion, and
 * string cleanup for XML and file names. They also include an assembly-resolve handler that
 * searches directories read from the registry, password-based string encryption, and Wake-on-LAN
 * sending. The title-filter list is built on first read and cached in a static field.
 * resetTitleFilterPatternsToDefaultValues deletes the stored pairs and clears that cache, so the
 * next read of TitleFilterPatterns writes the defaults again. PatternReplaceEntry holds one pair,
 * and StopWatch forwards each call to a WizGenHelper stopwatch.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Resources;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Net;
using System.Net.Sockets;

using Microsoft.Win32;

using WizGenHelper;

namespace WizUtilities {
    public static class GenUtil {
        /// <summary>
        /// Default patterns written with an empty replacement, so whatever they match is removed.
        /// </summary>
        private static string[] dfltNullPatterns = {"[-|_]$|^[-|_]", @"\[.+\]"};
        /// <summary>
        /// Default patterns written with the "[space]" replacement, which the reader turns into a
        /// single space.
        /// </summary>
        private static string[] dfltSpacePatterns = {"[\\.|_]", @"\s+"};
        
        /// <summary>
        /// Cache for TitleFilterPatterns. Null means the list must be rebuilt from configuration on
        /// the next read.
        /// </summary>
        private static PatternReplaceEntry[] mTitleFilterPatterns = null;

        /// <summary>
        /// The list is built once and cached until resetTitleFilterPatternsToDefaultValues clears
        /// it, so later config edits are not seen until then.
        /// </summary>
        public static PatternReplaceEntry[] TitleFilterPatterns {
            get {
                if (mTitleFilterPatterns == null) { 
                    ArrayList filterPatternList = new ArrayList();
                    string cfgTitleFilterPattern = "";
                    string cfgTitleFilterReplace = "";

                    // "x" is a sentinel default: it comes back only when no TitleFilterPattern1
                    // key exists at all.
                    cfgTitleFilterPattern = WizInfo.cfgGetString("WizUtilities", "TitleFilterPattern1", "x");
                    // The defaults are numbered consecutively from 1, so the two lists above
                    // become keys 1–2 (empty replacement) and 3–4 ("[space]").
                    if (cfgTitleFilterPattern == "x") {  // populate with defaults
                        int counter = 1;
                        for (int i=0; i < dfltNullPatterns.Length; i++) {
                            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterPattern"+counter,dfltNullPatterns[i]);
                            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterReplace"+counter,"");
                            counter++;
                        }
                        for (int i=0; i < dfltSpacePatterns.Length; i++) {
                            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterPattern"+counter,dfltSpacePatterns[i]);
                            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterReplace"+counter,"[space]");
                            counter++;                        
                        }
                    }

                    // Keys are read as TitleFilterPattern1, 2, 3… until the first missing or empty
                    // one, so a gap in the numbering hides every later pair. The condition also
                    // sees the value from the first lookup above: an empty TitleFilterPattern1
                    // means the loop never runs and the list is empty.
                    for (int i=1; cfgTitleFilterPattern != "" ; i++) {

                        cfgTitleFilterPattern = WizInfo.cfgGetString("WizUtilities", "TitleFilterPattern"+i, "");
                        if (cfgTitleFilterPattern != "") {
                            cfgTitleFilterReplace = WizInfo.cfgGetString("WizUtilities", "TitleFilterReplace"+i, "");
                            // Turns the stored "[space]" token back into a literal space before
                            // building the entry.
                            cfgTitleFilterReplace = cfgTitleFilterReplace.Replace("[space]"," ");
                            filterPatternList.Add(new PatternReplaceEntry(cfgTitleFilterPattern,cfgTitleFilterReplace));
                        }
                    }
                    // Converts the untyped ArrayList into a typed array. The cast fails unless the
                    // element type is given.
                    mTitleFilterPatterns = (PatternReplaceEntry[]) filterPatternList.ToArray(typeof(PatternReplaceEntry));
                }
                return mTitleFilterPatterns;
            }
        }

        //	#################################################################################
		//	Open a message box with a text entry 
		//	needs: reference to System.Drawing and System.Windows.Forms
		//	#################################################################################
		public static DialogResult InputBox(string title, string promptText, ref string value) 
		{ 
			// The dialog is built in code: label above a text box, with OK and Cancel at the
			// bottom right.
			Form        form = new Form(); 
			Label       label = new Label(); 
			TextBox     textBox = new TextBox(); 
			Button      buttonOk = new Button(); 
			Button      buttonCancel = new Button(); 
			DialogResult retVal; 
 
			form.Text = title; 
			label.Text = promptText; 
			textBox.Text = value; 
			buttonOk.Text = "OK"; 
			buttonCancel.Text = "Cancel"; 
			buttonOk.DialogResult = DialogResult.OK; 
			buttonCancel.DialogResult = DialogResult.Cancel; 
			label.SetBounds(9, 20, 400, 13); 
			textBox.SetBounds(12, 36, 400, 20); 
			buttonOk.SetBounds(228, 72, 75, 23); 
			buttonCancel.SetBounds(309, 72, 75, 23); 
			label.AutoSize = true;
			textBox.Anchor = textBox.Anchor | AnchorStyles.Right; 
			buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right; 
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right; 
			form.ClientSize = new Size(400, 107); 
			form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel }); 
			// The width is recomputed after the controls are added, because the auto-sized label
			// only then knows its width. For example, a label ending at x=250 gives max(300, 260)
			// = 300.
			form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height); 
			form.FormBorderStyle = FormBorderStyle.FixedDialog; 
			form.StartPosition = FormStartPosition.CenterScreen; 
			form.MinimizeBox = false; 
			form.MaximizeBox = false; 
			// AcceptButton and CancelButton make Enter and Escape close the dialog with OK and
			// Cancel.
			form.AcceptButton = buttonOk; 
			form.CancelButton = buttonCancel; 

			retVal = form.ShowDialog(); 
			// The caller's ref value changes only on OK. On Cancel or close it keeps what was
			// passed in.
			if (retVal == DialogResult.OK) value =  textBox.Text; 
			// The text is read before Dispose, because the text box is released with the form.
			form.Dispose();
 
			return retVal; 
		} 

        /// <summary>
        /// Removes TitleFilterPatternN/TitleFilterReplaceN pairs from 1 upward and stops at the
        /// first index whose pattern or replacement key is missing.
        /// </summary>
        public static void resetTitleFilterPatternsToDefaultValues() {
            bool foundKey=true;
            for (int i = 1; foundKey; i++) {
                foundKey = WizInfo.cfgRemovePluginProperty("WizUtilities", "TitleFilterPattern" + i);
                if (foundKey) foundKey = WizInfo.cfgRemovePluginProperty("WizUtilities", "TitleFilterReplace" + i);
            }
            // Clearing the cache means the next read finds no TitleFilterPattern1, gets the "x"
            // sentinel, and rewrites the defaults.
            mTitleFilterPatterns = null;
        }

        /// <summary>
        /// Returns null for a null image. Otherwise ImageConverter serializes the image into its
        /// encoded bytes.
        /// </summary>
        public static byte[] ImageToByteArray(Image image) {
	        ImageConverter converter = new ImageConverter();
            if (image != null) {
                return (byte[])converter.ConvertTo(image, typeof(byte[]));
            }
            return null;
        }

        public static Image ImageFromByteArray(byte[] bytes) {
	        ImageConverter converter = new ImageConverter();
            // Null, empty and one-byte arrays all yield null without calling the converter.
            if (bytes != null && bytes.Length > 1) {
                return (Image)converter.ConvertFrom(bytes);
            }
            return null;
        }
            
        /// <summary>
        /// Replaces the five XML special characters with entity references. "&amp;" goes first so
        /// the ampersands inside the new entities are not escaped again.
        /// </summary>
        public static string makeXmlSafeString(string token) {
            if (token != null) {
                token = token.Replace("&","&amp;");
                token = token.Replace("\"","&quot;");
                token = token.Replace("'","&apos;");
                token = token.Replace("<","&lt;");
                token = token.Replace(">","&gt;");
            }
            return token;
        }

        /// <summary>
        /// Turns each character in the set \ / : * ? $ " &lt; &gt; | into a space, strips bracketed
        /// groups, then trims. For example, "Show: Part (1) [HD]" becomes "Show  Part  " and then
        /// "Show  Part". Null is returned as null.
        /// </summary>
        public static string removeSpecialCharacters(string token) {
            if (token != null) {
                token = token.Replace('\\',' ');
                token = token.Replace('/',' ');
                token = token.Replace(':',' ');
                token = token.Replace('*',' ');
                token = token.Replace('?',' ');
                token = token.Replace('$',' ');
                token = token.Replace('"',' ');
                token = token.Replace('<',' ');
                token = token.Replace('>',' ');
                token = token.Replace('|',' ');
                // The groups are stripped in the order braces, parentheses, square brackets, each
                // with RemoveTokens.
                token = RemoveTokens(token,"{","}");
                token = RemoveTokens(token,"(",")");
                token = RemoveTokens(token,"[","]");
            }            
            return token == null ? null : token.Trim();
        }

        /// <summary>
        /// Repeatedly cuts from the first begin token through the first end token in the whole
        /// string. The end token is taken as one character wide. Nested groups are not matched:
        /// "(a(b)c)" loses "(a(b)" and leaves "c)". If the first end token comes before the first
        /// begin token, as in ")x(y)", the loop stops and the string is left unchanged.
        /// </summary>
        private static string RemoveTokens(string inString, string begToken, string endToken) {
            string outString = inString;
            if (outString!=null) {
                int begIdx = outString.IndexOf(begToken);
                while (begIdx >= 0) {
                    int endIdx=outString.IndexOf(endToken);
                    if (endIdx>begIdx) {
                        // Keeps the text before the begin token and after the end token. The
                        // search then restarts on the shortened string.
                        outString = outString.Substring(0,begIdx) + outString.Substring(endIdx+1);
                        begIdx = outString.IndexOf(begToken);
                    } else begIdx = -1;
                }
            }
            return outString;
        }


        /// <summary>
        /// Reads a string value from a fixed subkey under HKEY_LOCAL_MACHINE. If that subkey cannot
        /// be opened, it tries the same name under Wow6432node. The value name is upper-cased
        /// first. The result is null when neither key opens, the value is absent, or reading it
        /// throws.
        /// </summary>
        private static string getGbpvrDirRegKey(string keyName) {
            string retVal = null;
            RegistryKey rootKey = Registry.LocalMachine;
            string subKeyName = "SOFTWARE\\devnz";
            RegistryKey key;
            // Check 32bit or 64bit OS
            try {
                key = rootKey.OpenSubKey(subKeyName);
            } catch {
                key = null;
            }
            if (key == null) {
                subKeyName = "SOFTWARE\\Wow6432node\\devnz";
                try {
                    key = Registry.LocalMachine.OpenSubKey(subKeyName); 
                }catch {
                    key = null;
                }
            }
            if (key != null) {
                try {
                    // A value that is not a string makes the cast throw. The empty catch leaves
                    // the result null.
                    retVal = (string) key.GetValue(keyName.ToUpper());
                } 
                catch { ; }
                key.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Ensures a trailing backslash so file names can be appended directly. Null and "" are
        /// returned unchanged.
        /// </summary>
        private static string normalizePath(string inPath) {
            if (inPath == null || inPath == "") return inPath;
            if (inPath.EndsWith(@"\")) return inPath;
            return inPath + @"\";
        }

        /// <summary>
        /// Has the signature of an AppDomain.AssemblyResolve handler. It builds "&lt;simple
        /// name&gt;.dll" and searches three places in order: data dir\Plugins\common, install
        /// dir\Plugins\common, then the install dir itself.
        /// </summary>
        public static Assembly ResolveAssemblyEventHandler(object sender, ResolveEventArgs args) 
        {
            string gbpvrPath = normalizePath(getGbpvrDirRegKey("GBPVR InstallDir"));
            // The null-coalesce turns a missing data directory into "", which skips the first
            // search location.
            string gbpvrDataPath = normalizePath(getGbpvrDirRegKey("GBPVR DataDir")) ?? @"";
            
            // Assembly full names look like "Name, Version=..., Culture=..."; everything before
            // the first comma is the simple name.
            string assBaseName = args.Name.Substring(0, args.Name.IndexOf(","));
            string assFileName = assBaseName + ".dll";

            WizInfo.LogMessage("WizUtilities.GenUtil","ResolveAssemblyEventHandler","Attempting to locate: " + assFileName);

            string assFileNamePath="";
            if (gbpvrDataPath != "" && File.Exists(gbpvrDataPath + @"Plugins\common\" + assFileName)) assFileNamePath = gbpvrDataPath + @"Plugins\common\" + assFileName; 
            else if (File.Exists(gbpvrPath + @"Plugins\common\" + assFileName)) assFileNamePath = gbpvrPath + @"Plugins\common\" + assFileName;
            else if (File.Exists(gbpvrPath + assFileName)) assFileNamePath = gbpvrPath + assFileName;

            if (assFileNamePath == "") {
                WizInfo.LogErrorMessage("WizUtilities.GenUtil","ResolveAssemblyEventHandler","Unable to locate- " + assFileName);
                // Assembly.LoadFrom on a file that is not there throws, so the error comes from
                // the load itself.
                assFileNamePath = gbpvrPath + assFileName; // We'll go down the path of getting an error message!
            } else WizInfo.LogMessage("WizUtilities.GenUtil","ResolveAssemblyEventHandler","Found - " + assFileNamePath);


            return Assembly.LoadFrom(assFileNamePath);
        }
        /// <summary>
        /// Encrypts or decrypts with Rijndael using a key and IV derived from the password.
        /// Encryption takes text and returns Base64. Decryption takes Base64 and returns text. Both
        /// directions must use the same password.
        /// </summary>
        public static string Crypt(string s_Data, string s_Password, bool b_Encrypt)
        {
            byte[] saltBytes = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            // The salt comes from a fixed literal, so a given password always derives the same key
            // and IV.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(s_Password, saltBytes);
            Rijndael rijndael = Rijndael.Create();

            // The key (32 bytes) is drawn before the IV (16 bytes) from the same derivation
            // stream. Swapping the two calls would change both values and break decryption of
            // existing data.
            rijndael.Key = pdb.GetBytes(32);
            rijndael.IV = pdb.GetBytes(16);

            ICryptoTransform crpTrns;

            if (b_Encrypt)
            {
                crpTrns = rijndael.CreateEncryptor();
            }
            else
            {
                crpTrns = rijndael.CreateDecryptor();
            }

            MemoryStream msRes = new MemoryStream();
            CryptoStream csRes = new CryptoStream(msRes, crpTrns, CryptoStreamMode.Write);
            byte[] btData;

            if (b_Encrypt)
            {
                // Pad the string to avoid cryptograpy bug
                while (s_Data.Length % 4 != 0)
                {
                    s_Data += " ";
                }
                // Text is encoded as UTF-16, two bytes per character. The spaces added to reach a
                // multiple of 4 characters are removed by the Trim on decryption, along with any
                // whitespace the original text had at its ends.
                btData = Encoding.Unicode.GetBytes(s_Data);
            }
            else
            {
                // Malformed Base64 throws FormatException here, outside the try, so the caller
                // gets the exception rather than null.
                btData = Convert.FromBase64String(s_Data);
            }

            try
            {
                csRes.Write(btData, 0, btData.Length);
                // Close flushes the final padded block. A wrong password or corrupted data usually
                // shows up here as a padding error.
                csRes.Close();
            }
            catch
            {
                // Any failure while writing or closing the stream returns null instead of a
                // result.
                return null;
            }

            if (b_Encrypt)
            {
                return Convert.ToBase64String(msRes.ToArray());
            }
            else
            {
                return Encoding.Unicode.GetString(msRes.ToArray()).Trim();
            }          
        }

        public static bool WakeUp(string mac)
        {
            string BroadCastMAC = mac.Replace("-","");
            // For example, "00-11-22-33-44-55" becomes "001122334455", which is 12 characters and
            // passes. The check is on length only, not on the characters.
            if (BroadCastMAC.Length != 12) {
                WizInfo.LogErrorMessage("WizUiHelper","WakeUp","Invalid MAC address: " + BroadCastMAC +" must be 6 hex characters xx-xx-xx-xx-xx");
                return false;
            }
            UdpClient Client = new UdpClient();
            Client.Connect(IPAddress.Parse(WizInfo.cfgGetString("WizUtilities", "WakeUpBroadcastAddress", IPAddress.Broadcast.ToString())), 40000);
            // The magic packet is 6 bytes of 0xFF followed by the 6-byte MAC repeated 16 times: 6
            // + 96 = 102 = 17 × 6 bytes.
            byte[] packet = new byte[17 * 6];
            for (int p = 0; p < 6; p++) packet[p] = 0xFF;
            byte[] mac_address = MACStrToByteArray(BroadCastMAC);
            for (int p = 1; p <= 16; p++)
            {
                // Copy p starts at byte p*6, so the 16 copies fill bytes 6 to 101 right after the
                // 0xFF header.
                for (int i = 0; i < 6; i++) packet[p * 6 + i] = mac_address[i];
            }
            Client.Send(packet, packet.Length);
            Client.Close();
            return true;
        }

        /// <summary>
        /// Parses hex text into bytes through HexEncoding. The count of bytes produced is
        /// discarded.
        /// </summary>
        private static byte[] MACStrToByteArray(string hexString) {
            int bytesCreated;
            return HexEncoding.GetBytes(hexString,out bytesCreated);
        }     
    }

    // ##################################################################
    public class PatternReplaceEntry {
        /// <summary>
        /// The two strings are joined with a newline so that entries equal under Equals always hash
        /// the same.
        /// </summary>
        public override int GetHashCode() { return (Pattern + "\n" + ReplaceString).GetHashCode (); }
        /// <summary>
        /// Two entries are equal when both Pattern and ReplaceString match. Any other object falls
        /// back to object.Equals, which compares references.
        /// </summary>
        public override bool Equals (object obj) { 
            if (obj is PatternReplaceEntry) 
                if (((PatternReplaceEntry) obj).Pattern == Pattern &&
                    ((PatternReplaceEntry) obj).ReplaceString == ReplaceString) return true;
                else return false;
            else return base.Equals(obj);
        }
        public string Pattern {
            get { return mPattern; }
            set { mPattern = value; }
        }
        public string ReplaceString {
            get { return mReplace; }
            set { mReplace = value; }
        }

        private string mPattern = "";
        private string mReplace = "";

        public PatternReplaceEntry() {
            mPattern = "";
            mReplace = "";
        }
        /// <summary>
        /// Stores the arguments as given, so null is possible here, unlike the parameterless
        /// constructor, which uses "".
        /// </summary>
        public PatternReplaceEntry(string pattern, string replaceString) {
            mPattern = pattern;
            mReplace = replaceString;
        }
    }

    // ##################################################################
    public class StopWatch {
        /// <summary>
        /// Each method of this class forwards to this inner stopwatch.
        /// </summary>
        private WizGenHelper.StopWatch sw = null;

        public StopWatch() {
            sw = new WizGenHelper.StopWatch();
        }
        public StopWatch(bool autoStart) {
            sw = new WizGenHelper.StopWatch(autoStart);
        }
        public void Start() {
            sw.Start();
        }
        public void Stop() {
            sw.Stop();
        }
        public void Reset() {
            sw.Reset();
        }
        public string ElapsedTime() {
            return sw.ElapsedTime();
        }
    }
}
