/*
 * Shows a newly detected board with its serial number and offers the reception types that the
 * board's flags and the settings allow, then reports the user's choices as SetupType values. On
 * load the page adds four boxes beside the designer's first four and fills boxes in a fixed order.
 * Each decision draws on capability flags, model numbers, name substrings and settings. Unused
 * boxes are hidden, and the Back button is hidden too. Two helpers read the device's section of
 * GenUSB.ini and GenPCI.ini, found in a tvserver folder under the parent of the assembly's folder,
 * to drop analog options. GetSetupTypes reads only boxes made visible by load.
 */
using System;
using System.Windows.Forms;
using MivoLin.Core;
using System.Diagnostics;
using MivoLin.MultiMedia.EPG;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using Org.Mentalis.Files;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// Wizard page that names the detected device and offers one checkbox per reception type it
    /// supports. NewDevicePage_Load fills the checkboxes in order. The Tag string on
    /// each box is what GetSetupTypes later maps to a SetupType.
    /// </summary>
    public class NewDevicePage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Label labelDeviceName;
        private Label labelChannelsToConnect;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private CheckBox checkBox3;
        private CheckBox checkBox4;
        private CheckBox checkBox5;
        private CheckBox checkBox6;
        private CheckBox checkBox7;
        private CheckBox checkBox8;
        /// <summary>
        /// Up to twelve options can apply at once, so four boxes beside the designer's first four
        /// hold the options past the eighth.
        /// </summary>
        private List<CheckBox> moreCheckBoxes = new List<CheckBox>();
        /// <summary>
        /// Values count up from 0 in declaration order, so SETUP_DCR is 13 and SETUP_DLNA is 14;
        /// inserting a member shifts every later value.
        /// </summary>
        public enum SetupType
        {
            SETUP_DVBT = 0,
            SETUP_DVBS,
            SETUP_DVBC,
            SETUP_ATSC,
            SETUP_ATSC_MH,
            SETUP_QAM,
            SETUP_ANALOG_TUNER,
            SETUP_ANALOG_STB,
            SETUP_ANALOG_STB_HDPVR,
            SETUP_ANALOG_EXTERNALS,
            SETUP_FM_RADIO,
            SETUP_ANALOG_EXTERNALS_HDPVR,
            SETUP_ANALOG_EXTERNALS_HDPVR_PC,
			SETUP_DCR,
            SETUP_DLNA
        };

        /// <summary>
        /// This constructor skips InitializeComponent, so a page built this way has no controls.
        /// </summary>
        public NewDevicePage() { }
        
        public NewDevicePage(Board board)
            : base(board)
        {
            InitializeComponent();            
        }

        public override string GetPageName()
        {
            return "Device Setup Wizard";
        }

        /// <summary>
        /// Boxes are walked in the order load filled them, so results follow display order, and an
        /// empty list comes back when nothing is checked. Both "DVB-T" and "DVB-T/T2" give
        /// SETUP_DVBT. The DMB-T and ISDB-Tb labels also keep a DVB-T tag and map there too.
        /// </summary>
        public List<SetupType> GetSetupTypes()
        {
            List<SetupType> ret = new List<SetupType>();
            List<CheckBox> checkBoxes = new List<CheckBox>();
            checkBoxes.Add(checkBox1);
            checkBoxes.Add(checkBox2);
            checkBoxes.Add(checkBox3);
            checkBoxes.Add(checkBox4);
            checkBoxes.Add(checkBox5);
            checkBoxes.Add(checkBox6);
            checkBoxes.Add(checkBox7);
            checkBoxes.Add(checkBox8);
            checkBoxes.AddRange(moreCheckBoxes);
            foreach (CheckBox c in checkBoxes)
            {
                if (c.Visible)
                {
                    // A null Tag casts to null and matches no branch, so that box adds nothing.
                    if ((string)c.Tag == "DVB-T" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DVBT);
                    }
                    else if ((string)c.Tag == "DVB-T/T2" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DVBT);
                    }
                    else if ((string)c.Tag == "DVB-S" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DVBS);
                    }
                    else if ((string)c.Tag == "DVB-C" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DVBC);
                    }
                    else if ((string)c.Tag == "ATSC" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ATSC);
                    }
                    else if ((string)c.Tag == "ATSC-M/H" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ATSC_MH);
                    }
                    else if ((string)c.Tag == "QAM" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_QAM);
                    }
                    else if ((string)c.Tag == "DCR" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DCR);
                    }
                    else if ((string)c.Tag == "Analog-Tuner" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_TUNER);
                    }
                    else if ((string)c.Tag == "Analog-STB" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_STB);
                    }
                    else if ((string)c.Tag == "Analog-STB-HDPVR" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_STB_HDPVR);
                    }
                    else if ((string)c.Tag == "Analog-Externals" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_EXTERNALS);
                    }
                    else if ((string)c.Tag == "Analog-Externals-HDPVR" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_EXTERNALS_HDPVR);
                    }
                    else if ((string)c.Tag == "Analog-Externals-HDPVR-PC" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_ANALOG_EXTERNALS_HDPVR_PC);
                    }
                    else if ((string)c.Tag == "Analog-FM Radio" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_FM_RADIO);
                    }
                    else if ((string)c.Tag == "DLNA" && c.Checked)
                    {
                        ret.Add(SetupType.SETUP_DLNA);
                    }
                }
            }
            return ret;
        }

        private bool HasExternalInputs()
        {
            // Drop the file name, then its folder, then append "tvserver". For example,
            // C:\App\bin\Wizard.dll gives C:\App\tvserver.
            string path = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            path += "\\tvserver";

            // Returns false only when the device's section holds ANALOG_NO_EXT_INPUTS = 1. If
            // GenUSB.ini has a section for the device, GenPCI.ini is never read. With no section
            // in either file the result is true.
            if (File.Exists(path + "\\GenUSB.ini") || File.Exists(path + "\\GenPCI.ini"))
            {
                IniReader reader = new IniReader(path + "\\GenUSB.ini");
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    if (reader.ReadInteger(board.FriendlyName, "ANALOG_NO_EXT_INPUTS", 0) == 1)
                    {
                        return false;
                    }
                }
                else
                {
                    reader = new IniReader(path + "\\GenPCI.ini");
                    if (reader.GetSectionNames().Contains(board.FriendlyName))
                    {
                        if (reader.ReadInteger(board.FriendlyName, "ANALOG_NO_EXT_INPUTS", 0) == 1)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if device is composite and/or s-video only
        /// </summary>
        private bool IsCompositeSvideoOnly()
        {
            string path = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            path += "\\tvserver";

            Logger.Debug("Checking if device is SVideo-Only.... (" + path + ")");
            // GenUSB.ini is checked first, then GenPCI.ini. ANALOG_NO_TUNER = 1 in the device's
            // section of either file returns true. A missing file, a missing section or any other
            // value falls through to false.
            if (File.Exists(path + "\\GenUSB.ini"))
            {
                IniReader reader = new IniReader(path + "\\GenUSB.ini");
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    if (reader.ReadInteger(board.FriendlyName, "ANALOG_NO_TUNER", 0) == 1)
                    {
                        return true;
                    }
                }
                else
                {
                    Logger.Debug("Unable to find device in GenUSB: " + board.FriendlyName);
                }
            }
            else
            {
                Logger.Debug("Can't find GenUSB.ini");
            }

            if (File.Exists(path + "\\GenPCI.ini"))
            {
                IniReader reader = new IniReader(path + "\\GenPCI.ini");
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    if (reader.ReadInteger(board.FriendlyName, "ANALOG_NO_TUNER", 0) == 1)
                    {
                        return true;
                    }
                }
                else
                {
                    Logger.Debug("Unable to find device in GenPCI: " + board.FriendlyName);
                }
            }
            else
            {
                Logger.Debug("Can't find GenPCI.ini");
            }

            return false;
        }

        private void NewDevicePage_Load(object sender, EventArgs e)
        {
            // Takes the low three bytes of SerialNo as two-digit hex pairs behind a fixed prefix;
            // for example, 0xF0123456 gives "000DFE123456".
            string serial = "000DFE" + string.Format("{0:X2}", (board.SerialNo & 0x00FF0000) >> 16) +
                string.Format("{0:X2}", (board.SerialNo & 0x0000FF00) >> 8) +
                string.Format("{0:X2}", (board.SerialNo & 0x000000FF));

            // Any top byte other than 0xF0 replaces the hex form with plain decimal, so 0x00123456
            // shows as "1193046".
            if ((board.SerialNo & 0xFF000000) != 0xF0000000)
                serial = string.Format("{0:D}", board.SerialNo);
            // Every "DLNA" substring is removed from the displayed name.
            labelDeviceName.Text = board.FriendlyName.Replace("DLNA", "") + " (" + serial + ")";

            List<CheckBox> checkBoxes = new List<CheckBox>();
            checkBoxes.Add(checkBox1);
            checkBoxes.Add(checkBox2);
            checkBoxes.Add(checkBox3);
            checkBoxes.Add(checkBox4);
            checkBoxes.Add(checkBox5);
            checkBoxes.Add(checkBox6);
            checkBoxes.Add(checkBox7);
            checkBoxes.Add(checkBox8);
            // Each extra box sits 190 px right of one of boxes 1 to 4 at the same height, forming
            // a second column for options 9 to 12.
            for (int i = 0; i < 4; i++)
            {
                CheckBox box = new CheckBox();
                box.AutoSize = true;
                box.Location = new System.Drawing.Point(checkBoxes[i].Left + 190, checkBoxes[i].Top);
                Controls.Add(box);
                moreCheckBoxes.Add(box);
            }
            checkBoxes.AddRange(moreCheckBoxes);

            int count = 0;
            bool isAudioType = false;
            // A name match marks the board as audio type. Its analog options then switch from
            // tuner, set-top box and external inputs to Set Top Box, Game Consoles and PC.
            if (board.FriendlyName.Contains("WinTV-HD-PVR") ||
                board.FriendlyName.Contains("HD PVR 2") ||
                board.FriendlyName.Contains("StreamEez") ||
                board.FriendlyName.Contains("Colossus"))
            {
                isAudioType = true;
            }

            Logger.Debug("NewDevicePage_Load (model:" + board.ModelNo + ", serial:" + board.SerialNo + ")");

            Logger.Debug("Country detected as: " + SystemSettings.GetInstance().GetCountryName());

            // Tag must be set before the Text line, because count++ in the Text assignment moves
            // on to the next box.
            if (board.SupportsDVBT) 
            {
                Logger.Debug("Supports DVB-T");
                if (board.SupportsDVBT2)
                {
                    checkBoxes[count].Tag = "DVB-T/T2";
                }
                else
                {
                    checkBoxes[count].Tag = "DVB-T";
                }

                // Model ranges and the ShowISDB-Tb setting change only the label; the tag set
                // above still decides the SetupType.
                if (board.ModelNo >= 50000 && board.ModelNo <= 50999)
                    checkBoxes[count++].Text = "Digital DMB-T";
                else if (board.ModelNo >= 128000 && board.ModelNo <= 128999)
                    checkBoxes[count++].Text = "Digital DMB-T";
                else if (board.ModelNo == 134009 || board.ModelNo == 134049 || 
                    board.ModelNo == 134109 || board.ModelNo == 134149 || 
                    board.ModelNo == 134209 || board.ModelNo == 134309)
                    checkBoxes[count++].Text = "Digital DMB-T";
                else if (SystemSettings.GetInstance().GetSetting("/Settings/ShowISDB-Tb", "false") == "true")
                    checkBoxes[count++].Text = "Digital ISDB-Tb";
                else if(board.SupportsDVBT2)
                    checkBoxes[count++].Text = "Digital DVB-T/T2";
                else
                    checkBoxes[count++].Text = "Digital DVB-T";
            }

            if (board.SupportsDVBC) 
            {
                Logger.Debug("Supports DVB-C");
                checkBoxes[count].Tag = "DVB-C";
                checkBoxes[count++].Text = "Digital DVB-C";
            }

            if (board.SupportsDVBS) 
            {
                Logger.Debug("Supports DVB-S");
                checkBoxes[count].Tag = "DVB-S";
                string labelText;

                labelText = "Digital DVB-S";
                // The model ranges below choose the DVB-S/DVB-S2 label only; the tag stays
                // "DVB-S".
                if (board.ModelNo >= 69000 && board.ModelNo <= 69999)
                    labelText = "Digital DVB-S/DVB-S2";
                else if (board.ModelNo >= 121000 && board.ModelNo <= 121999)
                    labelText = "Digital DVB-S/DVB-S2";
                else if (board.ModelNo >= 139000 && board.ModelNo <= 139999)
                    labelText = "Digital DVB-S/DVB-S2";
                else if (board.ModelNo >= 150000 && board.ModelNo <= 150999)
                    labelText = "Digital DVB-S/DVB-S2";
                checkBoxes[count++].Text = labelText;
            }

            if (board.SupportsATSC) 
            {
                Logger.Debug("Supports ATSC");
                checkBoxes[count].Tag = "ATSC";
                checkBoxes[count++].Text = "Digital ATSC";
            }

            if (board.SupportsATSCMH) 
            {
                Logger.Debug("Supports ATSC MH");
                checkBoxes[count].Tag = "ATSC-M/H";
                checkBoxes[count++].Text = "Digital ATSC-M/H";
            }

            if (board.SupportsQAM) 
            {
                Logger.Debug("Supports QAM");
                checkBoxes[count].Tag = "QAM";
                checkBoxes[count++].Text = "Digital QAM";
            }

            bool supportsAnalog = true;

            // Only the exact string "false" turns analog off; a missing setting or any other value
            // keeps it on.
            if (SystemSettings.GetInstance().GetSetting("/Settings/EnableAnalog", "true") == "false")
            {
                supportsAnalog = false;
            }

            // don't show analog options if this card doesn't support them
            // also don't show analog setup options for first version of Colossus
            if (supportsAnalog)
            {
                if (board.SupportsAnalogTuner && !isAudioType)
                {
                    Logger.Debug("Supports Analog");
                    if (board.ModelNo != 92001 && // HD PVR 1
                        board.ModelNo != 122000 && // 1st version of Colossus 
                        !IsCompositeSvideoOnly())
                    {
                        checkBoxes[count].Tag = "Analog-Tuner";
                        checkBoxes[count++].Text = "Analog TV (Cable/Antenna)";
                    }
                }

                // Set-top box needs every condition: analog support, a board that is not audio
                // type, the SupportsIRBlaster setting equal to exactly "true", and external inputs
                // not ruled out by the ini files.
                if (board.SupportsAnalog && !isAudioType &&
                    SystemSettings.GetInstance().GetSetting("/Settings/SupportsIRBlaster", "false") == "true" &&
                    HasExternalInputs())
                {
                    checkBoxes[count].Tag = "Analog-STB";
                    checkBoxes[count++].Text = "Analog TV via Set Top Box";
                }

                // The tuner flag gates external inputs, and the ini files can still remove the
                // option.
                if (board.SupportsAnalogTuner && !isAudioType &&
                    HasExternalInputs())
                {
                    checkBoxes[count].Tag = "Analog-Externals";
                    checkBoxes[count++].Text = "External Inputs (Composite/S-Video)";
                }
            }

            // HD PVR/audio type driver
            if (board.SupportsAnalog)
            {
                // This check lies outside the EnableAnalog setting, so audio-type boards get their
                // options even when analog is turned off.
                if (isAudioType)
                {
                    checkBoxes[count].Tag = "Analog-STB-HDPVR";
                    String label = "Set Top Box";
                    checkBoxes[count++].Text = label;
                }
            }

            if (board.SupportsAnalogTuner)
            {
                // Audio-type boards take two boxes here and retitle the prompt, since the choices
                // are devices rather than channel types.
                if (isAudioType)
                {
                    String label = "Game Consoles";
                    
                    checkBoxes[count].Tag = "Analog-Externals-HDPVR";
                    checkBoxes[count++].Text = label;

                    label = "PC";

                    checkBoxes[count].Tag = "Analog-Externals-HDPVR-PC";
                    checkBoxes[count++].Text = label;

                    labelChannelsToConnect.Text = "Please select the devices you'd like to connect:";
                }
            }

            // FM is offered unless the SupportsFMRadio setting is something other than "true".
            if (board.SupportsFMRadio && SystemSettings.GetInstance().GetSetting("/Settings/SupportsFMRadio", "true") == "true") 
            {
                Logger.Debug("Supports FM");
                checkBoxes[count].Tag = "Analog-FM Radio";
                checkBoxes[count++].Text = "Analog FM Radio";
            }

            if (board.SupportsDCR)
            {
                Logger.Debug("Supports DCR");
                checkBoxes[count].Tag = "DCR";
                checkBoxes[count++].Text = "Digital Cable (CableCard)";
            }

            if (board.SupportsDLNA)
            {
                Logger.Debug("Supports DLNA");
                checkBoxes[count].Tag = "DLNA";
                // This model number changes only the label; the tag stays "DLNA".
                if (board.ModelNo == 0x0000AAAC)
                {
                    checkBoxes[count++].Text = "Virtual Headend";
                }
                else
                {
                    checkBoxes[count++].Text = "Digital Cable (CableCard/DLNA)";
                }
            }

            // if only 1 checkbox, go ahead and check it
            if (count == 1)
            {
                // If exactly one option was placed it is pre-checked; with two or more, all start
                // unchecked.
                checkBoxes[0].Checked = true;
            }

            // Unused boxes are hidden, and GetSetupTypes relies on Visible to skip them. With a
            // count of zero all are hidden and nothing is checked.
            for (; count < checkBoxes.Count; ++count)
            {
                checkBoxes[count].Visible = false;
            }

            ((WizardForm)(this.Parent.Parent)).HideBackButton();

            RecursivelyTranslate(this);
        }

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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelDeviceName = new System.Windows.Forms.Label();
            this.labelChannelsToConnect = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox5 = new System.Windows.Forms.CheckBox();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.checkBox7 = new System.Windows.Forms.CheckBox();
            this.checkBox8 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(13, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(386, 36);
            this.label1.TabIndex = 0;
            this.label1.Text = "The Device Setup Wizard has detected a new device that needs to be setup.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Device:";
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.AutoSize = true;
            this.labelDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceName.Location = new System.Drawing.Point(79, 47);
            this.labelDeviceName.Name = "labelDeviceName";
            this.labelDeviceName.Size = new System.Drawing.Size(241, 13);
            this.labelDeviceName.TabIndex = 2;
            this.labelDeviceName.Text = "WinTV xxxx (Model xxxx) (Serial  xxxxxxx)";
            // 
            // labelChannelsToConnect
            // 
            this.labelChannelsToConnect.AutoSize = true;
            this.labelChannelsToConnect.Location = new System.Drawing.Point(13, 76);
            this.labelChannelsToConnect.Name = "labelChannelsToConnect";
            this.labelChannelsToConnect.Size = new System.Drawing.Size(288, 13);
            this.labelChannelsToConnect.TabIndex = 3;
            this.labelChannelsToConnect.Text = "Please select the types of channels you would like to setup:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(32, 104);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(80, 17);
            this.checkBox1.TabIndex = 4;
            this.checkBox1.Text = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(32, 124);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(80, 17);
            this.checkBox2.TabIndex = 5;
            this.checkBox2.Text = "checkBox2";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new System.Drawing.Point(32, 144);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(80, 17);
            this.checkBox3.TabIndex = 6;
            this.checkBox3.Text = "checkBox3";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.Location = new System.Drawing.Point(32, 164);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(80, 17);
            this.checkBox4.TabIndex = 7;
            this.checkBox4.Text = "checkBox4";
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.Location = new System.Drawing.Point(32, 184);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new System.Drawing.Size(80, 17);
            this.checkBox5.TabIndex = 8;
            this.checkBox5.Text = "checkBox5";
            this.checkBox5.UseVisualStyleBackColor = true;
            // 
            // checkBox6
            // 
            this.checkBox6.AutoSize = true;
            this.checkBox6.Location = new System.Drawing.Point(32, 204);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new System.Drawing.Size(80, 17);
            this.checkBox6.TabIndex = 9;
            this.checkBox6.Text = "checkBox6";
            this.checkBox6.UseVisualStyleBackColor = true;
            // 
            // checkBox7
            // 
            this.checkBox7.AutoSize = true;
            this.checkBox7.Location = new System.Drawing.Point(32, 224);
            this.checkBox7.Name = "checkBox7";
            this.checkBox7.Size = new System.Drawing.Size(80, 17);
            this.checkBox7.TabIndex = 10;
            this.checkBox7.Text = "checkBox7";
            this.checkBox7.UseVisualStyleBackColor = true;
            // 
            // checkBox8
            // 
            this.checkBox8.AutoSize = true;
            this.checkBox8.Location = new System.Drawing.Point(32, 244);
            this.checkBox8.Name = "checkBox8";
            this.checkBox8.Size = new System.Drawing.Size(80, 17);
            this.checkBox8.TabIndex = 11;
            this.checkBox8.Text = "checkBox8";
            this.checkBox8.UseVisualStyleBackColor = true;
            // 
            // NewDevicePage
            // 
            this.Controls.Add(this.checkBox8);
            this.Controls.Add(this.checkBox7);
            this.Controls.Add(this.checkBox6);
            this.Controls.Add(this.checkBox5);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.labelChannelsToConnect);
            this.Controls.Add(this.labelDeviceName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "NewDevicePage";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.NewDevicePage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
