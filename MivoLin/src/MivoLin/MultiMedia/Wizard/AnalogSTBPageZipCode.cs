/*
 * Asks for a five-digit zip code and opens the provider page for it. The Load handler prefills the
 * box with the zip last stored under /Settings/TitanTVZipCode, or a built-in default. Validate
 * rejects anything but exactly five digits. NextPage saves the entry back to that setting, parses
 * it, and passes it to AnalogSTBPageProviders with the tuning parameters received by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace MivoLin.MultiMedia.Wizard
{
    public class AnalogSTBPageZipCode : WizardPage
    {
        /// <summary>
        /// Tuning parameters from the previous page; this page does not read them, it only forwards
        /// them to AnalogSTBPageProviders.
        /// </summary>
        int countryCode = 0;
        int source = 0;
        int fixedChannel = 0;
        int audioSource = 0;
        bool useBlaster = false;
        bool hdpvrMode = false;
        int inputInstance = 0;

        private System.Collections.Generic.List<MivoLin.Core.Channel> allChannels = new System.Collections.Generic.List<MivoLin.Core.Channel>();


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// MaxLength 5 caps the length but sets no minimum, so Validate still checks for exactly
        /// five digits, e.g. "1178" fits the box but fails the check.
        /// </summary>
        private NumericTextBox textBoxZipCode;
        private System.Windows.Forms.Label label1;

        public AnalogSTBPageZipCode(MivoLin.Core.Board board, int countryCode, int source, int fixedChannel, bool useBlaster, bool hdpvrMode, int audioSource, int inputInstance)
            : base(board)
        {
            this.hdpvrMode = hdpvrMode;
            this.source = source;
            this.fixedChannel = fixedChannel;
            this.countryCode = countryCode;
            this.useBlaster = useBlaster;
            this.hdpvrMode = hdpvrMode;
            this.audioSource = audioSource;
            this.inputInstance = inputInstance;

            InitializeComponent();
        }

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
            return "Analog STB Setup";
        }

        private void AnalogSTBPage2_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            // this allows the user to see the last zip used
            textBoxZipCode.Text = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/TitanTVZipCode", "11788");
        }
        /// <summary>
        /// Returns false, selects the text and focuses the box when the entry is not exactly five
        /// digits, e.g. "1178" or "1178a"; the ^ and $ anchors reject extra characters before or
        /// after the digits.
        /// </summary>
        public override bool Validate()
        {


            //need 5 digit zip number
            if (Regex.Match(textBoxZipCode.Text, @"^\d{5}$").Success == false)
            {
                textBoxZipCode.SelectAll();
                textBoxZipCode.Focus();
                return false;
            }
            return true;
        }
        public override void NextPage()
        {
            Cursor = Cursors.WaitCursor;

            // The setting is written before parsing, so the next visit to this page prefills this
            // entry.
            MivoLin.Core.SystemSettings.GetInstance().SetSetting("/Settings/TitanTVZipCode", textBoxZipCode.Text);
            // Parsing drops leading zeros, e.g. "01234" becomes 1234; AnalogSTBPageProviders pads
            // it back to five digits for its DataService lookup. The AddPage call below needs
            // Parent.Parent to be a WizardForm, or the cast throws.
            int zipCode = int.Parse(textBoxZipCode.Text);

            AnalogSTBPageProviders myWizardPage;
            myWizardPage = new AnalogSTBPageProviders(board, zipCode, countryCode, source, fixedChannel, useBlaster, hdpvrMode, audioSource, inputInstance);
            ((WizardForm)Parent.Parent).AddPage(myWizardPage);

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
            this.textBoxZipCode = new NumericTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxZipCode
            // 
            this.textBoxZipCode.AllowSpace = false;
            this.textBoxZipCode.Location = new System.Drawing.Point(67, 18);
            this.textBoxZipCode.MaxLength = 5;
            this.textBoxZipCode.Name = "textBoxZipCode";
            this.textBoxZipCode.Size = new System.Drawing.Size(74, 20);
            this.textBoxZipCode.TabIndex = 3;
            this.textBoxZipCode.Text = "11788";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Zip Code:";
            // 
            // AnalogSTBPageZipCode
            // 
            this.Controls.Add(this.textBoxZipCode);
            this.Controls.Add(this.label1);
            this.Name = "AnalogSTBPageZipCode";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
