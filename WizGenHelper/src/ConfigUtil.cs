/*
 * Reads and writes string settings kept as child elements of a root settings element in an XML
 * file. The document is loaded on first use and cached for the life of the instance. A missing or
 * unreadable file yields an empty settings root rather than an error. Reads fall back to a
 * caller-given default, and each set or remove saves the whole document back to the file at once.
 */
using System;
using System.Xml;

namespace WizGenHelper
{
    public class ConfigUtil
    {
        private XmlDocument mSettings = null;
        /// <summary>
        /// Replaced by the constructor argument; the file is not touched until a setting is first
        /// read or written.
        /// </summary>
        private string mSettingsFile = "./Settings.xml";

        public ConfigUtil(string fileName)
        {
            mSettingsFile = fileName;
        }


        private XmlDocument Settings
        {
            get
            {
                // Loads only once, so later edits to the file on disk are not seen by this
                // instance.
                if (mSettings == null)
                {
                    mSettings = new XmlDocument();
                    try
                    {
                        mSettings.Load(mSettingsFile);
                    }
                    catch
                    {
                        mSettings.LoadXml("<settings/>");
                    }

                    if (mSettings.DocumentElement == null)
                        mSettings.LoadXml("<settings><settings/>");
                }
                return mSettings;
            }
        }

        public string ConfigFile
        {
            get { return mSettingsFile; }
        }


        public string CfgGetString(string key, string defaultValue)
        {
            XmlNode node = null;
            string value = defaultValue;
            try
            {
                if (Settings != null)
                {
                    // The key is appended to an XPath, so "db/host" reads <settings><db><host>; an
                    // invalid expression throws and the catch returns the default.
                    node = Settings.SelectSingleNode("/settings/" + key);
                }
                if (node != null)
                    value = node.InnerText;
            }
            catch
            {
                value = defaultValue;
            }
            return value;
        }

        public bool CfgGetBool(string property, bool defaultValue)
        {
            bool result;
            // The default is formatted as "True" or "False" so it parses back when the key is
            // missing; a stored value that is not a bool, such as "yes", also yields the default.
            if (!bool.TryParse(CfgGetString(property, Convert.ToString(defaultValue)), out result))
                result = defaultValue;
            return result;
        }

        public bool CfgSetString(string property, object value)
        {
            bool result = false;
            XmlNode node = null;
            node = Settings.SelectSingleNode("/settings/" + property);
            if (node == null)
            {
                node = Settings.SelectSingleNode("/settings");
                // The property name becomes the element name, so it must be a valid XML name; the
                // new element is appended under the root.
                XmlNode newNode = Settings.CreateNode(XmlNodeType.Element, property, null);
                node.AppendChild(newNode);

                node = Settings.SelectSingleNode("/settings/" + property);
            }
            node.InnerText = value.ToString();
            try
            {
                // If saving fails the method returns false, but the in-memory change stays, so
                // later reads on this instance see the new value.
                XmlTextWriter writer = new XmlTextWriter(mSettingsFile, null);
                writer.Formatting = Formatting.Indented;
                Settings.Save(writer);
                writer.Close();
                result = true;
            }
            catch
            {
            }
            return result;
        }


        public bool CfgRemoveProperty(string property)
        {
            bool result = false;
            XmlNode node = null;

            // Returns false both when the property is absent and when saving fails.
            node = Settings.SelectSingleNode("/settings/" + property);
            if (node != null)
            {
                node.ParentNode.RemoveChild(node);
                try
                {
                    XmlTextWriter writer = new XmlTextWriter(mSettingsFile, null);
                    writer.Formatting = Formatting.Indented;
                    Settings.Save(writer);
                    writer.Close();
                    result = true;
                }
                catch
                {
                }
            }
            return result;
        }
    }
}
