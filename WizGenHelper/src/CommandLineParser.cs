/*
 * Turns an argument array into a dictionary that maps each token to the words following it up to
 * the next switch. A token counts as a switch when it starts with - or /, except a lone - or /.
 * Lookups try the key as given, then upper case, then lower case, and yield an empty string when
 * none match.
 */
using System;
using System.Collections.Generic;

namespace WizGenHelper
{
    public class CommandLineParser
    {
        /// <summary>
        /// Parsed pairs; a key repeated later on the command line overwrites the earlier value.
        /// </summary>
        Dictionary<string, string> parms = new Dictionary<string, string>();

        public CommandLineParser(string[] args)
        {
            string key = "";
            string value = "";
            // Example: "-out a b -v" gives "-out" → "a b" and "-v" → ""; the first token becomes a
            // key even if it is not a switch, and i jumps past every value word consumed.
            for (int i = 0; i < args.Length; i++)
            {
                key = args[i];
                value = "";
                int j = i + 1;
                if (j < args.Length)
                {
                    if (isKey(args[j]))
                    {
                        value = "";
                    }
                    else
                    {
                        i = j;
                        value = args[j++];
                        while ((j < args.Length) && !isKey(args[j]))
                        {
                            i = j;
                            value = value + " " + args[j++];
                        }
                    }
                }
                parms[key] = value;
            }
        }


        /// <summary>
        /// A lone "-" or "/" is treated as a value word, not a switch.
        /// </summary>
        private bool isKey(string token)
        {
            bool result = true;
            if (token == "-" || token == "/")
                result = false;
            else
            {
                if (!token.StartsWith("-") && !token.StartsWith("/"))
                    result = false;
            }
            return result;
        }

        public bool KeyExists(string key)
        {
            return (DoesKeyExist(key) != "");
        }

        //checks for the exact, upper and lower case forms of a given key
        //returns the actual key value found, "" otherwise
        private string DoesKeyExist(string key)
        {
            string tkey = key; //exact match found
            bool result = parms.ContainsKey(key);
            if (!result)
            {   //maybe it's upper case?
                tkey = key.ToUpper();
                result = parms.ContainsKey(tkey);
            }
            if (!result)
            {   //maybe it's lower case?
                tkey = key.ToLower();
                // A stored key in mixed case, such as "-Out", is found only by an exact match.
                result = parms.ContainsKey(tkey);
            }
            if (!result)
                tkey = ""; //FOUND NONE!
            return tkey;
        }


        public string GetValueForKey(string key)
        {
            string value = "";
            string tkey = DoesKeyExist(key);
            if (tkey != "")
                parms.TryGetValue(tkey, out value);
            return value;
        }

        public Dictionary<string, string> GetParms()
        {
             // Returns the parser's own dictionary, so changes made by the caller affect later
             // lookups.
             return parms;
        }
    }
}
