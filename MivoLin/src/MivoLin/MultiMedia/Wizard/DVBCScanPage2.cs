/*
 * Wizard page that runs a DVB-C channel scan and lets the user tick which found channels to keep.
 * Load disables Next, creates the scanner, and indexes existing channels by a
 * SourceType:SID:TSID:ONID key. A 500 ms timer starts the scanner on its first tick and then polls
 * it for new channels. Each new channel is listed checked, except encrypted ones when they were
 * not enabled, and the whole list is renumbered. When scanning ends, the timer stops and Next and
 * Back are shown. NextPage saves new checked channels with clashing numbers moved. It updates the
 * frequency of known channels and saves the TV and radio suites. LeavePage and StopScan stop a
 * running scan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MivoLin.Core;


namespace MivoLin.MultiMedia.Wizard
{
    public class DVBCScanPage2 : WizardPage
    {
        #region variables
		Core.Board board;
		private Label labelStatus;
		private ListView listViewChannels;
		private ColumnHeader columnHeaderChannel;
        private Timer timer1;

		
		/// <summary>
		/// Created in Load. Timer ticks run on the UI thread after Load returns, so the scanner
		/// exists by the first tick even though the timer is started earlier.
		/// </summary>
		MivoLin.MultiMedia.DeviceScanning.ScanBase scanner;
		/// <summary>
		/// Set on the first tick so that scanner.Start is called only once.
		/// </summary>
		bool scanStarted = false;
        bool enableEncrypted=false;
		

		/// <summary>
		/// Every channel reported so far, used only for the found-count text.
		/// </summary>
		private List<Channel> allChannels = new List<Channel>();
        /// <summary>
        /// Existing channels keyed by SourceType:SID:TSID:ONID. The same key, rebuilt in the tick
        /// handler and NextPage, decides whether a found channel is new; for a duplicate key the
        /// last channel wins.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();
        
        #endregion

        private IContainer components;

        public DVBCScanPage2(Core.Board board, bool enableEncrypted):base(board)
        {
            this.board = board;
            this.enableEncrypted = enableEncrypted;
            InitializeComponent();
        }


        public override string GetPageName()
        {
            return "Digital DVB-C Scan";
        }
        private void DVBCScanPage2_Load(object sender, EventArgs e)
        {
            timer1.Interval = 500;
			timer1.Start();
			RecursivelyTranslate(this);

			MenuItem menuItemSelectAll = new MenuItem("Select All");
			menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);
			MenuItem menuItemDeselectAll = new MenuItem("Deselect All");
			menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);
			MenuItem menuItemSelectEncrypted = new MenuItem("Select Encrypted");
			menuItemSelectEncrypted.Click += new EventHandler(menuItemSelectEncrypted_Click);
			MenuItem menuItemDeselectEncrypted = new MenuItem("Deselect Encrypted");
			menuItemDeselectEncrypted.Click += new EventHandler(menuItemDeselectEncrypted_Click);
			// The context menu actions tick or untick either all rows or only rows whose channel
			// is encrypted.
			listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { menuItemSelectAll, menuItemDeselectAll, menuItemSelectEncrypted, menuItemDeselectEncrypted });
			
			((WizardForm)this.Parent.Parent).DisableNextButton();			
			this.scanner = new MivoLin.MultiMedia.DeviceScanning.ScanDVBC(board);

			foreach (Channel ch in Channel.GetAllChannels())
			{
				string key = ch.SourceType + ":" + ch.SID + ":" + ch.TSID + ":" + ch.ONID;
				this.channelHash[key] = ch;
			}
			labelStatus.Text = scanner.GetStatus1();
        }
		private void menuItemSelectAll_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listViewChannels.Items)
			{
				item.Checked = true;
			}
		}

		private void menuItemDeselectAll_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listViewChannels.Items)
			{
				item.Checked = false;
			}
		}

		private void menuItemSelectEncrypted_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listViewChannels.Items)
			{
				// Every item's Tag is the Channel stored by the tick handler.
				if (((Channel)item.Tag).Encrypted)
				{
					item.Checked = true;
				}
			}
		}

		private void menuItemDeselectEncrypted_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listViewChannels.Items)
			{
				if (((Channel)item.Tag).Encrypted)
				{
					item.Checked = false;
				}
			}
		}

		public override void LeavePage()
		{
			// An enabled timer means the scan is still running; leaving the page stops it without
			// touching the Next button.
			if (timer1.Enabled)
			{
				this.scanner.Stop();
                timer1.Stop();  
			}
		}
		/// <summary>
		/// Like LeavePage, but it also re-enables Next so the user can keep what was found so far.
		/// </summary>
		public override void StopScan()
		{
			if (timer1.Enabled)
			{
				this.scanner.Stop();
                timer1.Stop();
                

				((WizardForm)this.Parent.Parent).EnableNextButton();
			}
		}
		public override void NextPage()
		{
			ChannelSuite suiteTV = ChannelSuite.GetSuiteDigitalTV();
			ChannelSuite suiteRadio = ChannelSuite.GetSuiteDigitalRadio();

			List<int> usedNumbers = new List<int>();
			// MinLCN ends one past the highest existing number. A number is recorded as used only
			// when it is not below the numbers seen before it; for 1, 2, 5 in that order, MinLCN
			// becomes 6 and all three are used.
			int MinLCN = 1;
			foreach (Channel ch in Channel.GetAllChannels())
			{
				if (ch.PreferredNumber >= MinLCN)
				{
					MinLCN = ch.PreferredNumber + 1;
					usedNumbers.Add(ch.PreferredNumber);
				}
			}
			// MinLCN is raised past every listed channel too, so a moved channel goes above all of
			// them; with a listed maximum of 7, MinLCN becomes 8.
			foreach (ListViewItem item in this.listViewChannels.Items)
			{
				Channel ch = (Channel)item.Tag;
				if (ch.PreferredNumber >= MinLCN)
				{
					MinLCN = ch.PreferredNumber + 1;
				}
			}
			foreach (ListViewItem item in listViewChannels.Items)
			{
				if (item.Checked)
				{
					Channel ch = (Channel)item.Tag;
					
					// A clashing channel takes MinLCN. For example, a checked channel numbered 2
					// with MinLCN 8 becomes 8, and MinLCN moves to 9.
					if (usedNumbers.Contains(ch.PreferredNumber))
					{
						Logger.Debug("Channel number clash on (" + ch.PreferredNumber + ": " + ch.PreferredName + "). Moving to #" + MinLCN + ".");
						ch.PreferredNumber = MinLCN;
						MinLCN++;
					}
					string key = ch.SourceType + ":" + ch.SID + ":" + ch.TSID + ":" + ch.ONID;
					if (!channelHash.ContainsKey(key))
					{
						Logger.Debug("Creating new channel in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
						ch.Save(board);
						// A channel goes to the radio suite when its description contains "radio"
						// in any case; otherwise it goes to the TV suite.
						if (ch.Description.ToLower().Contains("radio"))
						{
							suiteRadio.Channels.Add(ch);
						}
						else
						{
							suiteTV.Channels.Add(ch);
						}
						// Runs on a background task. ch is declared inside the loop, so each task
						// captures its own channel.
						System.Threading.Tasks.Task.Factory.StartNew(() => { GraceNoteHelper.GetInstance().AttemptGraceNoteMapping(ch); });

					}
					else
					{
						Logger.Debug("Channel already in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
						// A known channel keeps its stored record; only a changed frequency is
						// saved, and a mapping to this board is created.
						Channel dbChannel = channelHash[key];
						if (dbChannel.Frequency != ch.Frequency)
						{
							Logger.Debug("Updating frequency of " + dbChannel.FormattedPreferredNumber + " to " + ch.Frequency);
							dbChannel.Frequency = ch.Frequency;
							dbChannel.Save();
						}
						dbChannel.CreateMapping(board);
					}
					// The number is recorded so that later checked channels with the same number
					// are moved.
					usedNumbers.Add(ch.PreferredNumber);
					if (ch.PreferredNumber >= MinLCN)
					{
						MinLCN = ch.PreferredNumber + 1;
					}
				}
			}
			// Both suites are sorted before saving.
			ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suiteTV), SortSuite(suiteRadio) }, false);
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
            
			if (!scanStarted)
			{
				// The first tick starts the scanner and shows the Stop button.
				scanStarted = true;
				this.scanner.Start();
				((WizardForm)this.Parent.Parent).ShowStopButton();
			}
			List<Channel> newChannels = this.scanner.CheckForChannels();
			// A null or empty result means no new channels arrived on this tick.
			if (newChannels != null && newChannels.Count > 0)
			{
				foreach (Channel ch in newChannels)
				{
					ListViewItem item = new ListViewItem("#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + ch.Description + ")");
					item.Tag = ch;
					item.Checked = true;
					// Encrypted channels start unchecked unless the previous page enabled them.
					if (!enableEncrypted && ch.Encrypted)
					{
						item.Checked = false;
					}
					listViewChannels.Items.Add(item);
					listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
				}
				allChannels.AddRange(newChannels);
				string text = allChannels.Count.ToString() + " " + LanguageServices.GetInstance().GetTranslation("channels found");
				// Exactly one channel uses its own translated phrase instead of the count prefix.
				if (allChannels.Count == 1)
				{
					text = LanguageServices.GetInstance().GetTranslation("1 channel found");
				}
				((WizardForm)this.Parent.Parent).SetLowerStatus(text);
				
				// The whole list is renumbered on each batch in two passes. New channels with a
				// nonzero LCN go through the helper first, then new channels with LCN 0. Channels
				// already stored take their stored number.
				DeviceScanning.ChannelNumberHelper helper = DeviceScanning.ChannelNumberHelper.GetInstance();
				foreach (ListViewItem item in listViewChannels.Items)
				{
					Channel ch = (Channel)item.Tag;
					string key = ch.SourceType + ":" + ch.SID + ":" + ch.TSID + ":" + ch.ONID;
					if (!channelHash.ContainsKey(key) && ch.LCN!=0)
					{
						helper.CheckChannelNumber(ch);
					}
					else if (channelHash.ContainsKey(key))
					{
						ch.PreferredNumber = channelHash[key].PreferredNumber;
					}
					item.Text = "#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + ch.Description + ")";
				}
				foreach (ListViewItem item in listViewChannels.Items)
				{
					Channel ch = (Channel)item.Tag;
					string key = ch.SourceType + ":" + ch.SID + ":" + ch.TSID + ":" + ch.ONID;
					if (!channelHash.ContainsKey(key) && ch.LCN == 0)
					{
						helper.CheckChannelNumber(ch);
					}
					else if (channelHash.ContainsKey(key))
					{
						ch.PreferredNumber = channelHash[key].PreferredNumber;
					}
					item.Text = "#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + ch.Description + ")";
				}
			}
			
			labelStatus.Text = scanner.GetStatus1();
			// When the scanner reports it has finished, the scan is stopped and the wizard buttons
			// are restored.
			if (!this.scanner.StillScanning())
			{
				this.scanner.Stop();
                timer1.Stop();
				
				((WizardForm)this.Parent.Parent).HideStopButton();
				((WizardForm)this.Parent.Parent).EnableNextButton();
				((WizardForm)this.Parent.Parent).ShowBackButton();
			}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.labelStatus = new System.Windows.Forms.Label();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 5);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Scan status message goes here...";
            // 
            // listViewChannels
            // 
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 24);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.TabIndex = 2;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderChannel
            // 
            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 370;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DVBTScanPage2
            // 
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "DVBTScanPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.DVBCScanPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

	}
}
