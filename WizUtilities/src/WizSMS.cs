/*
 * Turns digit keys into text the way a phone keypad does. Pressing the same digit again within the
 * timeout cycles through that key's characters and replaces the last character of the caller's
 * buffer; any other key or a pause starts a new character. All state is static, so every caller
 * shares one current key, one cycle position and one shift setting.
 */
using System;
using System.Windows.Forms;
using WizGenHelper;

namespace WizUtilities
{
    public static class WizSMS
    {
        /// <summary>
        /// Runs from the latest digit press. While it runs, the next press of the same digit
        /// overwrites instead of appending; Reset stops it, so the next digit appends.
        /// </summary>
        private static System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        private static DateTime keystrokeStartTime = DateTime.Now;
        /// <summary>
        /// Length of the cycling window in milliseconds, exposed through TimeOut.
        /// </summary>
        private static int keystrokeDelayMilliseconds = 2000;

        private static Keys lastKeyCode = Keys.None;

        /// <summary>
        /// Position in the current key's row. -1 means nothing has been picked yet, so the first
        /// press lands on index 0.
        /// </summary>
        private static int lastIndex = -1;

        /// <summary>
        /// Each Shift press toggles this setting; it does not act as a held key. ToUpper leaves
        /// digits and punctuation unchanged.
        /// </summary>
        private static bool shiftOn = false;

        /// <summary>
        /// Row n holds the characters for digit n in cycle order, ending with the digit itself.
        /// </summary>
        static private char[][] smsArray = { 
            new char[] { ' ', '0' },
            new char[] { '.', ',', '?', '\'', '!', '&', '1' },
            new char[] { 'a', 'b', 'c', '2' },
            new char[] { 'd', 'e', 'f', '3' },
            new char[] { 'g', 'h', 'i', '4' },
            new char[] { 'j', 'k', 'l', '5' },
            new char[] { 'm', 'n', 'o', '6' },
            new char[] { 'p', 'q', 'r', 's', '7' },
            new char[] { 't', 'u', 'v', '8' },
            new char[] { 'w', 'x', 'y', 'z', '9' }
        };

        public static int TimeOut
        {
            get
            {
                return keystrokeDelayMilliseconds;
            }
            set
            {
                keystrokeDelayMilliseconds = value;
            }
        }

        /// <summary>
        /// Example with the default 2000 ms: pressing 2 quickly five times gives "a", "b", "c", "2"
        /// and then "a" again. After the first, each one replaces the last character. Returns true
        /// only for digit keys.
        /// </summary>
        public static bool processSmsKeyStroke(KeyEventArgs e, ref string buffer)
        {
            bool eventProcessed = false;
            char nextChar;
            char[] charactersToAppend;
            int index = -1;

            // NumPad7 becomes "7" while the main-row key stays "D7", so the switch matches both
            // spellings.
            string keyPressed = e.KeyCode.ToString().Replace("NumPad", "");

            WizInfo.LogMessage("WizSMS", "processSmsKeyStroke()", "KeyCode:" + e.KeyCode + " KeyValue:" + e.KeyValue);

            // Any other key, Shift included, ends the current character and restarts the row
            // position.
            if (timeExpired() || e.KeyCode != lastKeyCode)
            {
                stopWatch.Reset();
                lastIndex = -1;
                WizInfo.LogMessage("WizSMS", "processSmsKeyStroke()", "Key timeout or new keycode, proceeding to next letter");
            }

            lastKeyCode = e.KeyCode;

            switch (keyPressed)
            {
                // Both main-row digits (D0..D9) and keypad digits (NumPad0..NumPad9, taken without their
                // prefix) map to the same row of smsArray.
                case "D0":
                case "0":
                    {
                        index = 0;
                        break;
                    }
                case "D1":
                case "1":
                    {
                        index = 1;
                        break;
                    }
                case "D2":
                case "2":
                    {
                        index = 2;
                        break;
                    }
                case "D3":
                case "3":
                    {
                        index = 3;
                        break;
                    }
                case "D4":
                case "4":
                    {
                        index = 4;
                        break;
                    }
                case "D5":
                case "5":
                    {
                        index = 5;
                        break;
                    }
                case "D6":
                case "6":
                    {
                        index = 6;
                        break;
                    }
                case "D7":
                case "7":
                    {
                        index = 7;
                        break;
                    }
                case "D8":
                case "8":
                    {
                        index = 8;
                        break;
                    }
                case "D9":
                case "9":
                    {
                        index = 9;
                        break;
                    }

                case "ShiftKey":
                    {
                        shiftOn = !shiftOn;
                        break;
                    }
            }

            if (index >= 0)
            {	//numeric keypress
                charactersToAppend = smsArray[index];
                lastIndex++;
                // GetUpperBound(0) is the last index, so row 2 (length 4) wraps from index 3 back
                // to 0.
                if (lastIndex > charactersToAppend.GetUpperBound(0)) lastIndex = 0;
                if (shiftOn)
                {
                    nextChar = Char.ToUpper(charactersToAppend[lastIndex]);
                }
                else
                {
                    nextChar = charactersToAppend[lastIndex];
                }

                // A running stopwatch means the previous press was this digit within the timeout,
                // so its character is swapped. An empty buffer just receives the new one.
                if (stopWatch.IsRunning)
                {
                    if (buffer.Length > 0)
                    {
                        buffer = buffer.Substring(0, buffer.Length - 1) + nextChar;
                    }
                    else
                    {
                        buffer = nextChar.ToString();
                    }
                }
                else
                {  //not currently on time, append character
                    buffer = buffer + nextChar;
                }
                WizInfo.LogMessage("WizSMS", "processSmsKeyStroke()", "Result buffer: " + buffer);

                eventProcessed = true;
                stopWatch.Reset();
                stopWatch.Start();
            }

            // Enter closes the open character, so a repeated digit afterwards appends.
            if (e.KeyCode == Keys.Return)
                stopWatch.Reset();

            return eventProcessed;
        }

        /// <summary>
        /// A stopped stopwatch never counts as expired.
        /// </summary>
        private static bool timeExpired()
        {
            bool timeExpired = false;

            if (stopWatch.IsRunning && stopWatch.ElapsedMilliseconds > keystrokeDelayMilliseconds)
            {
                timeExpired = true;
            }
            return timeExpired;
        }
    }
}
