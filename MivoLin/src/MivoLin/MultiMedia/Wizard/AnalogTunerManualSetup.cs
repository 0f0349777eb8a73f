/*
 * Builds a list of hand-entered analog channels, each a row whose Tag holds the Channel to store,
 * and writes them to the board on NextPage. Load indexes the existing channels by
 * SourceType:ChannelNumber:Frequency and, when asked, adds fixed Composite and S-Video rows. Add
 * validates and appends tuner rows, and Remove drops the selected ones. NextPage walks every row,
 * saving new channels into the analog TV suite and mapping ones already stored, then saves the
 * sorted suite.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// Analog tuner page for entering the channels by hand instead of scanning. Each row is a
    /// tuner channel and its name; NextPage saves the rows not yet in the database as Analog
    /// channels on the board and maps those that are.
    /// </summary>
    public class AnalogTunerManualSetup : WizardPage
    {
        private int countryCode;
        private int broadcastSource;
        private int tunerFormat;
        /// <summary>
        /// When true, Load adds a Composite row numbered 0 and an S-Video row numbered 1 ahead of
        /// any user rows.
        /// </summary>
        private bool createCompositeSvideo;
        /// <summary>
        /// Existing channels keyed as on the scan page, SourceType:ChannelNumber:Frequency.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();

        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderNumber;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private NumericTextBox textBoxNumber;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;

        public AnalogTunerManualSetup(Board board, int countryCode, int broadcastSource, int tunerFormat, bool createCompositeSvideo)
            : base(board)
        {
            this.countryCode = countryCode;
            this.broadcastSource = broadcastSource;
            this.tunerFormat = tunerFormat;
            this.createCompositeSvideo = createCompositeSvideo;
            InitializeComponent();
        }

        public override string GetPageName()
        {
            return "Analog Tuner Setup";
        }

        private void AnalogTunerManualSetup_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            foreach (Channel ch in Channel.GetAllChannels())
            {
                channelHash[ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency] = ch;
            }

            if (createCompositeSvideo)
            {
                AddRow("Composite", 0, "Composite");
                AddRow("S-Video", 1, "S-Video");
            }
        }

        /// <summary>
        /// Adds a row whose Tag is the channel to save. A tuner channel's number is also its
        /// preferred number.
        /// </summary>
        private void AddRow(string sourceType, int number, string name)
        {
            Channel ch = new Channel();
            ch.SourceType = sourceType;
            // Only Analog rows carry a tuner channel; Composite and S-Video rows get 0. Frequency
            // is not set on any row here, so the last part of a row's key is whatever a new
            // Channel holds.
            ch.ChannelNumber = sourceType == "Analog" ? number : 0;
            ch.PreferredNumber = number;
            ch.PreferredName = name;
            // Description is "Analog" on every row, including the Composite and S-Video rows.
            ch.Description = "Analog";
            ch.Country = countryCode;
            ch.BroadcastSource = broadcastSource;
            ch.TunerFormat = tunerFormat;

            ListViewItem item = new ListViewItem(new String[] { number.ToString(), name });
            item.Tag = ch;
            listViewChannels.Items.Add(item);
        }

        public override void NextPage()
        {
            ChannelSuite suiteATV = ChannelSuite.GetSuiteAnalogTV();

            // Every row is stored: the list has no checkboxes, so removing a row is the only way
            // to leave it out.
            foreach (ListViewItem item in listViewChannels.Items)
            {
                Channel ch = (Channel)item.Tag;
                string key = ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency;
                // A row matching a stored channel is mapped to the board rather than saved again;
                // channelHash is not updated inside the loop, so two new rows with the same key
                // are both saved.
                if (!channelHash.ContainsKey(key))
                {
                    Logger.Debug("Creating new channel in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
                    ch.Save(board);
                    suiteATV.Channels.Add(ch);
                }
                else
                {
                    channelHash[key].CreateMapping(board);
                }
            }

            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suiteATV) }, false);

            base.NextPage();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // A row needs a numeric channel and a name; focus moves to the first one missing.
            int number;
            // TryParse rejects empty text, so an empty number field only receives focus and no row
            // is added.
            if (!Int32.TryParse(textBoxNumber.Text, out number))
            {
                textBoxNumber.Focus();
            }
            else if (textBoxName.Text.Length == 0)
            {
                textBoxName.Focus();
            }
            else
            {
                AddRow("Analog", number, textBoxName.Text);
                // The fields are cleared and focus returns to the number box, so the next channel
                // can be typed straight away.
                textBoxNumber.Text = "";
                textBoxName.Text = "";
                textBoxNumber.Focus();
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.SelectedItems)
            {
                listViewChannels.Items.Remove(item);
            }
        }

        private void InitializeComponent()
        {
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderNumber = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxNumber = new MivoLin.MultiMedia.Wizard.NumericTextBox();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNumber,
            this.columnHeaderName});
            this.listViewChannels.FullRowSelect = true;
            this.listViewChannels.HideSelection = false;
            this.listViewChannels.Location = new System.Drawing.Point(3, 48);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 217);
            this.listViewChannels.TabIndex = 0;
            this.listViewChannels.View = System.Windows.Forms.View.Details;

            this.columnHeaderNumber.Text = "Channel #";
            this.columnHeaderNumber.Width = 68;

            this.columnHeaderName.Text = "Channel Name";
            this.columnHeaderName.Width = 312;

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 4);
            this.label1.Name = "label1";
            this.label1.Text = "Channel:";

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0, 27);
            this.label2.Name = "label2";
            this.label2.Text = "Name:";

            this.textBoxNumber.AllowSpace = false;
            this.textBoxNumber.Location = new System.Drawing.Point(53, 1);
            this.textBoxNumber.MaxLength = 3;
            this.textBoxNumber.Name = "textBoxNumber";
            this.textBoxNumber.Size = new System.Drawing.Size(56, 20);
            this.textBoxNumber.TabIndex = 3;

            this.textBoxName.Location = new System.Drawing.Point(53, 24);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(157, 20);
            this.textBoxName.TabIndex = 4;

            this.buttonAdd.Location = new System.Drawing.Point(254, 22);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 5;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);

            this.buttonRemove.Location = new System.Drawing.Point(335, 22);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);

            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listViewChannels);
            this.Name = "AnalogTunerManualSetup";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogTunerManualSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
