/*
 * Holds one process-wide settings object that finds a data directory and an install directory in
 * the registry, loads settings.xml from the data directory, seeding it from a master copy when
 * missing or empty, and answers XPath queries against it. The constructor runs during static
 * initialization and calls Reload, which later resets also go through. GetSetting and SetSetting
 * share a per-XPath string cache; SetSetting also edits the loaded XmlDocument, which Save writes
 * back, swapping files when disk space is low. It also turns the user's geo ID, or a registry
 * override, into a country name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;

namespace MivoLin.Core
{
	public class SystemSettings
	{
		/// <summary>
		/// Built eagerly during type initialization, so a missing master file fails the first use
		/// of the class rather than a later call.
		/// </summary>
		private static SystemSettings singleton = new SystemSettings();

		/// <summary>
		/// Geo ID to country-name table, built on the first GetCountryName call and kept for the
		/// life of the singleton.
		/// </summary>
		private Hashtable countryCodes;
		private XmlDocument settingsDocument = new XmlDocument();
		/// <summary>
		/// Maps each XPath string to the last value read or set for it; it is replaced with an
		/// empty table on each successful Reload so values from an older document are not served.
		/// </summary>
		private Hashtable settingsCache = new Hashtable();
		private string installDirectory = "";
		private string dataDirectory = "";
		/// <summary>
		/// Resolves the data directory first because Reload builds the settings path from it; the
		/// install directory is resolved afterwards and plays no part in loading.
		/// </summary>
		private SystemSettings()
		{
			//Get data directory
			Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", false);
			// When the key is absent, the same key is tried under the Wow6432Node path used for
			// 32-bit registrations on 64-bit Windows.
			if (rkey == null)
			{
				rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Norrinix\\WinTv7", false);
			}
			// If neither key exists the defaults are used, as for missing values.
			dataDirectory = rkey == null ? @"C:\Users\Public\WinTV\" : (string)rkey.GetValue("DataDirectory", @"C:\Users\Public\WinTV\");
			// Only used further down to pick the install subfolder; a value without a backslash
			// leads to the default subfolder.
			string applicationName = rkey == null ? @"wintv7\wintv7.exe" : (string)rkey.GetValue("AppName", @"wintv7\wintv7.exe");

			// Ensures a trailing backslash so file names can be appended directly, e.g. a
			// DataDirectory of D:\Data becomes D:\Data\ and the settings path
			// D:\Data\settings.xml.
			if (!dataDirectory.EndsWith(@"\"))
			{
				dataDirectory = dataDirectory + @"\";
			}
			if (rkey != null) rkey.Close();

			string settingsPath = dataDirectory + @"settings.xml";
			// Seeds settings.xml from the master copy on first run; Reload repeats this check and
			// also replaces a zero-byte file.
			if (!System.IO.File.Exists(settingsPath))
			{
				string sourceFile = dataDirectory + @"settings-master-dont-edit.xml";
				System.IO.File.Copy(sourceFile, settingsPath);
			}
			Reload();

			//Set the installDirectory value
			rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\radio", false);
			if (rkey == null)
			{
				rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Norrinix\\radio", false);
			}
			// An empty or missing TVAppPath means the folder of this assembly is used as is; a set
			// value gets the application's subfolder appended.
			installDirectory = rkey == null ? "" : (string)rkey.GetValue("TVAppPath", "");
			if (installDirectory == "")
			{
				// Takes the full path of the executing assembly's first module and cuts it at the
				// last separator, leaving its containing folder.
				installDirectory = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
				installDirectory = installDirectory.Substring(0, installDirectory.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
				if (!installDirectory.EndsWith(@"\"))
				{
					installDirectory = installDirectory + @"\";
				}
			}
			else
			{
				string subPath = null;
				// Keeps everything up to and including the last backslash of the application name,
				// e.g. app\run.exe gives app\, so with TVAppPath D:\Prog the result is
				// D:\Prog\app\.
				if (applicationName.Contains(@"\"))
				{
					subPath = applicationName.Substring(0, applicationName.LastIndexOf(@"\") + 1);
				}
				// An application name with no folder part falls back to a fixed subfolder name.
				if (subPath == null)
				{
					subPath = "WinTV7" + "\\";
				}
				if (!installDirectory.EndsWith(@"\"))
				{
					installDirectory = installDirectory + @"\";
				}
				installDirectory = installDirectory + subPath;
			}
			if (rkey != null) rkey.Close();
		}

		/// <summary>
		/// Returns the one instance built at type initialization; the constructor is private, so
		/// there is no other instance.
		/// </summary>
		public static SystemSettings GetInstance()
		{
			return SystemSettings.singleton;
		}

		/// <summary>
		/// Rebuilds the document from disk and empties the cache. A zero-length settings.xml is
		/// deleted and replaced by the master copy, and a message is then set at /Settings/Error in
		/// memory and cache only, not saved. Any failure is logged and leaves the document null,
		/// while the cache keeps what it held, since it is only replaced after a successful load.
		/// </summary>
		public void Reload()
		{
			string settingsPath = GetDataDirectory() + @"settings.xml";
			try
			{
				bool recreated = false;
				if (System.IO.File.Exists(settingsPath))
				{
					System.IO.FileInfo configInfo = new System.IO.FileInfo(settingsPath);
					if (configInfo.Length == 0)
					{
						System.IO.File.Delete(settingsPath);
						recreated = true;
					}
				}
				if (!System.IO.File.Exists(settingsPath))
				{
					string sourceFile = GetDataDirectory() + @"Settings-master-dont-edit.xml";
					System.IO.File.Copy(sourceFile, settingsPath);
				}

				settingsDocument = new System.Xml.XmlDocument();
				settingsDocument.Load(settingsPath);
				settingsCache = new System.Collections.Hashtable();
				if (recreated)
				{
					SetSetting("/Settings/Error", "Config.xml was zero bytes long. A new file has been created.");
				}
			}
			catch (System.Exception exc)
			{
				Logger.Error("Unexpected error loading (" + settingsPath + "): " + exc.ToString());
				settingsDocument = null;
			}
		}

		/// <summary>
		/// Returns the live document, not a copy; edits made through it bypass the cache, so values
		/// GetSetting has already cached stay as they were until Reload.
		/// </summary>
		public System.Xml.XmlDocument GetBackingDocument()
		{
			return settingsDocument;
		}

		/// <summary>
		/// Uses an empty string as the default when the node is missing.
		/// </summary>
		public string GetSetting(string xpath)
		{
			return GetSetting(xpath, "");
		}

		/// <summary>
		/// Returns a list of settings.
		/// </summary>
		/// <param name="xpath">XPath which will be DIRECTLY passed to xml.</param>
		/// <returns>A list of XmlNodes</returns>
		public XmlNodeList GetSettings(string xpath)
		{
			//Note that I'm not returning a clone here, since this is a list of xml elements.
			//Choose to throw it away yourself if you append data.
			return settingsDocument.SelectNodes(xpath);
		}

		/// <summary>
		/// Reads the document directly, neither consulting nor updating the cache.
		/// </summary>
		public XmlNode GetSettingNode(string xpath)
		{
			return settingsDocument.SelectSingleNode(xpath);
		}

		public String GetDataDirectory()
		{
			return dataDirectory;
		}

		public String GetInstallDirectory()
		{
			return installDirectory;
		}

		/// <summary>
		/// Same object as GetBackingDocument returns.
		/// </summary>
		public XmlDocument GetDocument()
		{
			return settingsDocument;
		}

		/// <summary>
		/// Deleting settings.xml makes Reload copy the master file back and load it. If the delete
		/// throws, the exception is swallowed and Reload is not reached, so the in-memory settings
		/// stay unchanged.
		/// </summary>
		public void DeleteAndResetToMaster()
		{
			try
			{
				String settingsPath = GetDataDirectory() + @"settings.xml";
				System.IO.File.Delete(settingsPath);
				Reload();
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// A cache hit returns the stored value even when it came from an earlier call's default,
		/// e.g. GetSetting(p, "A") on a missing node caches "A", and GetSetting(p, "B") then
		/// returns "A".
		/// </summary>
		public string GetSetting(string xpath, string defaultValue)
		{
			if (settingsCache.Contains(xpath))
			{
				return (string)settingsCache[xpath];
			}
			String toReturn = defaultValue;

			XmlNode node = settingsDocument.SelectSingleNode(xpath);
			if (node != null)
			{
				// InnerText joins all descendant text, so an element with child elements yields
				// their combined text.
				toReturn = node.InnerText;
			}

			settingsCache[xpath] = toReturn;

			return toReturn;
		}

		/// <summary>
		/// When the XPath matches no node, nothing is added to the document; the value lives only
		/// in the cache, so GetSetting returns it until the next Reload but Save does not write it.
		/// </summary>
		public void SetSetting(string xpath, string value)
		{
			XmlNode node = settingsDocument.SelectSingleNode(xpath);
			if (node != null)
			{
				node.InnerText = value;
			}

			settingsCache[xpath] = value;
		}

		/// <summary>
		/// Writes the whole document to settings.xml in the data directory. Every exception,
		/// including a failed write, is swallowed, so callers get no sign of failure.
		/// </summary>
		public void Save()
		{
			try
			{
				// Write safe when disk space is low - write to a different file and remove/rename both afterwards
				string baseSettingsFile = @"settings.xml";
				string settingsDir = dataDirectory;
				string activeFileName = settingsDir + baseSettingsFile;
				bool normalWrite = true;
				try
				{
					// If the drive cannot be queried, the exception is swallowed and the normal
					// direct write is used.
					System.IO.DriveInfo drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(activeFileName));
					long freespace = drive.AvailableFreeSpace;

					// Below 5,000,000 free bytes, e.g. 3,200,000, the document goes to
					// settings.xml.new first, so a write that fails part way leaves the current
					// file untouched.
					if (freespace < 5000000)
					{
						normalWrite = false;
						Logger.Debug("About save config file. Diskspace is limited: " + freespace + ". Doing safe save");
					}
				}
				catch (System.Exception)
				{
				}

				if (normalWrite)
				{
					settingsDocument.Save(activeFileName);
				}
				else
				{
					// Clears leftovers from an earlier swap, since File.Move fails when its target
					// already exists.
					if (System.IO.File.Exists(activeFileName + ".new"))
					{
						System.IO.File.Delete(activeFileName + ".new");
					}
					settingsDocument.Save(activeFileName + ".new");
					if (System.IO.File.Exists(activeFileName + ".old"))
					{
						System.IO.File.Delete(activeFileName + ".old");
					}
					// Keeps the previous file as settings.xml.old and then moves the new file into
					// place; between the two moves no settings.xml exists.
					System.IO.File.Move(activeFileName, activeFileName + ".old");
					System.IO.File.Move(activeFileName + ".new", activeFileName);
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Returns true when the /Settings/Version text contains "v8." or the /Settings/Skin text
		/// contains the character 8; e.g. a skin named "Default" with a non-matching version gives
		/// false. Both reads go through the cache, and any exception gives false.
		/// </summary>
		public bool IsWinTV8()
		{
			try
			{
				string version = GetSetting("/Settings/Version", "WinTV v8");
				if (version.Contains("v8."))
				{
					return true;
				}

				string skin = GetSetting("/Settings/Skin", "Default");
				if (skin.Contains("8"))
				{
					return true;
				}
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Picks one of two executable names in the install directory depending on IsWinTV8;
		/// GetInstance returns this same object. If that file does not exist, a fixed development
		/// build path is used when present; otherwise the missing path is still returned.
		/// </summary>
		public string GetWinTVExecutable()
		{
			string execpath = GetInstance().GetInstallDirectory() + "WinTV7.exe";

			if (IsWinTV8())
			{
				execpath = GetInstance().GetInstallDirectory() + "WinTV8.exe";
			}

			if (!System.IO.File.Exists(execpath))
			{
				string devPath = @"C:\dev\Norrinix\WinTV7\WinTV7\bin\Debug\WinTV.exe";
				if (System.IO.File.Exists(devPath))
				{
					execpath = devPath;
				}
			}

			return execpath;
		}

		/// <summary>
		/// A non-empty CountryOverride registry value wins and is returned as is, without checking
		/// it against the table; it is read afresh on every call. Otherwise the user's geo ID is
		/// looked up, and an ID not in the table gives "other".
		/// </summary>
		public string GetCountryName()
		{
			/*
			 * Gets the country from the Windows REGIONAL setting
			 */

			if (countryCodes == null)
			{
				// Keys are stored as boxed ints to match the int returned by GetUserGeoID; a
				// lookup with any other numeric type, such as long, would not find them.
				countryCodes = new Hashtable();
				countryCodes[2] = "Antigua and Barbuda";
				countryCodes[3] = "Afghanistan";
				countryCodes[4] = "Algeria";
				countryCodes[5] = "Azerbaijan";
				countryCodes[6] = "Albania";
				countryCodes[7] = "Armenia";
				countryCodes[8] = "Andorra";
				countryCodes[9] = "Angola";
				countryCodes[10] = "American Samoa";
				countryCodes[11] = "Argentina";
				countryCodes[12] = "Australia";
				countryCodes[14] = "Austria";
				countryCodes[17] = "Bahrain";
				countryCodes[18] = "Barbados";
				countryCodes[19] = "Botswana";
				countryCodes[20] = "Bermuda";
				countryCodes[21] = "Belgium";
				countryCodes[22] = "Bahamas, The";
				countryCodes[23] = "Bangladesh";
				countryCodes[24] = "Belize";
				countryCodes[25] = "Bosnia and Herzegovina";
				countryCodes[26] = "Bolivia";
				countryCodes[27] = "Myanmar";
				countryCodes[28] = "Benin";
				countryCodes[29] = "Belarus";
				countryCodes[30] = "Solomon Islands";
				countryCodes[32] = "Brazil";
				countryCodes[34] = "Bhutan";
				countryCodes[35] = "Bulgaria";
				countryCodes[37] = "Brunei";
				countryCodes[38] = "Burundi";
				countryCodes[39] = "Canada";
				countryCodes[40] = "Cambodia";
				countryCodes[41] = "Chad";
				countryCodes[42] = "Sri Lanka";
				countryCodes[43] = "Congo";
				countryCodes[44] = "Congo (DRC)";
				countryCodes[45] = "China";
				countryCodes[46] = "Chile";
				countryCodes[49] = "Cameroon";
				countryCodes[50] = "Comoros";
				countryCodes[51] = "Colombia";
				countryCodes[54] = "Costa Rica";
				countryCodes[55] = "Central African Republic";
				countryCodes[56] = "Cuba";
				countryCodes[57] = "Cape Verde";
				countryCodes[59] = "Cyprus";
				countryCodes[61] = "Denmark";
				countryCodes[62] = "Djibouti";
				countryCodes[63] = "Dominica";
				countryCodes[65] = "Dominican Republic";
				countryCodes[66] = "Ecuador";
				countryCodes[67] = "Egypt";
				countryCodes[68] = "Ireland";
				countryCodes[69] = "Equatorial Guinea";
				countryCodes[70] = "Estonia";
				countryCodes[71] = "Eritrea";
				countryCodes[72] = "El Salvador";
				countryCodes[73] = "Ethiopia";
				countryCodes[75] = "Czech Republic";
				countryCodes[77] = "Finland";
				countryCodes[78] = "Fiji Islands";
				countryCodes[80] = "Micronesia";
				countryCodes[81] = "Faroe Islands";
				countryCodes[84] = "France";
				countryCodes[86] = "Gambia, The";
				countryCodes[87] = "Gabon";
				countryCodes[88] = "Georgia";
				countryCodes[89] = "Ghana";
				countryCodes[90] = "Gibraltar";
				countryCodes[91] = "Grenada";
				countryCodes[93] = "Greenland";
				countryCodes[94] = "Germany";
				countryCodes[98] = "Greece";
				countryCodes[99] = "Guatemala";
				countryCodes[100] = "Guinea";
				countryCodes[101] = "Guyana";
				countryCodes[103] = "Haiti";
				countryCodes[104] = "Hong Kong SAR";
				countryCodes[106] = "Honduras";
				countryCodes[108] = "Croatia";
				countryCodes[109] = "Hungary";
				countryCodes[110] = "Iceland";
				countryCodes[111] = "Indonesia";
				countryCodes[113] = "India";
				countryCodes[114] = "British Indian Ocean Territory";
				countryCodes[116] = "Iran";
				countryCodes[117] = "Israel";
				countryCodes[118] = "Italy";
				countryCodes[119] = "Côte d'Ivoire";
				countryCodes[121] = "Iraq";
				countryCodes[122] = "Japan";
				countryCodes[124] = "Jamaica";
				countryCodes[125] = "Jan Mayen";
				countryCodes[126] = "Jordan";
				countryCodes[127] = "Johnston Atoll";
				countryCodes[129] = "Kenya";
				countryCodes[130] = "Kyrgyzstan";
				countryCodes[131] = "North Korea";
				countryCodes[133] = "Kiribati";
				countryCodes[134] = "Korea";
				countryCodes[136] = "Kuwait";
				countryCodes[137] = "Kazakhstan";
				countryCodes[138] = "Laos";
				countryCodes[139] = "Lebanon";
				countryCodes[140] = "Latvia";
				countryCodes[141] = "Lithuania";
				countryCodes[142] = "Liberia";
				countryCodes[143] = "Slovakia";
				countryCodes[145] = "Liechtenstein";
				countryCodes[146] = "Lesotho";
				countryCodes[147] = "Luxembourg";
				countryCodes[148] = "Libya";
				countryCodes[149] = "Madagascar";
				countryCodes[151] = "Macao SAR";
				countryCodes[152] = "Moldova";
				countryCodes[154] = "Mongolia";
				countryCodes[156] = "Malawi";
				countryCodes[157] = "Mali";
				countryCodes[158] = "Monaco";
				countryCodes[159] = "Morocco";
				countryCodes[160] = "Mauritius";
				countryCodes[162] = "Mauritania";
				countryCodes[163] = "Malta";
				countryCodes[164] = "Oman";
				countryCodes[165] = "Maldives";
				countryCodes[166] = "Mexico";
				countryCodes[167] = "Malaysia";
				countryCodes[168] = "Mozambique";
				countryCodes[173] = "Niger";
				countryCodes[174] = "Vanuatu";
				countryCodes[175] = "Nigeria";
				countryCodes[176] = "Netherlands";
				countryCodes[177] = "Norway";
				countryCodes[178] = "Nepal";
				countryCodes[180] = "Nauru";
				countryCodes[181] = "Suriname";
				countryCodes[182] = "Nicaragua";
				countryCodes[183] = "New Zealand";
				countryCodes[184] = "Palestinian Authority";
				countryCodes[185] = "Paraguay";
				countryCodes[187] = "Peru";
				countryCodes[190] = "Pakistan";
				countryCodes[191] = "Poland";
				countryCodes[192] = "Panama";
				countryCodes[193] = "Portugal";
				countryCodes[194] = "Papua New Guinea";
				countryCodes[195] = "Palau";
				countryCodes[196] = "Guinea-Bissau";
				countryCodes[197] = "Qatar";
				countryCodes[198] = "Reunion";
				countryCodes[199] = "Marshall Islands";
				countryCodes[200] = "Romania";
				countryCodes[201] = "Philippines";
				countryCodes[202] = "Puerto Rico";
				countryCodes[203] = "Russia";
				countryCodes[204] = "Rwanda";
				countryCodes[205] = "Saudi Arabia";
				countryCodes[206] = "St. Pierre and Miquelon";
				countryCodes[207] = "St. Kitts and Nevis";
				countryCodes[208] = "Seychelles";
				countryCodes[209] = "South Africa";
				countryCodes[210] = "Senegal";
				countryCodes[212] = "Slovenia";
				countryCodes[213] = "Sierra Leone";
				countryCodes[214] = "San Marino";
				countryCodes[215] = "Singapore";
				countryCodes[216] = "Somalia";
				countryCodes[217] = "Spain";
				countryCodes[218] = "St. Lucia";
				countryCodes[219] = "Sudan";
				countryCodes[220] = "Svalbard";
				countryCodes[221] = "Sweden";
				countryCodes[222] = "Syria";
				countryCodes[223] = "Switzerland";
				countryCodes[224] = "United Arab Emirates";
				countryCodes[225] = "Trinidad and Tobago";
				countryCodes[227] = "Thailand";
				countryCodes[228] = "Tajikistan";
				countryCodes[231] = "Tonga";
				countryCodes[232] = "Togo";
				countryCodes[233] = "São Tomé and Príncipe";
				countryCodes[234] = "Tunisia";
				countryCodes[235] = "Turkey";
				countryCodes[236] = "Tuvalu";
				countryCodes[237] = "Taiwan";
				countryCodes[238] = "Turkmenistan";
				countryCodes[239] = "Tanzania";
				countryCodes[240] = "Uganda";
				countryCodes[241] = "Ukraine";
				countryCodes[242] = "United Kingdom";
				countryCodes[244] = "United States";
				countryCodes[245] = "Burkina Faso";
				countryCodes[246] = "Uruguay";
				countryCodes[247] = "Uzbekistan";
				countryCodes[248] = "St. Vincent and the Grenadines";
				countryCodes[249] = "Venezuela";
				countryCodes[251] = "Vietnam";
				countryCodes[252] = "Virgin Islands";
				countryCodes[253] = "Vatican City";
				countryCodes[254] = "Namibia";
				countryCodes[258] = "Wake Island";
				countryCodes[259] = "Samoa";
				countryCodes[260] = "Swaziland";
				countryCodes[261] = "Yemen";
				countryCodes[263] = "Zambia";
				countryCodes[264] = "Zimbabwe";
				countryCodes[269] = "Serbia";
				countryCodes[300] = "Anguilla";
				countryCodes[301] = "Antarctica";
				countryCodes[302] = "Aruba";
				countryCodes[303] = "Ascension Island";
				countryCodes[304] = "Ashmore and Cartier Islands";
				countryCodes[305] = "Baker Island";
				countryCodes[306] = "Bouvet Island";
				countryCodes[307] = "Cayman Islands";
				countryCodes[308] = "Channel Islands";
				countryCodes[309] = "Christmas Island";
				countryCodes[310] = "Clipperton Island";
				countryCodes[311] = "Cocos (Keeling) Islands";
				countryCodes[312] = "Cook Islands";
				countryCodes[313] = "Coral Sea Islands";
				countryCodes[314] = "Diego Garcia";
				countryCodes[315] = "Falkland Islands (Islas Malvinas)";
				countryCodes[317] = "French Guiana";
				countryCodes[318] = "French Polynesia";
				countryCodes[319] = "French Southern and Antarctic Lands";
				countryCodes[321] = "Guadeloupe";
				countryCodes[322] = "Guam";
				countryCodes[323] = "Guantanamo Bay";
				countryCodes[324] = "Guernsey";
				countryCodes[325] = "Heard Island and McDonald Islands";
				countryCodes[326] = "Howland Island";
				countryCodes[327] = "Jarvis Island";
				countryCodes[328] = "Jersey";
				countryCodes[329] = "Kingman Reef";
				countryCodes[330] = "Martinique";
				countryCodes[331] = "Mayotte";
				countryCodes[332] = "Montserrat";
				countryCodes[333] = "Netherlands Antilles";
				countryCodes[334] = "New Caledonia";
				countryCodes[335] = "Niue";
				countryCodes[336] = "Norfolk Island";
				countryCodes[337] = "Northern Mariana Islands";
				countryCodes[338] = "Palmyra Atoll";
				countryCodes[339] = "Pitcairn Islands";
				countryCodes[340] = "Rota Island";
				countryCodes[341] = "Saipan";
				countryCodes[342] = "South Georgia and the South Sandwich Islands";
				countryCodes[343] = "St. Helena";
				countryCodes[346] = "Tinian Island";
				countryCodes[347] = "Tokelau";
				countryCodes[348] = "Tristan da Cunha";
				countryCodes[349] = "Turks and Caicos Islands";
				countryCodes[351] = "Virgin Islands, British";
				countryCodes[352] = "Wallis and Futuna";
				countryCodes[15126] = "Isle of Man";
				countryCodes[19618] = "Macedonia, FYROM";
				countryCodes[21242] = "Midway Islands";
				countryCodes[7299303] = "Timor-Leste";
			}

			Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", false);
			if (rkey == null)
			{
				rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Norrinix\\WinTv7", false);
			}
			string countryOverride = rkey == null ? "" : (string)rkey.GetValue("CountryOverride", "");
			if (rkey != null) rkey.Close();

			if (countryOverride != "")
			{
				return countryOverride;
			}

			// The argument is passed as the GeoClass parameter; the result is used only as a key
			// into the table above.
			int CountryCode = GetUserGeoID(16);

			if (countryCodes.ContainsKey(CountryCode))
			{
				return (string)countryCodes[CountryCode];
			}

			return "other";
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetLocaleInfo(
			  int Locale,
			  int LCType,
			  [In()][MarshalAs(UnmanagedType.LPWStr)] String lpLCData,
			  int cchData);

		/// <summary>
		/// Imported from kernel32; returns the current user's geo ID as an int for the given class.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetUserGeoID(int GeoClass);

		const int LOCALE_SENGCOUNTRY = 0x1002;
	}
}
