/*
 * Gathers static helpers for a Windows Forms application: a modal text prompt, image conversion
 * and thumbnail creation, string cleanup for XML and file names, password-based string encryption,
 * a listing of loaded assemblies, file deletion and a digit check. The helpers share no state.
 * Many report failure by returning null, false or a fixed string instead of throwing, and the
 * thumbnail helper logs its errors through WLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

namespace WizGenHelper
{
    public static class WUtils
    {

        /// <summary>
        /// value is both the initial text and, only when OK is pressed, the result; Cancel or
        /// closing the window leaves it unchanged, and the returned DialogResult says which
        /// happened.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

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
            // Set after the controls are added so the auto-sized label width is known: at least
            // 300 pixels, or the label's right edge plus 10.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter presses OK and Escape presses Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            if (dialogResult == DialogResult.OK)
                value = textBox.Text;
            form.Dispose();
            return dialogResult;
        }

        public static byte[] ImageToByteArray(Image image)
        {
            ImageConverter converter = new ImageConverter();
            // A null image returns null rather than passing null to the converter.
            if (image != null)
                return (byte[])converter.ConvertTo(image, typeof(byte[]));
            else
                return null;
        }

        public static System.Drawing.Image ImageFromByteArray(byte[] bytes)
        {
            ImageConverter converter = new ImageConverter();
            // Arrays of zero or one byte are treated as no image and return null.
            if (bytes != null && bytes.Length > 1)
                return (System.Drawing.Image)converter.ConvertFrom(bytes);
            else
                return null;
        }

        public static System.Drawing.Image GetImageFromFile(string filename)
        {
            int width;
            int height;
            System.Drawing.Image img = null;

            try
            {
                Bitmap bmp = new Bitmap(filename);
                // Only images taller than 320 or wider than 240 are scaled; smaller ones keep
                // their size.
                if (bmp.Height > 320 || bmp.Width > 240)
                {   // then we want to make it smaller
                    // Example: 400 high by 300 wide gives 100 / 400 = 0.25, so the thumbnail is 75
                    // wide by 100 high.
                    float percent = DeterminePercentageForResize(bmp.Height, bmp.Width);
                    float w = (bmp.Width * percent);
                    float h = (bmp.Height * percent);

                    width = Convert.ToInt32(w);
                    height = Convert.ToInt32(h);
                }
                else
                {
                    width = bmp.Width;
                    height = bmp.Height;
                }

                img = bmp.GetThumbnailImage(width, height, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
                bmp.Dispose();
                bmp = null;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file, is logged with the file name and null
                // is returned.
                WLog.LogErrorMessage("WizThumbnail", "GetImageFromFile2()", ex.Message + " : " + filename);
            }

            return img;
        }


        /// <summary>
        /// Returns the factor that brings the longer side to 100 pixels, and throws when the longer
        /// side is under 100; the only caller passes a side over 240, so it does not throw from
        /// there.
        /// </summary>
        private static float DeterminePercentageForResize(int height, int width)
        {
            int grVal;

            if (height > width)
                grVal = height;
            else
                grVal = width;

            float percent = 100f / grVal;

            if (percent > 1 && percent != 0)
            {
                throw new Exception("Percent cannot be greater than 1 or equal to zero");
            }

            return percent;
        }


        /// <summary>
        /// GetThumbnailImage needs an abort callback; returning false lets it run to the end.
        /// </summary>
        public static bool ThumbnailCallback()
        {
            return false;
        }


        public static string MakeXmlSafeString(string token)
        {
            if (token != null)
            {
                // The ampersand is replaced first so ampersands added by later replacements are
                // not escaped again: "<" becomes "&lt;", not "&amp;lt;".
                token = token.Replace("&", "&amp;");
                token = token.Replace("\"", "&quot;");
                token = token.Replace("'", "&apos;");
                token = token.Replace("<", "&lt;");
                token = token.Replace(">", "&gt;");
            }
            return token;
        }

        public static string RemoveSpecialCharacters(string token)
        {
            if (token != null)
            {
                // Example: "Song (Live) [HD]?" becomes "Song (Live) [HD] ", then "Song  [HD] "
                // after the round brackets go, then "Song   ", trimmed to "Song".
                token = token.Replace('\\', ' ');
                token = token.Replace('/', ' ');
                token = token.Replace(':', ' ');
                token = token.Replace('*', ' ');
                token = token.Replace('?', ' ');
                token = token.Replace('$', ' ');
                token = token.Replace('"', ' ');
                token = token.Replace('<', ' ');
                token = token.Replace('>', ' ');
                token = token.Replace('|', ' ');
                // Bracketed sections are removed together with the text between the brackets.
                token = RemoveTokens(token, "{", "}");
                token = RemoveTokens(token, "(", ")");
                token = RemoveTokens(token, "[", "]");
            }
            return token != null ? token.Trim() : null;
        }

        private static string RemoveTokens(string inString, string begToken, string endToken)
        {
            int begIdx;
            int endIdx;
            string str = inString;
            if (str != null)
            {
                begIdx = str.IndexOf(begToken);
                while (begIdx >= 0)
                {
                    // The end token is searched from the string's start, not after the begin
                    // token: "a(b)c" becomes "ac", while "x)y(z)" finds ")" at 1 before "(" at 3
                    // and stops, leaving it unchanged.
                    endIdx = str.IndexOf(endToken);
                    if (endIdx > begIdx)
                    {
                        str = str.Substring(0, begIdx) + str.Substring(endIdx + 1);
                        begIdx = str.IndexOf(begToken);
                    }
                    else
                        begIdx = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Encrypts or decrypts a string using password
        /// </summary>
        /// <param name="Data">The data to be encrypted or decrypted. In order to decrypt changes this value to the
        /// encrypted value</param>
        /// <param name="Password">The encryption/decryption key. Must be the same for both operations</param>
        /// <param name="Encrypt">if true sets to encrypt, false sets to decrypt</param>
        /// <returns>the encrypted/decrytped string or null if an error occurs</returns>
        public static string Crypt(string s_Data, string s_Password, bool b_Encrypt)
        {
            byte[] v_SaltValueBytes ={0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            // Key and IV are both drawn from this one derivation object, so the same password
            // recreates them when decrypting.
            PasswordDeriveBytes v_SecretKey = new PasswordDeriveBytes(s_Password, v_SaltValueBytes);

            // extract secret key to be used for encryption & decryption
            Rijndael v_RijndaelCipher = Rijndael.Create(); //default block size is 128 bits
            v_RijndaelCipher.Key = v_SecretKey.GetBytes(32);  //256 bit key
            v_RijndaelCipher.IV = v_SecretKey.GetBytes(16);   //first 128 bits of IV

            // create encryptor or decryptor, depending on whether we're encrypting or decrypting
            ICryptoTransform v_Encryptor_Decryptor = b_Encrypt ? v_RijndaelCipher.CreateEncryptor() : v_RijndaelCipher.CreateDecryptor();

            // create memory stream and crypto stream, associated with the iv and encryptor/decryptor just created
            MemoryStream v_MemoryStream = new MemoryStream();
            CryptoStream v_CryptoStream = new CryptoStream(v_MemoryStream,
                                                            v_Encryptor_Decryptor,
                                                            CryptoStreamMode.Write);

            // convert the input string into either an array of Unicode bytes (if encrypting)
            // or an array of base64 bytes (if decrypting)
            byte[] v_DataBytes;

            if (b_Encrypt)
            {
                // Pads with spaces to a multiple of 4 characters; the Trim on decrypt removes
                // them, along with any leading or trailing whitespace the original had.
                while (s_Data.Length % 4 != 0)
                    s_Data += " ";

                // Example: "abc" becomes "abc ", 8 UTF-16 bytes, padded to one 16-byte block and
                // returned as 24 Base64 characters.
                v_DataBytes = Encoding.Unicode.GetBytes(s_Data);
            }
            else
            {
                try
                {
                    // Input that is not valid Base64 returns null.
                    v_DataBytes = Convert.FromBase64String(s_Data);
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            // write out the resulting array and close the crypto stream
            try
            {
                v_CryptoStream.Write(v_DataBytes, 0, v_DataBytes.Length);
                // Close processes the final block, so errors there, such as a padding error when
                // decrypting, also return null.
                v_CryptoStream.Close();
            }
            catch
            {
                return null;
            }

            // get the output from the crypto stream memory - again, depending on whether we're
            // encrypting or decrypting
            if (b_Encrypt)
                return Convert.ToBase64String(v_MemoryStream.ToArray());
            else
                return Encoding.Unicode.GetString(v_MemoryStream.ToArray()).Trim();
        }//crypt


        public static string GetAssemblyListInfo()
        {
            bool exclude = false;
            System.AppDomain myDomain = System.AppDomain.CurrentDomain;
            Assembly[] assemblies = myDomain.GetAssemblies();

            string alist = "";

            foreach (Assembly assembly in assemblies)
            {
                exclude = false;
                AssemblyName assemblyName = new AssemblyName(assembly.FullName);
                // Splits the simple name on dots; the first segment decides exclusion.
                string[] nameList = assemblyName.Name.Split(".".ToCharArray());

                switch (nameList[0])
                {
                    case "Accessibility":
                    case "System":
                    case "Microsoft":
                    case "vshost":
                        // System.Data.SQLite is kept even though it starts with System.
                        if (assemblyName.Name != "System.Data.SQLite")
                            exclude = true;
                        break;
                    default:
                        // Other names starting with "msc" or "msv" are excluded too.
                        if (nameList[0].StartsWith("msc") || nameList[0].StartsWith("msv"))
                            exclude = true;
                        break;
                }

                // Dynamic assemblies get an empty location and are skipped by the check below.
                string location = assembly.IsDynamic ? "" : assembly.Location.Replace("file:///", "");
                if (!exclude && location != "")
                {
                    assemblyName.CodeBase = assembly.CodeBase;

                    // Each line holds the name padded to 21 characters, "- v", the version padded
                    // to 17, "| " and the file path.
                    alist += assemblyName.Name.PadRight(21) + "- v";
                    alist += assemblyName.Version.ToString().PadRight(17) + "| ";
                    alist += location;
                    alist += Environment.NewLine;
                }
            }

            return alist;
        }//GetAssemblies


        /// <summary>
        /// Returns the version of the assembly defining the object's runtime type, or "*UNKNOWN*"
        /// on any failure, including a null argument, since GetType then throws.
        /// </summary>
        public static string GetAssemblyVersion(object targetClass)
        {
            string version = "*UNKNOWN*";
            try
            {
                Type typ = targetClass.GetType();
                Assembly asm = Assembly.GetAssembly(typ);
                AssemblyName aname = asm.GetName();
                Version ver = aname.Version;
                version = ver.ToString();
            }
            catch { }
            return version;
        }


        public static bool DeleteFiles(string path, string pattern)
        {
            bool result = false;
            try
            {
                // The pattern is a wildcard such as "*.tmp"; deletion stops at the first file that
                // fails, earlier deletions stay done, and false is returned, as it is for a
                // missing directory.
                string[] files = Directory.GetFiles(path, pattern);
                foreach (string file in files)
                    File.Delete(file);
                result = true;
            }
            catch
            { }
            return result;
        }

        public static bool DeleteDirectory(string path)
        {
            bool result = false;
            try
            {
                // Recursive delete of the folder and everything under it; a missing path or any
                // failure returns false.
                Directory.Delete(path, true);
                result = true;
            }
            catch
            { }
            return result;
        }

        public static bool IsNumeric(string token)
        {
            // True only for one or more digits; "", "-1", "1.5" and " 1" all return false.
            return Regex.IsMatch(token, @"^\d+$");
        }
    }
}
