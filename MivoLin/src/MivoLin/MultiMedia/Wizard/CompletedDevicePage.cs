/*
 * Shows the last page of device setup. It displays the device name with an identifier built from
 * its serial number and an optional start-watching checkbox; for one model it also shows an
 * activation notice with a link. The Load handler fills in these controls and may write the
 * last-channel and auto-start settings. NextPage then stores the checkbox state as the auto-start
 * setting, but only when this page ends setup of the last new device.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using MivoLin.Core;
using MivoLin.MultiMedia;
using MivoLin.MultiMedia.EPG;

namespace MivoLin.MultiMedia.Wizard
{
    public class CompletedDevicePage : WizardPage
    {
        /// <summary>
        /// True when this page ends setup of the last new device; it gates both the checkbox
        /// display in the Load handler and the setting write in NextPage.
        /// </summary>
        private bool lastNewDevice = false;

        private System.Collections.Generic.List<Channel> channels;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelDeviceName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxAutoStartTV;
        private System.Windows.Forms.Label freeNet_Text1;
        private System.Windows.Forms.LinkLabel freeNet_Text2;
        private System.Windows.Forms.Label freeNet_Text3;
        private System.Windows.Forms.Label freeNet_Text4;

        /// <summary>
        /// Leaves every control null because InitializeComponent is not called; only the
        /// two-argument constructor builds a page that can load.
        /// </summary>
        public CompletedDevicePage()
        {
        }

        public CompletedDevicePage(Board board, bool lastNewDevice)
            : base(board)
        {
            this.lastNewDevice = lastNewDevice;
            InitializeComponent();
        }

        public override string GetPageName()
        {
            return "Device Setup Complete";
        }
        /// <summary>
        /// Writes "true" or "false" from the checkbox only when lastNewDevice is set; otherwise the
        /// setting keeps its previous value, including any value written by the Load handler.
        /// </summary>
        public override void NextPage()
        {
            if (lastNewDevice)
            {
                if (checkBoxAutoStartTV.Checked)
                {
                    SystemSettings.GetInstance().SetSetting("/Settings/AutoStartTVAfterScan", "true");
                }
                else
                {
                    SystemSettings.GetInstance().SetSetting("/Settings/AutoStartTVAfterScan", "false");
                }
            }
        }

        /// <summary>
        /// The identifier is the fixed "000DFE" prefix followed by the low three bytes of SerialNo
        /// as two-digit hex, e.g. 0xF0123456 gives 000DFE123456. That form is kept only when the
        /// top byte is 0xF0; otherwise the serial is shown in decimal, e.g. 0x01234567 shows as
        /// 19088743.
        /// </summary>
        private void CompletedDevicePage_Load(object sender, EventArgs e)
        {
            //serial no conversion , get mac address
            string macAddr = "000DFE"
                            + string.Format("{0:X2}", (board.SerialNo & 0x00FF0000) >> 0x10)
                            + string.Format("{0:X2}", (board.SerialNo & 0x0000FF00) >> 0x8)
                            + string.Format("{0:X2}", (board.SerialNo & 0x000000FF));

            //if mac
            if ((board.SerialNo & 0xFF000000) != 0xF0000000)
            {
                macAddr = string.Format("{0:D}", board.SerialNo);
            }
            // Any "DLNA" text is removed from the name while the space before it is kept, e.g. "X
            // DLNA" becomes "X  (000DFE123456)".
            labelDeviceName.Text = board.FriendlyName.Replace("DLNA", "") + " (" + macAddr + ")";


            // The checkbox appears only for the last new device and only when at least one channel
            // exists. It starts unchecked and is ticked when the stored setting is "true" or
            // absent, since the default passed in is "true".
            if (lastNewDevice && Channel.GetAllChannels().Count > 0)
            {
                checkBoxAutoStartTV.Visible = true;
                checkBoxAutoStartTV.Checked = false;
                if (SystemSettings.GetInstance().GetSetting("/Settings/AutoStartTVAfterScan", "true") == "true")
                {
                    checkBoxAutoStartTV.Checked = true;
                }
            }

            // For model 299000, the four activation labels replace the closing label and
            // auto-start is forced on. Each enabled channel whose PreferredName contains "RTL" or
            // "Sky News" overwrites LastTVChannel, so the last match in channel-list order wins.
            if (board.ModelNo == 299000)
            {
                label3.Visible = false;
                freeNet_Text1.Visible = true;
                freeNet_Text2.Visible = true;
                freeNet_Text3.Visible = true;
                freeNet_Text4.Visible = true;

                // NextPage reads this box, so for the last new device it also stores "true".
                checkBoxAutoStartTV.Checked = true;

                channels = Channel.GetAllChannels();
                foreach (Channel ch in channels)
                {
                    if (ch.Enabled == true)
                    {
                        if (ch.PreferredName.Contains("RTL"))
                        {
                            //store RTL as preferred channel
                            SystemSettings.GetInstance().SetSetting("/Settings/LastTVChannel", ch.PreferredNumber.ToString());
                            SystemSettings.GetInstance().SetSetting("/Settings/AutoStartTVAfterScan", "true");
                        }
                        if (ch.PreferredName.Contains("Sky News"))
                        {
                            SystemSettings.GetInstance().SetSetting("/Settings/LastTVChannel", ch.PreferredNumber.ToString());
                            SystemSettings.GetInstance().SetSetting("/Settings/AutoStartTVAfterScan", "true");
                        }
                    }
                }
            }

            RecursivelyTranslate(this);

            // The listing count is requested only when EPGManager reports channels of that kind.
            if(EPGManager.GetInstance().HasGraceNoteChannels())
            {
                EPGManager.GetInstance().GetListingCount();
            }
        }

        private void label5_Click(object sender, EventArgs e)
        {

        }

        private void freeNet_Text2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes the link label's own text to Process.Start, which hands it to the system's
            // default handler.
            System.Diagnostics.Process.Start(freeNet_Text2.Text);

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
            this.labelDeviceName = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxAutoStartTV = new System.Windows.Forms.CheckBox();
            this.freeNet_Text1 = new System.Windows.Forms.Label();
            this.freeNet_Text2 = new System.Windows.Forms.LinkLabel();
            this.freeNet_Text3 = new System.Windows.Forms.Label();
            this.freeNet_Text4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.AutoSize = true;
            this.labelDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceName.Location = new System.Drawing.Point(79, 40);
            this.labelDeviceName.Name = "labelDeviceName";
            this.labelDeviceName.Size = new System.Drawing.Size(241, 13);
            this.labelDeviceName.TabIndex = 5;
            this.labelDeviceName.Text = "WinTV xxxx (Model xxxx) (Serial  xxxxxxx)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Device:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(366, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "The Device Setup Wizard has completed installation of the following device.";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 98);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(121, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Press 'Next' to continue.";
            // 
            // checkBoxAutoStartTV
            // 
            this.checkBoxAutoStartTV.AutoSize = true;
            this.checkBoxAutoStartTV.Location = new System.Drawing.Point(32, 68);
            this.checkBoxAutoStartTV.Name = "checkBoxAutoStartTV";
            this.checkBoxAutoStartTV.Size = new System.Drawing.Size(111, 17);
            this.checkBoxAutoStartTV.TabIndex = 7;
            this.checkBoxAutoStartTV.Text = "Start watching TV";
            this.checkBoxAutoStartTV.UseVisualStyleBackColor = true;
            this.checkBoxAutoStartTV.Visible = false;
            // 
            // freeNet_Text1
            // 
            this.freeNet_Text1.AutoSize = true;
            this.freeNet_Text1.Location = new System.Drawing.Point(13, 98);
            this.freeNet_Text1.Name = "freeNet_Text1";
            this.freeNet_Text1.Size = new System.Drawing.Size(270, 13);
            this.freeNet_Text1.TabIndex = 8;
            this.freeNet_Text1.Text = "To Activate your WinTV-NexusHD TV stick please visit:";
            this.freeNet_Text1.Visible = false;
            // 
            // freeNet_Text2
            // 
            this.freeNet_Text2.AutoSize = true;
            this.freeNet_Text2.Location = new System.Drawing.Point(13, 123);
            this.freeNet_Text2.Name = "freeNet_Text2";
            this.freeNet_Text2.Size = new System.Drawing.Size(169, 13);
            this.freeNet_Text2.TabIndex = 9;
            this.freeNet_Text2.TabStop = true;
            this.freeNet_Text2.Text = "http://www.freenet.tv/willkommen";
            this.freeNet_Text2.Visible = false;
            this.freeNet_Text2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.freeNet_Text2_LinkClicked);
            // 
            // freeNet_Text3
            // 
            this.freeNet_Text3.AutoSize = true;
            this.freeNet_Text3.Location = new System.Drawing.Point(13, 150);
            this.freeNet_Text3.Name = "freeNet_Text3";
            this.freeNet_Text3.Size = new System.Drawing.Size(399, 13);
            this.freeNet_Text3.TabIndex = 10;
            this.freeNet_Text3.Text = "Your Tuner must be tuned to Channel RTL in order to receive the activation signal. ";
            this.freeNet_Text3.Visible = false;
            this.freeNet_Text3.Click += new System.EventHandler(this.label5_Click);
            // 
            // freeNet_Text4
            // 
            this.freeNet_Text4.AutoSize = true;
            this.freeNet_Text4.Location = new System.Drawing.Point(13, 178);
            this.freeNet_Text4.Name = "freeNet_Text4";
            this.freeNet_Text4.Size = new System.Drawing.Size(368, 13);
            this.freeNet_Text4.TabIndex = 11;
            this.freeNet_Text4.Text = "You will need to leave it running for several minutes. Press 'Next' to continue.";
            this.freeNet_Text4.Visible = false;
            // 
            // CompletedDevicePage
            // 
            this.Controls.Add(this.freeNet_Text4);
            this.Controls.Add(this.freeNet_Text3);
            this.Controls.Add(this.freeNet_Text2);
            this.Controls.Add(this.freeNet_Text1);
            this.Controls.Add(this.checkBoxAutoStartTV);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelDeviceName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "CompletedDevicePage";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.CompletedDevicePage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
