/*
 * A wizard page lets the user build a list of set-top-box channels, each a number and a name, and
 * then saves them as channel records. The constructor stores the tuning settings before
 * InitializeComponent builds the controls. Rows are added by the Add button or by
 * CreateChannelRange and removed by the Remove button. On load, the list gets a comparer that
 * sorts rows by channel number. NextPage turns every row into a Channel, saves each one against
 * the board, and then saves the analog TV suite once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    public class AnalogSTBPageManualSetup : WizardPage
    {
        /// <summary>
        /// NextPage maps these values to the SourceType string; any other value leaves SourceType
        /// at "Analog".
        /// </summary>
        public const int SOURCE_SVIDEO = 0;
        public const int SOURCE_COMPOSITE = 1;
        public const int SOURCE_FIXED_CHANNEL = 2;
        public const int SOURCE_COMPONENT = 3;
        public const int SOURCE_HDMI = 4;

        /// <summary>
        /// The constructor's audioSource is copied unchanged to Channel.AudioInput, and only in
        /// hdpvrMode.
        /// </summary>
        public const int AUDIO_AUTO = 0;
        public const int AUDIO_HDPVR_SPDIF = 1;
        public const int AUDIO_HDPVR_RCA_BACK = 2;
        public const int AUDIO_HDPVR_RCA_FRONT = 3;

        private int countryCode;
        private int source;
        private int fixedChannel;
        private int audioSource;
        private Boolean useBlaster;
        private Boolean hdpvrMode;
        private int inputInstance;

        /// <summary>
        /// NextPage fills this during its list loop and then saves each entry in a second pass.
        /// </summary>
        List<Channel> allChannels = new List<Channel>();
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private NumericTextBox textBoxNumber;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.ColumnHeader columnHeaderNumber;
        private System.Windows.Forms.ColumnHeader columnHeaderName;

        public AnalogSTBPageManualSetup(Board board,int countryCode, int source, 
            int fixedChannel,Boolean useBlaster, Boolean hdpvrMode, int audioSource, int inputInstance)
            : base(board)
        {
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
        /// The stop value is exclusive: (5, 8) adds rows 5, 6 and 7, named STB-5, STB-6 and STB-7,
        /// and start &gt;= stop adds nothing. Both entry boxes are then cleared.
        /// </summary>
        public void CreateChannelRange(int start,int stop)
        {
            for (int i = start; i < stop; i++)
            {
                listViewChannels.Items.Add(new ListViewItem(new String[] { i.ToString(), "STB-" + i }));
             
            }
            textBoxNumber.Text = "";
            textBoxName.Text = "";
            textBoxNumber.Focus();
        }

        public override String GetPageName()
        {
            // The title shown for this page depends only on hdpvrMode.
            if (hdpvrMode)
            {
                return "HD-PVR STB Setup";
            }
            else
            {
                return "Analog STB Channel Entry";
            }
        }

        /////////////////////////////////////////////////////////////////////////
        // Event Handlers
        /////////////////////////////////////////////////////////////////////////

        #region Event Handlers

        private void AnalogSTBPage2_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            // Built-in sorting is turned off so the comparer decides the order, comparing numbers
            // rather than text: 9 sorts before 10, where text order would put "10" first.
            listViewChannels.Sorting = SortOrder.None;
            listViewChannels.ListViewItemSorter = new ListViewItemComparer();
        }

        
        /////////////////////////////////////////////////////////////////////////
       
        public override void NextPage()
        {
            // Every row becomes a Channel in the analog TV suite, built from the constructor's
            // settings plus the row's number and name.
            ChannelSuite suite = ChannelSuite.GetSuiteAnalogTV();

            foreach (ListViewItem item in listViewChannels.Items)
            {
                Channel chan = new Channel();
                chan.SourceType = "Analog";
                // Rows from Add have passed TryParse and rows from CreateChannelRange are
                // integers, so this parse expects numeric text.
                chan.PreferredNumber = int.Parse(item.Text);
                chan.PreferredName = item.SubItems[1].Text;
                // Every channel gets the same ChannelNumber; the row number is stored only as
                // PreferredNumber.
                chan.ChannelNumber = fixedChannel;
                chan.Description = "Analog";

                if (source == SOURCE_COMPOSITE)
                {
                    chan.SourceType = "Composite";
                }
                else if (source == SOURCE_SVIDEO)
                {
                    chan.SourceType = "S-Video";
                }
                else if (source == SOURCE_FIXED_CHANNEL)
                {
                    chan.SourceType = "Analog";
                }
                else if (source == SOURCE_COMPONENT)
                {
                    chan.SourceType = "Component";
                }
                else if (source == SOURCE_HDMI)
                {
                    chan.SourceType = "HDMI";
                }

                // This replaces the "Analog" description set above with the chosen source label.
                chan.Description = chan.SourceType;
                chan.Country = countryCode;
                
                
                chan.BroadcastSource = inputInstance;
                chan.TunerFormat = 0;

                if (useBlaster)
                {
                    chan.UseBlaster = true;
                }
                if (hdpvrMode)
                {
                    // In hdpvrMode the service type defaults to the STB service. It switches to
                    // the analog TV type when the board's friendly name contains one of the three
                    // listed substrings.
                    chan.ServiceType = (int)NativeMMS.BroadcastServiceType.NBIP_STB_SERVICE;
                    chan.AudioInput = audioSource;

                    if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
                    {
                        chan.ServiceType = (int)NativeMMS.BroadcastServiceType.NBIP_SERVICE_TYPE_ANALOGTV;
                    }
                }

                allChannels.Add(chan);
                suite.Channels.Add(chan);
            }

            // The per-board saves all run before the single suite save below.
            foreach (Channel chan in allChannels)
            {
                chan.Save(board);
            }
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { suite },false);
            
        }


        #endregion

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            String number = textBoxNumber.Text;
            String name = textBoxName.Text;



            int temp;
            // A failed check moves focus to the box that failed and adds nothing: first the
            // number, then an empty name. Duplicate numbers are not rejected.
            if (Int32.TryParse(number,out temp))
            {


                if (name.Length > 0)
                {
                    listViewChannels.Items.Add(new ListViewItem(new String[] { number, name }));
                    // This re-sort keeps the new row in numeric order among the existing rows.
                    listViewChannels.Sort();
                    textBoxNumber.Text = "";
                    textBoxName.Text = "";
                    textBoxNumber.Focus();
                }
                else
                {
                    textBoxName.Focus();
                }
            }
            else
            {
                textBoxNumber.Focus();
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Every selected row is removed; if nothing is selected, nothing changes.
            ListView.SelectedListViewItemCollection items = listViewChannels.SelectedItems;
            foreach (ListViewItem item in items)
            {
                listViewChannels.Items.Remove(item);
            }
        }



        /// <summary>
        /// The comparer parses column 0 of both items as integers and orders them ascending, so a
        /// row with non-numeric text makes int.Parse throw.
        /// </summary>
        class ListViewItemComparer : System.Collections.IComparer
        {
            int col;
            public ListViewItemComparer()
            {
                col = 0;
            }
            public int Compare(object x, object y)
            {
                int val1 = int.Parse(((ListViewItem)x).SubItems[col].Text);
                int val2 = int.Parse(((ListViewItem)y).SubItems[col].Text);

                if (val1 < val2)
                    return -1;
                else if (val1 > val2)
                    return 1;
                else
                    return 0;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only when disposing is true; base.Dispose runs
            // in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
            // 
            // listViewChannels
            // 
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNumber,
            this.columnHeaderName});
            this.listViewChannels.FullRowSelect = true;
            this.listViewChannels.HideSelection = false;
            this.listViewChannels.Location = new System.Drawing.Point(3, 48);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 217);
            this.listViewChannels.TabIndex = 0;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderNumber
            // 
            this.columnHeaderNumber.Text = "Channel #";
            this.columnHeaderNumber.Width = 68;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Channel Name";
            this.columnHeaderName.Width = 312;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Number:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Name:";
            // 
            // textBoxNumber
            // 
            this.textBoxNumber.AllowSpace = false;
            this.textBoxNumber.Location = new System.Drawing.Point(53, 1);
            this.textBoxNumber.MaxLength = 4;
            this.textBoxNumber.Name = "textBoxNumber";
            this.textBoxNumber.Size = new System.Drawing.Size(56, 20);
            this.textBoxNumber.TabIndex = 3;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(53, 24);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(157, 20);
            this.textBoxName.TabIndex = 4;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(254, 22);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 5;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(335, 22);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // AnalogSTBPage2
            // 
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listViewChannels);
            this.Name = "AnalogSTBPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion




    }
}
