using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.Wizard;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// The setup wizard as the host opens it, driven through its own buttons (under xvfb-run).
	/// </summary>
	[Collection("install")]
	public class WizardTests
	{
		public WizardTests()
		{
			TestInstall.Ensure();
		}

		private static Board NewBoard(string name, params string[] sources)
		{
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values (?, ?, 8, ?)", name, name, new Random().Next(1, 1 << 30));
			int id = Board.GetAllBoards().Max(b => b.BoardID);
			for (int i = 0; i < sources.Length; i++)
				TestInstall.Sql("insert into privitiaBoardSources (board_id, device_source_id, source_type) values (?, ?, ?)", id, i + 1, sources[i]);
			return Board.GetAllBoards().Single(b => b.BoardID == id);
		}

		private static void Pump(Func<bool> until, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(20);
			} while (!until() && DateTime.Now < end);
		}

		private static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		private static WizardPage Page(WizardForm form)
		{
			return Find<Panel>(form, "pagePanel").Controls.Cast<WizardPage>().Single(p => p.Visible);
		}

		/// <summary>Ticks the offered types whose labels are given, then presses Next.</summary>
		private static WizardForm Open(Board board, params string[] types)
		{
			WizardForm form = new WizardForm(board, true);
			form.Show();
			Pump(() => false, 1);
			foreach (CheckBox box in Page(form).Controls.OfType<CheckBox>())
				box.Checked = types.Contains(box.Text);
			form.ClickNext();
			Pump(() => false, 1);
			return form;
		}

		[Fact]
		public void NewDevicePageOffersEveryTypeOfTheBoard()
		{
			Board board = NewBoard("Every Type", "DVB-T", "DVB-C", "DVB-S", "ATSC", "ATSC-MH", "QAM", "Analog Tuner", "Composite1", "FM", "DCR", "DLNA");
			WizardForm form = new WizardForm(board, true);
			form.Show();
			Pump(() => false, 1);
			NewDevicePage page = (NewDevicePage)Page(form);
			List<CheckBox> offered = page.Controls.OfType<CheckBox>().Where(c => c.Visible).ToList();
			offered.ForEach(c => c.Checked = true);

			Assert.Equal(new[] { NewDevicePage.SetupType.SETUP_DVBT, NewDevicePage.SetupType.SETUP_DVBC, NewDevicePage.SetupType.SETUP_DVBS, NewDevicePage.SetupType.SETUP_ATSC,
				NewDevicePage.SetupType.SETUP_ATSC_MH, NewDevicePage.SetupType.SETUP_QAM, NewDevicePage.SetupType.SETUP_ANALOG_TUNER, NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS,
				NewDevicePage.SetupType.SETUP_FM_RADIO, NewDevicePage.SetupType.SETUP_DCR, NewDevicePage.SetupType.SETUP_DLNA }, page.GetSetupTypes().ToArray());
			Assert.True(Board.GetAllBoards().Single(b => b.BoardID == board.BoardID).WizardShown);
			form.Close();
		}

		[Fact]
		public void TerrestrialAndCableFirstPagesStoreTheRegionAndQueueTheScan()
		{
			SystemSettings settings = SystemSettings.GetInstance();
			WizardForm form = Open(NewBoard("T and C", "DVB-T", "DVB-C"), "Digital DVB-T", "Digital DVB-C");
			Assert.IsType<DVBTScanPage1>(Page(form));
			ComboBox country = Find<ComboBox>(form, "comboBoxCountry");
			country.SelectedIndex = country.Items.Count - 1;
			form.ClickNext();
			Assert.IsType<DVBTScanPage2>(Page(form));
			Assert.Equal(country.Text, settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTCountry"));
			Assert.Equal(Find<ComboBox>(form, "comboBoxRegion").Text, settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTRegion"));
			form.Close();
		}
	}
}
