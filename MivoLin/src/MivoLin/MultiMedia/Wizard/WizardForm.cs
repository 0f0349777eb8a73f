/*
 * Runs a multi-step device setup dialog that shows one WizardPage at a time inside pagePanel and
 * walks an ordered page list. Pressing Next validates the current page and lets it advance. When
 * the list runs out, the form either queues the first page for the next setup type chosen on the
 * NewDevicePage or appends a CompletedDevicePage, and stepping past the last page closes the form.
 * Pages steer the form through public calls such as AddPage, SetLowerStatus, the button show and
 * enable methods, and DoNext. pageIndex and setupTypes are the shared state that every navigation
 * step reads and rewrites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    public partial class WizardForm : Form
    {
        #region variables
        /// <summary>
        /// Ordered page sequence. Pages after the current one can be replaced by AddPage or rebuilt
        /// by DoNext.
        /// </summary>
        List<WizardPage>pages=new List<WizardPage>();
        private Board board;
        private LanguageServices languageServices;
        /// <summary>
        /// Index of the page being shown. DoNext briefly rewinds it to 0 just before showing index
        /// 1.
        /// </summary>
        private int pageIndex=0;

        /// <summary>
        /// Passed unchanged to the CompletedDevicePage that is appended when no setup types remain.
        /// </summary>
        private bool lastNewDevice;

        /// <summary>
        /// Setup types picked on the NewDevicePage that still await their pages;
        /// AddCorrectStartPage consumes the first one per call. It stays null until a NewDevicePage
        /// passes through DoNext.
        /// </summary>
        private List<NewDevicePage.SetupType> setupTypes;

        #endregion
        public WizardForm(Board board, bool lastNewDevice)
        {
            this.board = board;
            this.lastNewDevice = lastNewDevice;
            languageServices = LanguageServices.GetInstance();
            // The wizard always starts on a NewDevicePage, and its Next step decides which setup
            // pages follow.
            pages.Add(new NewDevicePage(board));

            InitializeComponent();

            // Showing index 0 adds the page to pagePanel and hides Back, because it is a
            // NewDevicePage.
            SetActivePage(0);
            SetLowerStatus("");
        }

        public void SetActivePage(int pageIndex)
        {
            // An index outside the list ends the wizard. DoNext relies on this, so Next on the
            // final page closes the form.
            if (pageIndex < 0 || pageIndex >= pages.Count)
            {
                Close();
                return;
            }
            this.pageIndex = pageIndex;
            WizardPage newPage = pages[pageIndex];
            SetActivePage(newPage);

            // Differing back navigation requirements.  Neither scenario benefits from the backwards navigation, but
            // it should not be the first thing a user sees.
            if (newPage is NewDevicePage)
            {
                HideBackButton();
            }
            else
            {
                ShowBackButton();
            }
        }

        private void SetActivePage(WizardPage newPage)
        {
            // Pages are added to pagePanel on first display and this form never removes them, so
            // pages dropped from the list stay there, hidden.
            if (!pagePanel.Controls.Contains(newPage))
            {
                pagePanel.Controls.Add(newPage);
            }
            // The page's name is used as a translation key for the heading.
            labelPageName.Text = languageServices.GetTranslation(newPage.GetPageName());

            newPage.Visible = true;
            // This loop casts every control in pagePanel to WizardPage, so pagePanel must hold
            // only pages.
            foreach (WizardPage page in pagePanel.Controls)
            {
                if (page!=newPage)
                {
                    page.Visible = false;
                }
            }
        }

        /// <summary>
        /// Puts page right after the current one and drops every page beyond it, so it becomes the
        /// next and last step. Example: pages A,B,C,D with pageIndex 1 become A,B,page,C,D after
        /// the insert; C and D are then removed at index 3, leaving A,B,page.
        /// </summary>
        public void AddPage(WizardPage page)
        {
            pages.Insert(pageIndex+1, page);
            if (pages.Count>pageIndex+2)
            {
                while (pages.Count>(pageIndex+2))
                {
                    pages.RemoveAt(pageIndex+2); 
                }
            }
        }

        private void WizardForm_Load(object sender, EventArgs e)
        {
            LanguageServices languageServices = LanguageServices.GetInstance();
            // The designer captions serve as translation keys, so they are replaced once when the
            // form loads.
            this.Text = languageServices.GetTranslation(this.Text);
            buttonCancel.Text = languageServices.GetTranslation(buttonCancel.Text);
            buttonNext.Text = languageServices.GetTranslation(buttonNext.Text);
            buttonBack.Text = languageServices.GetTranslation(buttonBack.Text);
            buttonStop.Text = languageServices.GetTranslation(buttonStop.Text);

            SystemSettings settings = SystemSettings.GetInstance();
            // The skin folder is the data directory plus "skin\" and the configured skin name,
            // with a trailing backslash ensured. A jpg background is preferred, and a png is tried
            // only when no jpg exists.
            string skinDir = settings.GetDataDirectory() + "skin\\" + settings.GetSetting("/Settings/Skin");
            if (!skinDir.EndsWith("\\"))
                skinDir += "\\";
            string backgroundImage = skinDir + "wizard-panel.jpg";
            if (!File.Exists(backgroundImage))
            {
                backgroundImage = skinDir + "wizard-panel.png";
            }
            // If neither file exists, the image from the form's resources stays in place.
            if (File.Exists(backgroundImage))
            {
                panel1.BackgroundImage = Image.FromFile(backgroundImage);
                panel1.Refresh();
            }
            // Showing the form is recorded on the board and saved at once, before any page is
            // completed.
            board.WizardShown = true;
            this.board.Save();
        }

        public void SetLowerStatus(string status)
        {
            labelLowerStatus.Text = status;
        }

        /// <summary>
        /// Next and Back are always enabled or disabled together, so a page that blocks Next also
        /// blocks going back.
        /// </summary>
        public void EnableNextButton()
        {
            buttonNext.Enabled = true;
            buttonBack.Enabled = true;
        }

        public void DisableNextButton()
        {
            buttonNext.Enabled = false;
            buttonBack.Enabled = false;
        }

        public void SetWaitCursor()
        {
            Cursor = Cursors.WaitCursor;
        }

        public void SetNormalCursor()
        {
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Replaces the whole sequence with a single page and shows it. Back visibility then
        /// follows SetActivePage's rule for that page.
        /// </summary>
        public void SetPage(WizardPage page)
        {
            pages.Clear();
            pages.Add(page);
            pageIndex = 0;
            SetActivePage(pageIndex);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // LeavePage runs here. buttonCancel carries DialogResult.Cancel and is the form's
            // CancelButton, so a modally shown form then closes and OnClosing calls LeavePage on
            // the same page again.
            WizardPage page = pages[pageIndex];
            page.LeavePage();
        }

        public void ShowStopButton()
        {
            // Stop and Back occupy the same spot on the form, so Back is hidden before Stop is
            // shown.
            HideBackButton();

            buttonStop.Visible = true;
        }

        public void HideStopButton()
        {
            buttonStop.Visible = false;

            // Do not show back button, is now only shown if class does not derive from
            // NewDevicePage.  According to requirements, wizard can no longer backup
            // after choosing new device config.
        }

        public void ShowBackButton()
        {
            buttonBack.Visible = true;
        }

        public void HideBackButton()
        {
            buttonBack.Visible = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // pageIndex still points at the last shown page here, because SetActivePage closes the
            // form before updating it for an out-of-range index. The current page gets LeavePage
            // however the form is closed.
            if (pageIndex < pages.Count)
            {
                WizardPage page = pages[pageIndex];
                page.LeavePage();
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // Stopping a scan hands control back to the page and puts Back in place of Stop.
            WizardPage page = pages[pageIndex];
            page.StopScan();
            buttonStop.Visible = false;
            ShowBackButton();
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            WizardPage page = pages[pageIndex];
            // The page is always left first. On index 0 it is left but stays shown.
            page.LeavePage();

            if (pageIndex > 0)
            {
                SetActivePage(pageIndex - 1);
            }
        }

        /// <summary>
        /// Appends the first scan page for the head of setupTypes and removes that type, so each
        /// call handles at most one setup type. Example: with DVB-T then QAM queued, the first call
        /// adds DVBTScanPage1 and leaves only QAM. An empty list adds nothing.
        /// </summary>
        private void AddCorrectStartPage()
        {
            Logger.Debug("Adding wizard setup pages");
            if (setupTypes.Count > 0)
            {
                NewDevicePage.SetupType setupType = setupTypes[0];
                if (setupType == NewDevicePage.SetupType.SETUP_ATSC)
                {
                    Logger.Debug("- adding ATSC");
                    pages.Add(new ATSCScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ATSC);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ATSC_MH)
                {
                    Logger.Debug("- adding ATSC-MH");
                    pages.Add(new ATSCMHScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ATSC_MH);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_QAM)
                {
                    Logger.Debug("- adding QAM");
                    pages.Add(new QAMScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_QAM);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_DVBT)
                {
                    Logger.Debug("- adding DVB-T");
                    pages.Add(new DVBTScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_DVBT);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_DVBC)
                {
                    Logger.Debug("- adding DVB-C");
                    pages.Add(new DVBCScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_DVBC);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_TUNER)
                {
                    Logger.Debug("- adding ANALOG");
                    pages.Add(new AnalogTunerPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_TUNER);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_STB)
                {
                    Logger.Debug("- adding ANALOG-STB");
                    pages.Add(new AnalogSTBPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_STB);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_STB_HDPVR)
                {
                    Logger.Debug("- adding HDPVR");
                    pages.Add(new AnalogHDPVRSTBPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_STB_HDPVR);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS)
                {
                    Logger.Debug("- adding ANALOG-EXTERNALS");
                    pages.Add(new AnalogExternalInputsPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS_HDPVR)
                {
                    Logger.Debug("- adding HDPVR-EXTERNALS");
                    pages.Add(new AnalogHDPVRExternalInputsPage1(board, false));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS_HDPVR);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS_HDPVR_PC)
                {
					Logger.Debug("- adding HDPVR-EXTERNALS-PC");
                    pages.Add(new AnalogHDPVRExternalInputsPage1(board, true));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS_HDPVR_PC);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_FM_RADIO)
                {
					Logger.Debug("- adding FM");
                    pages.Add(new AnalogFMPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_FM_RADIO);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_DVBS)
                {
					Logger.Debug("- adding DVB-S");
                    pages.Add(new DVBSScanPage1(board));
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_DVBS);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_DCR)
                {
					Logger.Debug("- adding DCR");
                    // When the IEIT setting reads "true", DCR setup starts on the zip code page
                    // instead of DCRScanPage1.
                    string temp = SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false");
                    if (temp.Equals("true"))
                    {
                        pages.Add(new AnalogSTBPageZipCode(board, 0, 0, 0, false, false, 0, 0));
                    }
                    else
                    {
                    pages.Add(new DCRScanPage1(board, true, null));
                    }
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_DCR);
                }
                else if (setupType == NewDevicePage.SetupType.SETUP_DLNA)
                {
					Logger.Debug("- adding DLNA");
					// DLNA setup picks its first page from channels.cache in the data directory.
					// With no cache it starts on DLNAActivatePage. With a cache it starts on the
					// zip code page when EnableGraceNote is "true", and on DLNAScanPage1
					// otherwise.
					string cacheFile = SystemSettings.GetInstance().GetDataDirectory() + "channels.cache";
					if (File.Exists(cacheFile))
                    {
						if (SystemSettings.GetInstance().GetSetting("/Settings/EnableGraceNote", "false").Equals("true"))
						{
							pages.Add(new AnalogSTBPageZipCode(board, 0, 0, 0, false, false, 0, 0));
						}
						else
						{					
						Logger.Debug("Channels.cache exists");
                        pages.Add(new DLNAScanPage1(board, true, null));
					}
					}
					else
					{
						Logger.Debug("Channels.cache does not exist");
                        pages.Add(new DLNAActivatePage(board, true, null));
					}
                    setupTypes.Remove(NewDevicePage.SetupType.SETUP_DLNA);
                }
            }
        }
        /// <summary>
        /// Lets other code trigger the same path as a Next click.
        /// </summary>
        public void ClickNext()
        {
            buttonNext_Click(null, null);
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
			WizardPage page = pages[pageIndex];
			// When the page needs asynchronous validation, the click does nothing more in this
			// form. Moving on then happens only through a direct DoNext call.
			if (!page.NeedsAsyncValidate())
			{
				DoNext();
			}
        }

		/// <summary>
		/// Advances one step. Trace with DVB-T and QAM chosen: on the NewDevicePage the list
		/// becomes NewDevicePage, DVBTScanPage1 and index 1 is shown. When the DVB-T pages run out,
		/// the list is cut back to the NewDevicePage, QAMScanPage1 is appended and index 1 is shown
		/// again. When QAM runs out, a CompletedDevicePage is appended. Next on that page asks for
		/// an index past the end, which closes the form.
		/// </summary>
		public void DoNext()
		{
			WizardPage page = pages[pageIndex];
			// A page that fails Validate keeps the wizard where it is, and nothing below runs.
			if (!page.Validate())
			{
				return;
			}
			SetLowerStatus("");
			// Leaving the NewDevicePage discards any pages built by an earlier pass and restarts
			// from the freshly chosen setup types.
			if (page is NewDevicePage)
			{
				pages.Clear();
                pages.Add(page);
                pageIndex = 0;
                setupTypes = ((NewDevicePage)page).GetSetupTypes();
                AddCorrectStartPage();
			}

            // Any pages added through AddPage during NextPage are counted by the end-of-list check
            // below, because that check runs afterwards.
            page.NextPage();
            page.LeavePage();
            buttonStop.Visible = false;
            // Reaching the end of the list on any page but a CompletedDevicePage means the current
            // setup type is finished. This branch needs setupTypes to have been set by an earlier
            // NewDevicePage pass.
            if (pageIndex + 1 >= pages.Count && !(page is CompletedDevicePage))
            {
                if (setupTypes.Count > 0)
                {
                    // clear pages, leave first page
                    while (pages.Count > 1)
                    {
                        pages.RemoveAt(1);
                    }
                    AddCorrectStartPage();
                    // Rewinding to 0 makes the SetActivePage(pageIndex + 1) below show the newly
                    // added start page at index 1.
                    pageIndex = 0;
                }
                else
                {
                    pages.Add(new CompletedDevicePage(board, lastNewDevice)); 
                }
            }


            SetActivePage(pageIndex + 1);
		}

        private void labelPageName_Click(object sender, EventArgs e)
        {

        }

        private void timer1_Tick(object sender, EventArgs e)
        {

        }
    }

}
