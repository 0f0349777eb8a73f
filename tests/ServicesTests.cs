using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using MivoLin.Core;
using MivoLin.MultiMedia;
using Xunit;

namespace MivoLin.Tests
{
	[Collection("install")]
	public class ServicesTests
	{
		public ServicesTests()
		{
			TestInstall.Ensure();
		}

		private static LanguageServices Language(string language, string saveUntranslated)
		{
			SystemSettings.GetInstance().SetSetting("/Settings/Language", language);
			SystemSettings.GetInstance().SetSetting("/Settings/LogTranslations", saveUntranslated);
			SystemSettings.GetInstance().SetSetting("/Settings/SaveUnTranslatedStrings", saveUntranslated);
			LanguageServices.Reload();
			return LanguageServices.GetInstance();
		}

		[Fact]
		public void LanguageFileTranslatesTheWizardAndSavesAndLogsUnknownStrings()
		{
			try
			{
				LanguageServices languages = Language("de", "true");
				Assert.Equal("Weiter ->", languages.GetTranslation("Next ->"));
				Assert.Equal("Abbrechen", languages.GetTranslation("Cancel"));
				Assert.Equal("Say \"hi\" & go", languages.GetTranslation("Say \"hi\" & go"));

				XmlDocument saved = new XmlDocument();
				saved.Load(TestInstall.DataDirectory + "languages/de.xml");
				Assert.Equal("Say \"hi\" & go", saved.DocumentElement.LastChild.Attributes["translated"].Value);
				using (StreamReader log = new StreamReader(new FileStream(TestInstall.DataDirectory + "languages/translations.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					Assert.Contains("original=\"Cancel\" translated=\"Abbrechen\"", log.ReadToEnd());
			}
			finally
			{
				Language("none", "false");
			}
		}

		[Fact]
		public void AutoLanguagePicksTheFileOfTheUsersCountry()
		{
			RegistryKey international = Registry.CurrentUser.CreateSubKey(@"Control Panel\International");
			object before = international.GetValue("LocaleName");
			try
			{
				international.SetValue("LocaleName", "de-AT");
				Assert.Equal("Österreich", Language("auto", "false").GetTranslation("Austria"));
				international.SetValue("LocaleName", "fr-FR");
				Assert.Equal("Austria", Language("auto", "false").GetTranslation("Austria"));
			}
			finally
			{
				if (before == null)
					international.DeleteValue("LocaleName");
				else
					international.SetValue("LocaleName", before);
				international.Close();
				Language("none", "false");
			}
		}

		private class Listener : EventManager.IEventCommandListener, EventManager.IEventNotificationListerner
		{
			public readonly List<string> Heard = new List<string>();
			public bool Claims;

			public bool HandleCommand(string command, object args)
			{
				Heard.Add(command + " " + args);
				return Claims;
			}

			public void Notify(string eventName, object args)
			{
				if (Claims)
					throw new InvalidOperationException("listener fails");
				Heard.Add(eventName + " " + args);
			}
		}

		[Fact]
		public void EventManagerHandsCommandsToTheFirstClaimerAndNoticesToAll()
		{
			EventManager events = EventManager.GetInstance();
			Listener passes = new Listener(), claims = new Listener { Claims = true }, never = new Listener();
			foreach (Listener listener in new[] { passes, claims, never })
			{
				events.AddCommandListener(listener);
				events.AddNotifyListener(listener);
			}
			try
			{
				Assert.True(events.HandleCommand("Record", 7));
				events.Notify("ChannelChanged", 5);
				Assert.Equal(new[] { "Record 7", "ChannelChanged 5" }, passes.Heard);
				Assert.Equal(new[] { "Record 7" }, claims.Heard);
				Assert.Equal(new[] { "ChannelChanged 5" }, never.Heard);
			}
			finally
			{
				foreach (Listener listener in new[] { passes, claims, never })
				{
					events.RemoveCommandListener(listener);
					events.RemoveNotifyListener(listener);
				}
			}
			Assert.False(events.HandleCommand("Record", 7));
		}

		[Fact]
		public void ExtendSettingsAreReadFromAndSavedToExtendXml()
		{
			ExtendSettings2 extend = ExtendSettings2.GetInstance();
			string file = TestInstall.DataDirectory + "extend.xml";
			string shipped = File.ReadAllText(file);
			try
			{
				File.WriteAllText(file, "<Settings><Streaming><Port>8081</Port></Streaming></Settings>");
				extend.Reload();
				Assert.Equal("8081", extend.GetSetting("/Settings/Streaming/Port"));
				Assert.Equal("none", extend.GetSetting("/Settings/Streaming/Profile", "none"));
				extend.SetSetting("/Settings/Streaming/Port", "9000");
				extend.Save();
				Assert.Contains("<Port>9000</Port>", File.ReadAllText(file));
			}
			finally
			{
				File.WriteAllText(file, shipped);
				extend.Reload();
			}
		}
	}
}
