/*
 * Asks for a Viaway account name, stores it trimmed under /Settings/ViawayUser and writes the
 * settings at once, then adds the page it was given to the wizard.
 */
using System;
using System.Windows.Forms;

using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// Viaway account page, shown before the given next page (the zip code page) while
    /// /Settings/ViawayUser is "none". NextPage stores the account and goes on to that page.
    /// </summary>
    public class ViawayAccountPage : WizardPage
    {
        /// <summary>
        /// Built by the caller; it is added to the wizard only when this page's NextPage runs.
        /// </summary>
        private WizardPage nextPage;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxUser;

        public ViawayAccountPage(Board board, WizardPage nextPage)
            : base(board)
        {
            this.nextPage = nextPage;
            InitializeComponent();
        }

        public override string GetPageName()
        {
            return "Analog STB Setup";
        }

        private void ViawayAccountPage_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);
        }

        /// <summary>
        /// An empty account, or "none", which means no account, is refused.
        /// </summary>
        public override bool Validate()
        {
            // The text is compared after trimming and case-sensitively, so " none " is refused but
            // "None" is accepted.
            if (textBoxUser.Text.Trim().Length == 0 || textBoxUser.Text.Trim() == "none")
            {
                textBoxUser.Focus();
                return false;
            }
            return true;
        }

        public override void NextPage()
        {
            // Trimmed the same way as in Validate, so what is stored is exactly what passed the
            // check.
            SystemSettings.GetInstance().SetSetting("/Settings/ViawayUser", textBoxUser.Text.Trim());
            // Saved before the next page is added, so the account stays stored even if the wizard
            // is left later.
            SystemSettings.GetInstance().Save();
            ((WizardForm)Parent.Parent).AddPage(nextPage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 5);
            this.label1.Name = "label1";
            this.label1.Text = "Please enter your Viaway account to look up your channels:";

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 37);
            this.label2.Name = "label2";
            this.label2.Text = "Account:";

            this.textBoxUser.Location = new System.Drawing.Point(67, 34);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(200, 20);
            this.textBoxUser.TabIndex = 1;

            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxUser);
            this.Name = "ViawayAccountPage";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.ViawayAccountPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
