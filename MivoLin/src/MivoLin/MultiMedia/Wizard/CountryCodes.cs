/*
 * Builds one shared table from country names, as shown in the user's language, to integer dialing
 * codes. The table is filled once, when the static singleton's private constructor runs. It starts
 * with a built-in list and then adds to or overrides it from countries.xml in the data directory,
 * if that file exists. Alongside it, a reverse map from each translated name back to its English
 * name is kept, so that GetUntranslatedCountryName can recover the English name a caller started
 * from.
 */
using System;
using System.Collections.Generic;

using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  public class CountryCodes
  {
    /// <summary>
    /// Translates through LanguageServices and records the translated-to-English pair before
    /// returning, so every name added through this helper can be mapped back later. If two English
    /// names translate to the same text, the pair recorded last wins.
    /// </summary>
    private String GetTranslation(String countryName)
    {
      string name = LanguageServices.GetInstance().GetTranslation(countryName);
      reverseTranslationCountry[name] = countryName;
      return name;
    }

    /// <summary>
    /// Initialising this field runs the private constructor, which is the only place the static
    /// countryCodes table gets filled.
    /// </summary>
    static CountryCodes singleton = new CountryCodes();

    /// <summary>
    /// Keyed by translated name. The field is static, but it is assigned inside the instance
    /// constructor.
    /// </summary>
    static Dictionary<string, int> countryCodes;
    Dictionary<string, string> reverseTranslationCountry = new Dictionary<string, string>();

    private CountryCodes()
    {
      countryCodes = new Dictionary<String, int>();

      LanguageServices langServices = LanguageServices.GetInstance();

      // The dictionary indexer overwrites existing keys, so if two countries translate to the same
      // text, the code assigned later replaces the earlier one.
      countryCodes[GetTranslation("United States")] = 1;
      countryCodes[GetTranslation("Canada")] = 2;
      countryCodes[GetTranslation("South Africa")] = 27;
      countryCodes[GetTranslation("Greece")] = 30;
      countryCodes[GetTranslation("Netherlands")] = 31;
      countryCodes[GetTranslation("Belgium")] = 32;
      countryCodes[GetTranslation("France")] = 33;
      countryCodes[GetTranslation("Spain")] = 34;
      countryCodes[GetTranslation("Hungary")] = 36;
      countryCodes[GetTranslation("Portugal")] = 351;
      countryCodes[GetTranslation("Ireland")] = 353;
      countryCodes[GetTranslation("Finland")] = 358;
      countryCodes[GetTranslation("Italy")] = 39;
      countryCodes[GetTranslation("Romania")] = 40;
      countryCodes[GetTranslation("Switzerland")] = 41;
      countryCodes[GetTranslation("Czech Republic")] = 420;
      countryCodes[GetTranslation("Austria")] = 43;
      countryCodes[GetTranslation("United Kingdom")] = 44;
      countryCodes[GetTranslation("Denmark")] = 45;
      countryCodes[GetTranslation("Sweden")] = 46;
      countryCodes[GetTranslation("Norway")] = 47;
      countryCodes[GetTranslation("Poland")] = 48;
      countryCodes[GetTranslation("Germany")] = 49;
      countryCodes[GetTranslation("Israel")] = 972;
      countryCodes[GetTranslation("Mexico")] = 52;
      countryCodes[GetTranslation("Argentina")] = 54;
      countryCodes[GetTranslation("Brazil")] = 55;
      countryCodes[GetTranslation("Chile")] = 01;
      countryCodes[GetTranslation("Australia")] = 61;
      countryCodes[GetTranslation("Philippines")] = 01;
      countryCodes[GetTranslation("New Zealand")] = 64;
      countryCodes[GetTranslation("Singapore")] = 65;
      countryCodes[GetTranslation("Thailand")] = 66;
      countryCodes[GetTranslation("Russia")] = 07;
      countryCodes[GetTranslation("Japan")] = 81;
      countryCodes[GetTranslation("Korea")] = 01;
      countryCodes[GetTranslation("HongKong")] = 852;
      countryCodes[GetTranslation("Vietnam")] = 84;
      countryCodes[GetTranslation("China")] = 86;
      countryCodes[GetTranslation("Taiwan")] = 01;
      countryCodes[GetTranslation("Turkey")] = 90;
      countryCodes[GetTranslation("India")] = 91;
      countryCodes[GetTranslation("Guatemala")] = 01;

      //load additional countries from XML file if it exists
      String countriesXMLFile = SystemSettings.GetInstance().GetDataDirectory() + "countries.xml";
      // XML entries are read after the built-in list, so an XML country whose translated name
      // matches a built-in one replaces that code. Each /Countries/Country node must carry "name"
      // and "code" attributes.
      if (System.IO.File.Exists(countriesXMLFile))
      {
        Logger.Debug("Loading additional countries from: " + countriesXMLFile);
        // A missing attribute or a non-numeric code throws, which stops the loop. Nodes processed
        // before that point stay in both maps, and the error is only logged.
        try
        {
          System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
          doc.Load(countriesXMLFile);

          foreach (System.Xml.XmlNode node in doc.SelectNodes("/Countries/Country"))
          {
            string countryName = node.Attributes.GetNamedItem("name").InnerText;
            string translatedName = langServices.GetTranslation(countryName);

            reverseTranslationCountry[translatedName] = countryName;
            countryCodes[translatedName] = int.Parse(node.Attributes.GetNamedItem("code").InnerText);

          }
        }
        catch (Exception ex)
        {
          Logger.Error("Unexpected error reading countries: " + ex.ToString());
        }
      }
    }

    public static CountryCodes GetInstance()
    {
      return singleton;
    }

    /// <summary>
    /// Returns the shared dictionary itself rather than a copy, so any change a caller makes is
    /// seen by every user of the singleton.
    /// </summary>
    public Dictionary<string, int> GetCountryCodes()
    {
      return countryCodes;
    }


    public String GetCountryName(int countryCode)
    {
      return "none";
    }

    /// <summary>
    /// Names that were never recorded, including names already in English, are returned unchanged.
    /// For example, a translated name added from the XML file maps back to its "name" attribute.
    /// </summary>
    public string GetUntranslatedCountryName(string countryName)
    {
      if (reverseTranslationCountry.ContainsKey(countryName))
        return reverseTranslationCountry[countryName];

      return countryName;
    }

  }
}
