/*
 * Loads extend.xml from a data directory found in the local-machine registry and serves its values
 * by XPath through a shared instance. Results are cached per XPath string. SetSetting changes both
 * the document and the cache, and Save writes the document back to disk. Reload drops the cache
 * and rereads the file.
 */
using System;
using System.Collections;
using MivoLin.Core;
using System.Xml;
using Microsoft.Win32;

namespace MivoLin.MultiMedia
{
    public class ExtendSettings2
    {
        #region StaticAccessors
        private static ExtendSettings2 singleton = new ExtendSettings2();

        #endregion

        private String dataDirectory;

        XmlDocument settingsDocument = new XmlDocument();

        Hashtable settingsCache = new Hashtable();
        
        public ExtendSettings2()
        {
			dataDirectory = "C:\\Users\\Public\\WinTV\\";
			// The key is looked up at its native path first, then under Wow6432Node. If neither
			// exists, the fixed default directory is kept.
			RegistryKey keyMM = Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\Extend", false);
            if (keyMM == null)
            {
                keyMM = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Norrinix\\Extend", false);
            }
            if (keyMM != null)
            {
                dataDirectory = (string)keyMM.GetValue("DataDirectory", "C:\\Users\\Public\\WinTV\\");
                // File names are appended directly to this directory, so a value of D:\Data
                // becomes D:\Data\ and the file read is D:\Data\extend.xml.
                if (!dataDirectory.EndsWith("\\")) dataDirectory += "\\";
                keyMM.Close();
            }
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            settingsDocument.XmlResolver = null;
            settingsDocument.Load(dataDirectory + "extend.xml");
        }

        public void Reload()
        {
            settingsCache.Clear();
            settingsDocument = new XmlDocument();
            settingsDocument.XmlResolver = null;

            settingsDocument.Load(dataDirectory + "extend.xml");


        }

        public static ExtendSettings2 GetInstance()
        {
            return singleton;
        }

        public string GetSetting(string xpath)
        {
            return GetSetting(xpath, "");
        }

        public string GetSetting(string xpath, string defaultValue)
        {
            // The first result for an XPath is cached, including the default when no node matches.
            // A later call with a different default still gets that first value.
            if (settingsCache.Contains(xpath) == true)
            {
                return (string)settingsCache[xpath];
            }
            string result = defaultValue;
            XmlNode settingNode = settingsDocument.SelectSingleNode(xpath);
            if (settingNode != null)
            {
                result = settingNode.InnerText;
            }
            settingsCache[xpath] = result;
            return result;


        }

        public void SetSetting(string xpath, string value)
        {
            XmlNode settingNode = settingsDocument.SelectSingleNode(xpath);
            // When no node matches, only the cache changes. GetSetting then returns the value
            // until Reload, but Save does not store it.
            if (settingNode != null) settingNode.InnerText = value;
            settingsCache[xpath] = value;
        }


        public void Save()
        {
            settingsDocument.Save(dataDirectory + "extend.xml");
        }
    }
}
