/*
 * Translates interface strings by looking them up in a per-language XML file chosen from system
 * settings, and caches each result. The constructor picks the file, possibly detecting the
 * language from the current user's Windows locale. It also sets up optional logging of looked-up
 * strings and optional saving of missing ones. GetTranslation serves lookups against the loaded
 * document. The static Reload closes the log and builds a fresh instance so that later GetInstance
 * calls see changed settings.
 */
using MivoLin.Core;
using System;
using System.Collections;
using System.Xml;
using Microsoft.Win32;
using System.IO;
namespace MivoLin.MultiMedia
{
	public class LanguageServices
	{
		#region SingletonInform
        static LanguageServices singleton = new LanguageServices();
		public static LanguageServices GetInstance()
		{
			return singleton;
		}
        /// <summary>
        /// Instances fetched before Reload keep working, but their log writer is closed and
        /// cleared.
        /// </summary>
        public static void Reload()
        {
            if ((singleton != null)&&(singleton.writer != null))
            {
                singleton.writer.Close();
                singleton.writer = null;
            }
            singleton = new LanguageServices();
        }
		#endregion

		Hashtable translationCache = new Hashtable();
        string translationFile = "";
        XmlDocument translationDocument;
        StreamWriter writer = null;
 

		private LanguageServices()
		{
            MivoLin.Core.SystemSettings settings = MivoLin.Core.SystemSettings.GetInstance();
            string language = null;
            string country = null;
            // With Language set to auto, the user's locale is mapped to a language name through
            // languages\auto.xml. Any failure is logged and leaves language null.
            if (settings.GetSetting("/Settings/Language", "none").ToLower() == "auto")
            {
                try
                {
                    string autoXmlFile = settings.GetDataDirectory() + "languages\\auto.xml";
                    if (File.Exists(autoXmlFile))
                    {
                        XmlDocument auto = new XmlDocument();
                        auto.XmlResolver = null;
                        auto.Load(autoXmlFile);

                        country = null;

                        RegistryKey WindowsInternational = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\User Profile");
                        if (WindowsInternational != null)
                        {
                            // The first entry of the user's preferred-language list is used. When
                            // that list is absent, the LocaleName value is used instead, or none
                            // if that is absent too.
                            string[] windowsLanguages = (string[])WindowsInternational.GetValue("Languages");
                            if (windowsLanguages != null && windowsLanguages.Length > 0)
                            {
                                country = windowsLanguages[0];
                            }
                            WindowsInternational.Close();
                        }

                        if (country == null)
                        {
                            WindowsInternational = Registry.CurrentUser.OpenSubKey(@"Control Panel\International");
                            if (WindowsInternational != null)
                            {
                                country = (string)WindowsInternational.GetValue("LocaleName", "none");
                                WindowsInternational.Close();
                            }
                        }
                        // Expects Country elements whose code attribute is the locale and whose
                        // lang attribute names a translation file. For example, lang="de.xml"
                        // gives language de.
                        XmlNode autoNode = auto.SelectSingleNode("/Languages/Country[@code=\"" + country + "\"]");
                        if (autoNode != null)
                        {
                            string lang = autoNode.Attributes["lang"].InnerText;
                            language = lang.Replace(".xml", "");
                        }
                    }


                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error handling language=auto: " + ex.ToString());
                }
            }

            // The setting's own value names the file first, so auto gives languages\auto.xml and
            // the default none gives languages\none.xml.
            translationFile = settings.GetDataDirectory() + "languages\\" + settings.GetSetting("/Settings/Language", "none") + ".xml";

            // The detected language replaces that name when the named file is missing or is
            // auto.xml. If no language was detected, the name is kept.
            if ((!File.Exists(translationFile))|| (translationFile.ToLower().EndsWith("auto.xml")))
            {
                if (language != null) translationFile = settings.GetDataDirectory() + "languages\\" + language + ".xml";
            }
            if (File.Exists(translationFile))
            {
                try
                {
                    translationDocument = new XmlDocument();
                    translationDocument.XmlResolver = null;
                    translationDocument.Load(translationFile);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error loading translations file: " + ex.ToString());
                    translationDocument = null;
                }
            }
            else
            {
                // A missing none.xml just means translation is off, so it is not reported. No
                // missing file is reported inside a process named devenv.
                if ((!translationFile.EndsWith("none.xml"))&&(System.Diagnostics.Process.GetCurrentProcess().ProcessName != "devenv"))
                {
                    Logger.Debug("Translation file doesnt exist: " + translationFile);
                }
            }
            if (settings.GetSetting("/Settings/LogTranslations", "false") == "true")
            {
                try
                {
                    // CreateText overwrites any earlier log. If the file cannot be created,
                    // logging stays off.
                    writer = File.CreateText(settings.GetDataDirectory() + "languages\\translations.txt");
                }
                catch (Exception) { }
            }
            saveUnTranslatedStrings = false;
            if (settings.GetSetting("/Settings/SaveUnTranslatedStrings", "false") == "true")
            {
                saveUnTranslatedStrings = true;
            }
        }

        bool saveUnTranslatedStrings = false;

		public string GetTranslation(string text)
		{
			// Without a document, the text is returned unchanged. Here the cache only makes sure
			// each distinct non-empty string is logged once.
			if (translationDocument == null)
			{
                if ((writer != null)&&(translationCache.Contains(text) == false)&&(text != ""))
                {
                    translationCache[text] = text;
                    writer.WriteLine("  <Translation original=\"" + text + "\" translated=\"" + text + "\"/>");
                    writer.Flush();
                }
				return text;
			}

			// Cached results include strings that have no translation. So each string is looked
			// up, logged and saved at most once per instance.
			if (translationCache.Contains(text) == true)
			{
				return (string)translationCache[text];
			}

			string translatedText = text;

            string xpath = "/Translations/Translation[@original=\"" + text + "\"]";
            if (text.Contains("\""))
            {
                // For text containing a quote, the quotes are joined in with concat. For example,
                // Say "hi" is matched as concat("Say ", '"', "hi", '"', "", "").
                xpath = "/Translations/Translation[@original=concat(\"" + text.Replace("\"", "\", '\"', \"") + "\", \"\")]";
            }

            XmlNode resultNode = translationDocument.SelectSingleNode(xpath);
			if (resultNode != null)
			{
				translatedText = resultNode.Attributes.GetNamedItem("translated").InnerText;
			}
            else
            {
                // Each new miss is appended to the root as an entry that maps the text to itself,
                // and the whole file is rewritten at once.
                if (saveUnTranslatedStrings)
                {
                    XmlDocumentFragment myDocFrag = translationDocument.CreateDocumentFragment();
                    // Ampersands are escaped before quotes so the &amp; of an escaped quote is not
                    // escaped a second time.
                    string newEntry = text.Replace("&", "&amp;");
                    newEntry = newEntry.Replace("\"", "&quot;");
                    // The text must be escaped because InnerXml parses the string as markup. A raw
                    // quote or angle bracket would end the attribute or start a tag.
                    newEntry = newEntry.Replace("<", "&lt;").Replace(">", "&gt;");
                    myDocFrag.InnerXml = "<Translation original=\"" + newEntry + "\" translated=\"" + newEntry + "\"/>";
                    XmlNode myRoot = translationDocument.DocumentElement;
                    myRoot.InsertAfter(myDocFrag, myRoot.LastChild);
                    translationDocument.Save(translationFile);
                }
            }
            // The first lookup of each string is logged with its result, in the same Translation
            // element form that the translation files use.
            if (writer != null)
            {
                writer.WriteLine("  <Translation original=\"" + text + "\" translated=\"" + translatedText + "\"/>");
                writer.Flush();
            }

			translationCache[text] = translatedText;
			return translatedText;
		}
	}
}
