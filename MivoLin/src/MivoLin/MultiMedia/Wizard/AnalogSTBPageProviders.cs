/*
 * Lets the user pick a channel-lineup provider for a zip code, then sends the wizard to the scan
 * or channel page that fits the device. The constructor stores the tuning parameters handed in by
 * the previous page. The Load handler fills the combo box from one of three lookup services,
 * chosen by settings. NextPage reads the provider ID from the selected item and passes it on with
 * those parameters unchanged. A failed lookup clears okToProceed, which makes NextPage a no-op,
 * and switches the wizard back to NewDevicePage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using MivoLin.MultiMedia.EPG;

namespace MivoLin.MultiMedia.Wizard
{
    public class AnalogSTBPageProviders : WizardPage
    {
        /// <summary>
        /// zipCode drives the provider lookup in the Load handler; the remaining fields are
        /// forwarded unchanged to AnalogSTBPageChannels.
        /// </summary>
        int zipCode = 0;
        int countryCode = 0;
        int source = 0;
        int fixedChannel = 0;
        int audioSource = 0;
        bool useBlaster = false;
        bool hdpvrMode = false;
        int inputInstance = 0;
        /// <summary>
        /// Read only by GetPageName: when set to a non-null list it selects the ATSC title, unless
        /// an earlier check in that method already matched.
        /// </summary>
        public System.Collections.Generic.List<int> atscRfList;
        
        private System.Collections.Generic.List<MivoLin.Core.Channel> allChannels = new System.Collections.Generic.List<MivoLin.Core.Channel>();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxProviders;
        /// <summary>
        /// Starts true and is cleared by either catch in the Load handler; NextPage checks it, so a
        /// page whose lookup failed never adds a next page.
        /// </summary>
        bool okToProceed = true;

        public AnalogSTBPageProviders(MivoLin.Core.Board board, int zipCode, int countryCode, int source, int fixedChannel, bool useBlaster, bool hdpvrMode, int audioSource, int inputInstance)
            : base(board)
        {
            this.zipCode = zipCode;
            this.source = source;
            this.fixedChannel = fixedChannel;
            this.countryCode = countryCode;
            this.useBlaster = useBlaster;
            this.audioSource = audioSource;
            this.hdpvrMode = hdpvrMode;
            this.inputInstance = inputInstance;
            InitializeComponent();
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: hdpvrMode beats the DCR and DLNA
        /// name checks, which beat atscRfList, e.g. an HD-PVR board whose FriendlyName contains DCR
        /// still gets the HD-PVR title.
        /// </summary>
        public override string GetPageName()
        {
            if (hdpvrMode == true)
            {
                return "HD-PVR STB Setup";
            }
            if (board.FriendlyName.Contains("DCR"))
            {
                return "Digital Cable Setup";
            }
            if (board.FriendlyName.Contains("DLNA"))
            {
                return "Digital Cable Setup";
            }
            if (atscRfList != null)
            {
                return "ATSC Digital Scan";
            }
            return "Analog STB Setup";
        }

        /// <summary>
        /// The combo box is filled from exactly one source: an IEIT setting equal to "true" takes
        /// precedence over an EPGSystem setting of "viaway" (compared case-insensitively), and any
        /// other combination uses DataService.
        /// </summary>
        private void AnalogSTBPage2_Load(object sender, EventArgs e)
        {
            // The wait cursor covers the network lookup and is reset at the end whether or not a
            // catch ran, since neither catch rethrows.
            Cursor = Cursors.WaitCursor;
            RecursivelyTranslate(this);

            try
            {
                if (MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false") == "true")
                {
                    foreach (GraceNoteProvider provider in GraceNoteHelper.GetInstance().GetProviders(zipCode.ToString()))
                    {
                        comboBoxProviders.Items.Add(provider);
                    }
                }
                else if (MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/EPGSystem", "default").ToLower() == "viaway")
                {
                    string reason = "";
                    foreach (EPGLineup line in ViawayHelper.GetInstance().GetLineupsForZipcode(zipCode.ToString(),out reason ))
                    {
                        comboBoxProviders.Items.Add(line);
                    }
                }
                else
                {
                    //get providers
                    DataService myService = new DataService();
                    string applicationID;
                    applicationID = "YOUR_APPLICATION_ID";
                    // The zip is held as an int, so leading zeros are lost; padding restores them,
                    // e.g. 01234 stored as 1234 is sent as "01234".
                    string postalcode = zipCode.ToString().PadLeft(5, '0');
                    ProviderCollection providers = myService.RequestProvidersZip(applicationID, postalcode);

                    // For boards whose Description contains DCR, only providers whose ServiceType
                    // is digital_cable are listed; for every other board all providers are listed.
                    foreach (ProviderInfo providerInfo in providers.Provider)
                    {
                        if (board.Description.Contains("DCR"))
                        {
                            if (providerInfo.ServiceType == "digital_cable")
                                comboBoxProviders.Items.Add(new ProviderItem(providerInfo));
                        }
                        else
                            comboBoxProviders.Items.Add(new ProviderItem(providerInfo));
                    }
                }
                // Preselects the first entry so NextPage has an item; with no results nothing is
                // selected and NextPage does nothing.
                if (comboBoxProviders.Items.Count > 0)
                    comboBoxProviders.SelectedIndex = 0;
            }
            catch (WebException ex)
            {
                // Network failures get a fixed message; this catch must stay before the general
                // one because WebException derives from Exception. The return to NewDevicePage
                // requires Parent.Parent to be a WizardForm, or the cast throws.
                okToProceed = false;
                MivoLin.Core.Logger.Error(ex.ToString());
                MessageBox.Show("WinTV is unable to contact the internet service that supplies channel information. \r\n\r\nCheck your internet or firewall settings and try again, or manually enter your channels.");
                ((WizardForm)Parent.Parent).SetPage(new NewDevicePage(board));
            }
            catch (Exception ex)
            {
                // Any other failure shows the full exception text and takes the same way back to
                // NewDevicePage.
                okToProceed = false;
                MivoLin.Core.Logger.Error(ex.ToString());
                MessageBox.Show(ex.ToString());
                ((WizardForm)Parent.Parent).SetPage(new NewDevicePage(board));
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Does nothing unless the lookup succeeded and an item is selected. The item's runtime
        /// type tells where the provider ID lives: ProviderItem holds it in
        /// providerInfo.ProviderId, while EPGLineup and GraceNoteProvider expose providerID
        /// directly. DCR boards go to DCRScanPage1, only the GraceNoteProvider branch also sends
        /// DLNA boards to DLNAScanPage1, and all others go to AnalogSTBPageChannels with the stored
        /// tuning parameters.
        /// </summary>
        public override void NextPage()
        {
            if (okToProceed && comboBoxProviders.SelectedItem != null)
            {

                if (comboBoxProviders.SelectedItem is ProviderItem)
                {
                    ProviderItem item = (ProviderItem)comboBoxProviders.SelectedItem;
                    // Device checks here and in the Load handler test board.Description, while
                    // GetPageName tests board.FriendlyName.
                    if (board.Description.Contains("DCR"))
                    {
                        DCRScanPage1 myWizardPage = new DCRScanPage1(board, true, item.providerInfo.ProviderId);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                    else
                    {

                        AnalogSTBPageChannels myWizardPage;
                        myWizardPage = new AnalogSTBPageChannels(board, item.providerInfo.ProviderId, countryCode, source, fixedChannel, useBlaster, hdpvrMode, audioSource, inputInstance);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                }
                else if (comboBoxProviders.SelectedItem is EPGLineup)
                {
                    EPGLineup item = (EPGLineup)comboBoxProviders.SelectedItem;
                    if (board.Description.Contains("DCR"))
                    {
                        DCRScanPage1 myWizardPage = new DCRScanPage1(board, true, item.providerID);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                    else
                    {

                        AnalogSTBPageChannels myWizardPage;
                        myWizardPage = new AnalogSTBPageChannels(board, item.providerID, countryCode, source, fixedChannel, useBlaster, hdpvrMode, audioSource, inputInstance);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                }
                else
                {
                    // Anything that is neither ProviderItem nor EPGLineup is cast to
                    // GraceNoteProvider; the Load handler adds only these three types, so the cast
                    // holds as long as that stays true.
                    GraceNoteProvider item = (GraceNoteProvider)comboBoxProviders.SelectedItem;
                    if (board.Description.Contains("DCR"))
                    {
                        DCRScanPage1 myWizardPage = new DCRScanPage1(board, true, item.providerID);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                    else if (board.Description.Contains("DLNA"))
                    {
                        DLNAScanPage1 myWizardPage = new DLNAScanPage1(board, true, item.providerID);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                    else
                    {

                        AnalogSTBPageChannels myWizardPage;
                        myWizardPage = new AnalogSTBPageChannels(board, item.providerID, countryCode, source, fixedChannel, useBlaster, hdpvrMode, audioSource, inputInstance);
                        ((WizardForm)Parent.Parent).AddPage(myWizardPage);
                        return;
                    }
                }
            }
        }


        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxProviders = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Provider:";
            // 
            // comboBoxProviders
            // 
            this.comboBoxProviders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProviders.FormattingEnabled = true;
            this.comboBoxProviders.Location = new System.Drawing.Point(63, 18);
            this.comboBoxProviders.Name = "comboBoxProviders";
            this.comboBoxProviders.Size = new System.Drawing.Size(320, 21);
            this.comboBoxProviders.TabIndex = 2;
            // 
            // AnalogSTBPageProviders
            // 
            this.Controls.Add(this.comboBoxProviders);
            this.Controls.Add(this.label1);
            this.Name = "AnalogSTBPageProviders";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        /// <summary>
        /// Wraps a ProviderInfo so the combo box, which shows each item's ToString, lists the
        /// provider's Description while NextPage can still reach its ProviderId.
        /// </summary>
        class ProviderItem
        {
            public ProviderInfo providerInfo;
            public ProviderItem(ProviderInfo providerInfo)
            {
                this.providerInfo = providerInfo;
            }
            public override string ToString()
            {
                return providerInfo.Description;
            }
        }
    }
}
