/*
 * A Windows Forms front end that reads a model list from a cfg file and saved choices from an ini
 * file, both in the current directory. The user picks a hex file, COM port, baud rate and target
 * type, and these are handed to an FL7Class instance; its progress events are shown in a text
 * window and a progress bar. At startup the constructor loads the cfg rows into ModelNameArray,
 * fills the combos, restores the saved choices, and passes patch codes, target frequency and reset
 * mode to fl7. Two select modes set what the combos hold: in one, baud rate and target type follow
 * the chosen cfg row; in the other, full fixed lists are offered. A timer rebuilds the COM port
 * list every two seconds, and closing the form writes the current choices back to the ini file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FL7Library;
using System.IO;
using Microsoft.Win32;
using System.Globalization;

namespace FL7_GUI
{
    public class MainForm : Form
    {
        /// <summary>
        /// These match UpdateRichTextBox/UpdateRichTextBoxProgress and UpdateProgressBar, so each
        /// can re-run itself through Invoke when it is called from a thread other than the form's.
        /// </summary>
        private delegate void SetStringDelegate(string text);
        private delegate void SetIntDelegate(int percent);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip_MainMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.GroupBox groupBox_Prompt;
        private System.Windows.Forms.GroupBox groupBox_Settings;
        private System.Windows.Forms.Button button_Start;
        private System.Windows.Forms.ComboBox comboBox_FlashType;
        private System.Windows.Forms.ComboBox comboBox_BaudRate;
        private System.Windows.Forms.ComboBox comboBox_COMPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RichTextBox richTextBox_OutputWindow;
        private System.Windows.Forms.OpenFileDialog openFileDialog_OpenFile;
        private System.Diagnostics.Process process_FL7;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.CheckBox checkBox_DebugLog;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBox_ModelName;
        private System.Windows.Forms.ComboBox comboBox_SelectMode;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Timer timer_ComPort;

        /// <summary>
        /// Built with argument 1 before InitializeComponent. ReadMyIniFile gives it patch codes,
        /// TargetFreq and ResetMode, and the Start button gives it the remaining settings and the
        /// file to program.
        /// </summary>
        private FL7Class fl7;
        /// <summary>
        /// Set only by the Open file dialog; the Start button stays disabled until that has
        /// happened.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Raw ini value. Entries are separated by ';', and each holds three comma-separated
        /// fields: command, hex address and hex value.
        /// </summary>
        private string PatchCodeIni;
        private string BaudrateIni;
        /// <summary>
        /// The full baud rate list used in BaudRateFlashType mode, added in this order, so index 0
        /// is 230400.
        /// </summary>
        string[] BaudRates = { "230400", "115200", "57600", "19200", "9600" };

        /// <summary>
        /// Both names start with a backslash because they are appended directly to the current
        /// directory path.
        /// </summary>
        private string IniFileName = "\\FlashLoaderGUI.ini";
        private string CfgFileName = "\\ModelName.cfg";

        /// <summary>
        /// Keeps the enum's default value unless the ini's TargetFreq names a defined member.
        /// </summary>
        private FL7Class.TargetFreqType TargetFreq;
        /// <summary>
        /// Filled by DotNetFrameworkVersionInstalled from the ini or the registry, and written back
        /// by WriteMyIniFile.
        /// </summary>
        private string FL7DotNetFrameworkVer = "";
        private string FL7DotNetServicePack = "";

        private FL7Class.ResetModeType ResetMode = FL7Class.ResetModeType.POWER_OFF_RESET_MODE;
        
        // only flash - default
        private FL7Class.TargetType TargetType = FL7Class.TargetType.SC14441_EXT_QSPI_FLASH_BMC;
        /// <summary>
        /// Slot 0 holds the baud rate and flash type indexes saved on leaving ModelName mode, and
        /// slot 1 those saved on leaving BaudRateFlashType mode. Each is restored when its mode is
        /// entered again.
        /// </summary>
        private int[] BaudRateIndex = new int[2];
        private int[] FlashTypeIndex = new int[2];

        /// <summary>
        /// The code compares these values with comboBox_SelectMode.SelectedIndex. That works
        /// because the combo is bound to Enum.GetValues, which lists 0 then 1.
        /// </summary>
        public enum SelectModeType : uint
        {
            ModelName = 0,
            BaudRateFlashType = 1,
        }
        /// <summary>
        /// Stays ModelName unless the ini's SelectMode is the exact name of a member.
        /// </summary>
        private SelectModeType selectModeType = SelectModeType.ModelName;

        private string[] PatchCodeStrArray;

        /// <summary>
        /// One entry per cfg line, split on commas after quotes are removed. Field 0 fills the
        /// model list, field 1 is matched against baud rate items and field 2 against flash type
        /// items.
        /// </summary>
        List<string[]> ModelNameArray = new List<string[]>();
        /// <summary>
        /// Holds the model selection across a mode switch, because ModelName mode rebuilds the
        /// model list.
        /// </summary>
        int ModelNameIndex;
        /// <summary>
        /// The distinct third cfg fields, in order of first appearance; this is the flash type
        /// combo's data source in ModelName mode.
        /// </summary>
        string[] FlashTypeArray;

        /// <summary>
        /// The order matters. fl7 must exist before ReadMyIniFile registers patch codes with it,
        /// and InitializeComponent must run first because it creates the combos and wires the
        /// selection handlers that fire while ReadMyIniFile sets them.
        /// </summary>
        public MainForm()
        {
            fl7 = new FL7Class(1);
            InitializeComponent();

            fl7.EventCB += new FL7Class.ProgressEventHandler(fl7_EventCB);

            ReadMyIniFile();
            // Each tick calls ComPortSetting(true), which rebuilds the port list while keeping the
            // selected port.
            timer_ComPort.Interval = 2000; //2 seconds
            timer_ComPort.Enabled = true;
            timer_ComPort.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The Start button is created disabled and the log check box hidden. The open dialog lists
        /// only .hex files.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip_MainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox_Prompt = new System.Windows.Forms.GroupBox();
            this.richTextBox_OutputWindow = new System.Windows.Forms.RichTextBox();
            this.groupBox_Settings = new System.Windows.Forms.GroupBox();
            this.comboBox_SelectMode = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_ModelName = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox_FlashType = new System.Windows.Forms.ComboBox();
            this.comboBox_BaudRate = new System.Windows.Forms.ComboBox();
            this.comboBox_COMPort = new System.Windows.Forms.ComboBox();
            this.checkBox_DebugLog = new System.Windows.Forms.CheckBox();
            this.button_Start = new System.Windows.Forms.Button();
            this.openFileDialog_OpenFile = new System.Windows.Forms.OpenFileDialog();
            this.process_FL7 = new System.Diagnostics.Process();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.timer_ComPort = new System.Windows.Forms.Timer(this.components);
            this.menuStrip_MainMenu.SuspendLayout();
            this.groupBox_Prompt.SuspendLayout();
            this.groupBox_Settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip_MainMenu
            // 
            this.menuStrip_MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip_MainMenu.Location = new System.Drawing.Point(0, 0);
            this.menuStrip_MainMenu.Name = "menuStrip_MainMenu";
            this.menuStrip_MainMenu.Size = new System.Drawing.Size(498, 24);
            this.menuStrip_MainMenu.TabIndex = 0;
            this.menuStrip_MainMenu.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.openToolStripMenuItem.Text = "Open file";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.toolStripMenuItem4,
            this.helpToolStripMenuItem1});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(104, 6);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(107, 22);
            this.helpToolStripMenuItem1.Text = "Help";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // groupBox_Prompt
            // 
            this.groupBox_Prompt.Controls.Add(this.richTextBox_OutputWindow);
            this.groupBox_Prompt.Location = new System.Drawing.Point(13, 28);
            this.groupBox_Prompt.Name = "groupBox_Prompt";
            this.groupBox_Prompt.Size = new System.Drawing.Size(473, 412);
            this.groupBox_Prompt.TabIndex = 1;
            this.groupBox_Prompt.TabStop = false;
            this.groupBox_Prompt.Text = "Output window";
            // 
            // richTextBox_OutputWindow
            // 
            this.richTextBox_OutputWindow.BackColor = System.Drawing.Color.Black;
            this.richTextBox_OutputWindow.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox_OutputWindow.ForeColor = System.Drawing.Color.White;
            this.richTextBox_OutputWindow.Location = new System.Drawing.Point(7, 15);
            this.richTextBox_OutputWindow.Name = "richTextBox_OutputWindow";
            this.richTextBox_OutputWindow.ReadOnly = true;
            this.richTextBox_OutputWindow.Size = new System.Drawing.Size(460, 391);
            this.richTextBox_OutputWindow.TabIndex = 0;
            this.richTextBox_OutputWindow.Text = "";
            this.richTextBox_OutputWindow.WordWrap = false;
            // 
            // groupBox_Settings
            // 
            this.groupBox_Settings.Controls.Add(this.comboBox_SelectMode);
            this.groupBox_Settings.Controls.Add(this.label5);
            this.groupBox_Settings.Controls.Add(this.label4);
            this.groupBox_Settings.Controls.Add(this.comboBox_ModelName);
            this.groupBox_Settings.Controls.Add(this.label3);
            this.groupBox_Settings.Controls.Add(this.label2);
            this.groupBox_Settings.Controls.Add(this.label1);
            this.groupBox_Settings.Controls.Add(this.comboBox_FlashType);
            this.groupBox_Settings.Controls.Add(this.comboBox_BaudRate);
            this.groupBox_Settings.Controls.Add(this.comboBox_COMPort);
            this.groupBox_Settings.Location = new System.Drawing.Point(13, 463);
            this.groupBox_Settings.Name = "groupBox_Settings";
            this.groupBox_Settings.Size = new System.Drawing.Size(473, 122);
            this.groupBox_Settings.TabIndex = 2;
            this.groupBox_Settings.TabStop = false;
            this.groupBox_Settings.Text = "Settings";
            // 
            // comboBox_SelectMode
            // 
            this.comboBox_SelectMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SelectMode.FormattingEnabled = true;
            this.comboBox_SelectMode.Location = new System.Drawing.Point(18, 39);
            this.comboBox_SelectMode.Name = "comboBox_SelectMode";
            this.comboBox_SelectMode.Size = new System.Drawing.Size(123, 21);
            this.comboBox_SelectMode.TabIndex = 9;
            this.comboBox_SelectMode.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectMode_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(40, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Select:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(229, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Model Name:";
            // 
            // comboBox_ModelName
            // 
            this.comboBox_ModelName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_ModelName.FormattingEnabled = true;
            this.comboBox_ModelName.Location = new System.Drawing.Point(232, 39);
            this.comboBox_ModelName.Name = "comboBox_ModelName";
            this.comboBox_ModelName.Size = new System.Drawing.Size(223, 21);
            this.comboBox_ModelName.TabIndex = 6;
            this.comboBox_ModelName.SelectedIndexChanged += new System.EventHandler(this.comboBox_ModelName_SelectedIndexChanged);
            this.comboBox_ModelName.EnabledChanged += new System.EventHandler(this.comboBox_ModelName_EnabledChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(229, 73);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Target type:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(122, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Baud rate:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 73);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "COM port:";
            // 
            // comboBox_FlashType
            // 
            this.comboBox_FlashType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_FlashType.FormattingEnabled = true;
            this.comboBox_FlashType.Location = new System.Drawing.Point(232, 92);
            this.comboBox_FlashType.Name = "comboBox_FlashType";
            this.comboBox_FlashType.Size = new System.Drawing.Size(223, 21);
            this.comboBox_FlashType.TabIndex = 2;
            this.comboBox_FlashType.SelectedIndexChanged += new System.EventHandler(this.comboBox_FlashType_SelectedIndexChanged);
            // 
            // comboBox_BaudRate
            // 
            this.comboBox_BaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_BaudRate.FormattingEnabled = true;
            this.comboBox_BaudRate.Location = new System.Drawing.Point(125, 92);
            this.comboBox_BaudRate.Name = "comboBox_BaudRate";
            this.comboBox_BaudRate.Size = new System.Drawing.Size(101, 21);
            this.comboBox_BaudRate.TabIndex = 1;
            // 
            // comboBox_COMPort
            // 
            this.comboBox_COMPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_COMPort.FormattingEnabled = true;
            this.comboBox_COMPort.Location = new System.Drawing.Point(18, 92);
            this.comboBox_COMPort.Name = "comboBox_COMPort";
            this.comboBox_COMPort.Size = new System.Drawing.Size(101, 21);
            this.comboBox_COMPort.TabIndex = 0;
            // 
            // checkBox_DebugLog
            // 
            this.checkBox_DebugLog.AutoSize = true;
            this.checkBox_DebugLog.Location = new System.Drawing.Point(12, 595);
            this.checkBox_DebugLog.Name = "checkBox_DebugLog";
            this.checkBox_DebugLog.Size = new System.Drawing.Size(128, 17);
            this.checkBox_DebugLog.TabIndex = 6;
            this.checkBox_DebugLog.Text = "Save output in log file";
            this.checkBox_DebugLog.UseVisualStyleBackColor = true;
            this.checkBox_DebugLog.Visible = false;
            // 
            // button_Start
            // 
            this.button_Start.Enabled = false;
            this.button_Start.Location = new System.Drawing.Point(411, 591);
            this.button_Start.Name = "button_Start";
            this.button_Start.Size = new System.Drawing.Size(75, 23);
            this.button_Start.TabIndex = 3;
            this.button_Start.Text = "Start";
            this.button_Start.UseVisualStyleBackColor = true;
            this.button_Start.Click += new System.EventHandler(this.button_Start_Click);
            // 
            // openFileDialog_OpenFile
            // 
            this.openFileDialog_OpenFile.Filter = "Hex files |*.hex";
            // 
            // process_FL7
            // 
            this.process_FL7.StartInfo.Domain = "";
            this.process_FL7.StartInfo.LoadUserProfile = false;
            this.process_FL7.StartInfo.Password = null;
            this.process_FL7.StartInfo.StandardErrorEncoding = null;
            this.process_FL7.StartInfo.StandardOutputEncoding = null;
            this.process_FL7.StartInfo.UserName = "";
            this.process_FL7.SynchronizingObject = this;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(20, 446);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(460, 12);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 4;
            // 
            // timer_ComPort
            // 
            this.timer_ComPort.Tick += new System.EventHandler(this.timer_ComPort_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(498, 623);
            this.Controls.Add(this.checkBox_DebugLog);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.button_Start);
            this.Controls.Add(this.groupBox_Settings);
            this.Controls.Add(this.groupBox_Prompt);
            this.Controls.Add(this.menuStrip_MainMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuStrip_MainMenu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FlashLoaderGUI";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppClosing);
            this.menuStrip_MainMenu.ResumeLayout(false);
            this.menuStrip_MainMenu.PerformLayout();
            this.groupBox_Prompt.ResumeLayout(false);
            this.groupBox_Settings.ResumeLayout(false);
            this.groupBox_Settings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Eight upper-case hex digits with zero padding; for example, 255 gives "000000FF".
        /// </summary>
        public static string UintHexStr(UInt32 parm)
        {
            return string.Format("{0:X8}", parm);
        }
        /// <summary>
        /// Trims the text and parses it as plain hex digits, so "10" gives 16. AllowHexSpecifier
        /// rejects a "0x" prefix, and a value above FFFFFFFF does not fit. Any exception, including
        /// one from null, returns false with Number set to 0.
        /// </summary>
        public static bool HexStr2Number(string hexstr, out UInt32 Number)
        {
            uint num = 0;
            bool done;
            try
            {
                num = uint.Parse(hexstr.Trim(), NumberStyles.AllowHexSpecifier);
                done = true;
            }
            catch
            {
                done = false;
            }
            Number = num;
            return done;
        }

        /// <summary>
        /// With Update false, as at startup, it only appends the port names. With Update true, it
        /// records the selected port text, clears the list, refills it, and reselects that text if
        /// it is still present; otherwise the first sorted entry stays selected.
        /// </summary>
        public void ComPortSetting(bool Update = false)
        {
            string[] Ports = new string[] { "" };
            string s = "";
            int i;

            try
            {
                Ports = System.IO.Ports.SerialPort.GetPortNames();

                if (Update)
                {
                    try
                    {
                        // Cannot get indication at first call of ComPortSetting
                        if (Ports == null)
                        {
                            richTextBox_OutputWindow.Text = "Return from ComPortSetting!";
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        richTextBox_OutputWindow.Text = "Error, Setting up COM Port 1!\r\n" + ex.Message;
                    }

                    // s stays empty when the list had no items, and then the reselect loop below
                    // can only match the empty placeholder entry.
                    if (comboBox_COMPort.Items.Count > 0)
                    {
                        s = comboBox_COMPort.SelectedItem.ToString();
                        comboBox_COMPort.Items.Clear();
                    }
                }

                //Fills the combo box with the COM ports
                foreach (string port in Ports)
                {
                    comboBox_COMPort.Items.Add(port);
                }
                // When no ports exist, a single empty entry is added so the list still has an item
                // for index 0.
                if (comboBox_COMPort.Items.Count == 0)
                {
                    comboBox_COMPort.Items.Add(string.Empty);
                }

                //Sort combobox items in ascending order
                comboBox_COMPort.Sorted = true;

                //Set combobox to first item
                if (comboBox_COMPort.Items.Count > 0)
                {
                    // Sorted is a string sort, so "COM10" comes before "COM2", and index 0 below
                    // is the first port in that order.
                    comboBox_COMPort.SelectedItem = 0;
                    //combobox SelectedIndex
                    comboBox_COMPort.SelectedIndex = 0;
                }

                // This runs after the list was sorted and index 0 selected, so a port that has
                // disappeared leaves the first entry selected.
                if (Update)
                {
                    // find the last user selected index in comboBox_COMPort and select it                
                    for (i = 0; i < comboBox_COMPort.Items.Count; i++)
                    {
                        if (comboBox_COMPort.Items[i].ToString() == s)
                        {
                            //Set current comboBox item
                            comboBox_COMPort.SelectedItem = i;
                            //Set current comboBox index
                            comboBox_COMPort.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to the output window and replace its whole text instead of being
                // appended.
                richTextBox_OutputWindow.Text = "Error, Setting up COM Port 2!\r\n" + ex.Message;
            }
        }

        /// <summary>
        /// The order of steps matters. The cfg is read first, because binding the select-mode combo
        /// fills the other combos from ModelNameArray. The mode is restored before baud rate, model
        /// and target type, so their lookups search the lists of the active mode. A bad patch code
        /// returns early, and any exception goes to the message box; either way the settings read
        /// after that point keep their defaults.
        /// </summary>
        private void ReadMyIniFile()
        {
            try
            {
                //Setup
                string filepath = System.IO.Directory.GetCurrentDirectory();
                filepath += IniFileName;
                Ini.IniFile MyIniFile = new Ini.IniFile(filepath);

                // A cfg file that cannot be read ends the process with exit code 1.
                if (!ReadModelNameCfgFile())
                {
                    Environment.Exit(1);
                }

                //Read user setting after last use                
                ComPortSetting();

                //Set default comport from INI file, where the list holds it
                int comport = comboBox_COMPort.FindString(MyIniFile.IniReadValue("Setup", "COMPort"));
                // FindString returns the index of the first item starting with the given text,
                // ignoring case, or -1 if none does.
                if (comport < comboBox_COMPort.Items.Count && comport >= 0)
                {
                    comboBox_COMPort.SelectedIndex = comport;
                }

                // Binding raises the select-mode handler while the baud rate and flash type lists
                // are still empty, so that handler takes its first-initialization path and fills
                // them.
                comboBox_SelectMode.DataSource = Enum.GetValues(typeof(SelectModeType));
                // Default Choice: Select by Model Name
                string selectmode = MyIniFile.IniReadValue("Setup", "SelectMode").Trim();
                if (selectmode != "")
                {
                    // IsDefined is case-sensitive, so "ModelName" is accepted but "modelname"
                    // keeps the default.
                    if (Enum.IsDefined(typeof(SelectModeType), selectmode))
                    {
                        selectModeType = (SelectModeType)Enum.Parse(typeof(SelectModeType), selectmode, true);
                    }
                    comboBox_SelectMode.DataSource = Enum.GetValues(typeof(SelectModeType));
                }
                // If this changes the selection, the mode handler runs again and swaps the baud
                // rate and flash type lists to that mode.
                comboBox_SelectMode.SelectedItem = selectModeType;
                if (comboBox_SelectMode.SelectedIndex == (int)SelectModeType.ModelName)
                {
                    comboBox_ModelName.Enabled = true;
                    comboBox_BaudRate.Enabled = false;
                    comboBox_FlashType.Enabled = false;
                }
                else
                {
                    comboBox_ModelName.Enabled = false;
                    comboBox_BaudRate.Enabled = true;
                    comboBox_FlashType.Enabled = true;
                }

                BaudrateIni = MyIniFile.IniReadValue("Setup", "BaudRate");
                if (BaudrateIni != "")
                {
                    // Going through uint removes surrounding spaces and leading zeros, so "
                    // 0115200" is looked up as "115200". Non-numeric text throws, and the outer
                    // catch ends the read.
                    uint baudrate = Convert.ToUInt32(BaudrateIni); // convert strings to an int
                    int i = comboBox_BaudRate.FindString(baudrate.ToString());
                    if (i < comboBox_BaudRate.Items.Count && i >= 0)
                    {
                        comboBox_BaudRate.SelectedItem = i;
                        comboBox_BaudRate.SelectedIndex = i;
                    }
                }

                PatchCodeIni = MyIniFile.IniReadValue("Setup", "PatchCode");
                // Only entries with exactly three comma fields are used, for example
                // "WR16,1000,FF". The empty piece after a trailing ';' or an empty value is
                // skipped.
                PatchCodeStrArray = PatchCodeIni.Split(';');
                if (PatchCodeStrArray.Length != 0)
                {
                    foreach (string x in PatchCodeStrArray)
                    {
                        string[] EachPatchCodeStrArray = x.Split(',');
                        if (EachPatchCodeStrArray.Length == 3)
                        {
                            // Fill in patch code information
                            FL7Class.PatchCodePrimType patchCodePrimType = FL7Class.PatchCodePrimType.UNKNOWN_PC_CMD;
                            UInt32 patchCodeAddress, patchCodeValue;

                            // Upper-casing and trimming let " wr16" match "WR16". A name that
                            // matches none of the four commands stays UNKNOWN_PC_CMD and is still
                            // added.
                            EachPatchCodeStrArray[0] = EachPatchCodeStrArray[0].ToUpper();
                            EachPatchCodeStrArray[0] = EachPatchCodeStrArray[0].Trim();

                            if (EachPatchCodeStrArray[0] == "RD16")
                            {
                                patchCodePrimType = FL7Class.PatchCodePrimType.READ16_REG_PC_CMD;
                            }
                            else if (EachPatchCodeStrArray[0] == "WR16")
                            {
                                patchCodePrimType = FL7Class.PatchCodePrimType.WRITE16_REG_PC_CMD;
                            }
                            if (EachPatchCodeStrArray[0] == "RD32")
                            {
                                patchCodePrimType = FL7Class.PatchCodePrimType.READ32_REG_PC_CMD;
                            }
                            else if (EachPatchCodeStrArray[0] == "WR32")
                            {
                                patchCodePrimType = FL7Class.PatchCodePrimType.WRITE32_REG_PC_CMD;
                            }

                            if (!HexStr2Number(EachPatchCodeStrArray[1], out patchCodeAddress))
                            {
                                // Error: Wrong value
                                UpdateRichTextBox("\nwrong address in patch code (ini file)");
                                // Returning here skips the rest of the patch entries and every
                                // setting read after this loop. Entries added before this one stay
                                // registered with fl7.
                                return;
                            }

                            if (!HexStr2Number(EachPatchCodeStrArray[2], out patchCodeValue))
                            {
                                // Error: Wrong value (4 Bytes max)
                                UpdateRichTextBox("\nwrong data in patch code (ini file)");
                                return;
                            }

                            // Entries are registered in the order they appear. For "WR16,1000,FF"
                            // the window shows "PatchCode  :
                            // WRITE16_REG_PC_CMD,00001000,000000FF".
                            fl7.AddPatchCode(patchCodePrimType, patchCodeAddress, patchCodeValue);
                            UpdateRichTextBox("\nPatchCode  : " + patchCodePrimType + "," + UintHexStr(patchCodeAddress) + "," + UintHexStr(patchCodeValue));
                        }
                    }
                }

                string TargetFreqIni = MyIniFile.IniReadValue("Setup", "TargetFreq").Trim();
                if (TargetFreqIni != "")
                {
                    // Trailing separators are removed before the exact-name check, so "NAME;" is
                    // tested as "NAME".
                    TargetFreqIni = TargetFreqIni.TrimEnd(',', ';', '.');
                    if (Enum.IsDefined(typeof(FL7Class.TargetFreqType), TargetFreqIni))
                    {
                        TargetFreq = (FL7Class.TargetFreqType)Enum.Parse(typeof(FL7Class.TargetFreqType), TargetFreqIni, true);
                    }
                }
                // Assigned even when the ini has no value, in which case fl7 receives the field's
                // current value.
                fl7.TargetFreq = TargetFreq;
                UpdateRichTextBox("\nTargetFreq : " + TargetFreq);

                string ResetModeIni = MyIniFile.IniReadValue("Setup", "ResetMode").Trim();
                if (ResetModeIni != "")
                {
                    ResetModeIni = ResetModeIni.TrimEnd(',', ';', '.');
                    if (Enum.IsDefined(typeof(FL7Class.ResetModeType), ResetModeIni))
                    {
                        ResetMode = (FL7Class.ResetModeType)Enum.Parse(typeof(FL7Class.ResetModeType), ResetModeIni, true);
                    }
                }
                fl7.ResetMode = ResetMode;
                UpdateRichTextBox("\nResetMode  : " + ResetMode);

                // In ModelName mode, selecting a model raises its handler, which selects that cfg
                // row's baud rate and flash type.
                string ModelNameIni = MyIniFile.IniReadValue("Setup", "ModelName").Trim();
                if (ModelNameIni != "")
                {
                    ModelNameIni = ModelNameIni.TrimEnd(',', ';', '.');
                    int i = comboBox_ModelName.FindString(ModelNameIni);
                    if (i < comboBox_ModelName.Items.Count && i >= 0)
                    {
                        comboBox_ModelName.SelectedIndex = i;
                    }
                }
                else
                {
                    // With no saved model name, the first cfg model is selected.
                    if (comboBox_ModelName.Items.Count > 0)
                    {
                        //combobox SelectedIndex
                        comboBox_ModelName.SelectedItem = 0;
                        //Set combobox to first item
                        comboBox_ModelName.SelectedIndex = 0;
                    }
                }

                // This sets both the combo index, which raises the flash type handler, and
                // TargetType directly when the text is an exact enum member name.
                string TargetTypeIni = MyIniFile.IniReadValue("Setup", "TargetType").Trim();
                if (TargetTypeIni != "")
                {
                    TargetTypeIni = TargetTypeIni.TrimEnd(',', ';', '.');
                    int i = comboBox_FlashType.FindString(TargetTypeIni);
                    if (i < comboBox_FlashType.Items.Count && i >= 0)
                    {
                        comboBox_FlashType.SelectedIndex = i;
                    }

                    if (Enum.IsDefined(typeof(FL7Class.TargetType), TargetTypeIni))
                    {
                        TargetType = (FL7Class.TargetType)Enum.Parse(typeof(FL7Class.TargetType), TargetTypeIni, true);
                    }
                }
                
                string DotNetFrameworkVerIni = MyIniFile.IniReadValue("Setup", "DotNETFrameworkVersion");                
                string DotNetServicePackIni = MyIniFile.IniReadValue("Setup", "DotNETServicePack");

                // The values from the ini win, and the registry supplies only those that are
                // empty.
                DotNetFrameworkVersionInstalled(DotNetFrameworkVerIni, DotNetServicePackIni);
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including the stack trace.
                MessageBox.Show("Ini File exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Fills the model list with every cfg field 0 in file order, the baud rate list with the
        /// distinct field 1 values, and the flash type list with the distinct field 2 values, each
        /// in first-seen order. For rows (A,115200,X), (B,115200,Y), (C,9600,X) this gives baud
        /// rates [115200, 9600] and flash types [X, Y]. Any exception shows a message and ends the
        /// process.
        /// </summary>
        private void SetupModelNameComportFlashType()
        {
            try
            {
                bool found = false;

                comboBox_ModelName.Items.Clear();
                comboBox_BaudRate.Items.Clear();
                comboBox_FlashType.DataSource = null;

                int j = 0;                

                // Distinct flash types are collected in order of first appearance, and j counts
                // the filled slots.
                // An empty model list has no row 0 and ends in the catch below.
                FlashTypeArray = new string[ModelNameArray[0].Length > 0 ? ModelNameArray.Count : 0];
                for (int i = 0; i < ModelNameArray.Count; i ++)
                {
                    // find the model name, baudrate, flashtype
                    comboBox_ModelName.Items.Add(ModelNameArray[i][0]);
                    // Checks for duplicates with a linear search over the items already added,
                    // comparing exact text.
                    for (int k = 0; k < comboBox_BaudRate.Items.Count; k ++)
                    {
                        if (ModelNameArray[i][1] == comboBox_BaudRate.Items[k].ToString())
                        {
                            found = true;
                        }
                    }
                    if (found == false)
                    {
                        comboBox_BaudRate.Items.Add(ModelNameArray[i][1]);
                    }
                    found = false;

                    for (int l = 0; l < FlashTypeArray.Length; l ++)
                    {
                        if (ModelNameArray[i][2] == FlashTypeArray[l])
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        FlashTypeArray[j] = ModelNameArray[i][2];
                        j ++;
                    }
                    found = false;                    
                }

                // Shrinks the array to the j filled slots, so the bound list has no null entries.
                Array.Resize(ref FlashTypeArray, j);
                // Binding selects the first entry, and the flash type handler then parses that
                // text as a TargetType member, ignoring case.
                comboBox_FlashType.DataSource = FlashTypeArray;

                //Set combobox to first item
                if (comboBox_FlashType.Items.Count > 0)
                {                    
                    comboBox_FlashType.SelectedItem = 0;
                    comboBox_FlashType.SelectedIndex = 0;
                }

                if (comboBox_BaudRate.Items.Count > 0)
                {                    
                    //combobox SelectedIndex
                    comboBox_BaudRate.SelectedItem = 0;
                    comboBox_BaudRate.SelectedIndex = 0;
                }
            }
             catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\nCFG file empty or not filled in correctly!");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Creates the file with a [Setup] header if it is missing, so the values go into that
        /// section. Every settings combo but the model name must have a selected item here, since
        /// each SelectedItem is converted to text. The model name has none when the saved one is not
        /// in the cfg or the ini was not read to its end, and is then written empty.
        /// </summary>
        private void WriteMyIniFile()
        {
            //Setup
            string filepath = System.IO.Directory.GetCurrentDirectory();
            // This must match the path ReadMyIniFile reads, so both are built from the current
            // directory and IniFileName.
            filepath += IniFileName;

            if (!File.Exists(filepath))
            {
                using (StreamWriter writer = new StreamWriter(filepath, false))
                {
                    writer.WriteLine("## " + IniFileName + " ##");
                    writer.WriteLine("[Setup]");
                    writer.Close();
                }
            }

            Ini.IniFile MyIniFile = new Ini.IniFile(filepath);

            MyIniFile.IniWriteValue("Setup", "SelectMode", comboBox_SelectMode.SelectedItem.ToString());
            MyIniFile.IniWriteValue("Setup", "ModelName", Convert.ToString(comboBox_ModelName.SelectedItem));                                                
            MyIniFile.IniWriteValue("Setup", "COMPort", comboBox_COMPort.SelectedItem.ToString());
            MyIniFile.IniWriteValue("Setup", "BaudRate", comboBox_BaudRate.SelectedItem.ToString());
            MyIniFile.IniWriteValue("Setup", "TargetType", comboBox_FlashType.SelectedItem.ToString());
            MyIniFile.IniWriteValue("Setup", "TargetFreq", Enum.GetName(typeof(FL7Class.TargetFreqType), TargetFreq));
            MyIniFile.IniWriteValue("Setup", "ResetMode", Enum.GetName(typeof(FL7Class.ResetModeType), ResetMode));
            // Once these are written, later runs take these values from the ini rather than from
            // the registry.
            MyIniFile.IniWriteValue("Setup", "DotNETFrameworkVersion", FL7DotNetFrameworkVer);
            MyIniFile.IniWriteValue("Setup", "DotNETServicePack", FL7DotNetServicePack);
        }
        
        #region GUI_Feature
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Start is enabled only after the dialog returns OK for a file that exists.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if ((openFileDialog_OpenFile.ShowDialog() == DialogResult.OK) && File.Exists((openFileDialog_OpenFile.FileName)))
            {
                // Enable button_Flash after input file selection
                button_Start.Enabled = true;
                // read supplied input file as a program
                fileName = openFileDialog_OpenFile.FileName;
                UpdateRichTextBox("Input file:\n");                
                UpdateRichTextBox(fileName);
                UpdateRichTextBox("\n");
            }
        }        

        /// <summary>
        /// Clears the window, copies the combo selections and the ini-derived settings into fl7,
        /// then calls FL7Program with the chosen file.
        /// </summary>
        private void button_Start_Click(object sender, EventArgs e)
        {
            richTextBox_OutputWindow.Clear();
            UpdateRichTextBox("Input file:\n");            
            UpdateRichTextBox(fileName);
            UpdateRichTextBox("\n");

            // The selected text in either mode is turned into a number; for example, "115200"
            // gives 115200.
            fl7.Baudrate = Convert.ToUInt32(comboBox_BaudRate.SelectedItem.ToString());
            // The port number is the digits that end the port's name: "COM12" and "/dev/ttyUSB12"
            // give 12.
            fl7.ComPort = Convert.ToUInt32(System.Text.RegularExpressions.Regex.Match(comboBox_COMPort.SelectedItem.ToString(), "[0-9]+$").Value);
            // ResetMode and TargetFreq come from the ini or their defaults. They are set again
            // here alongside the values read from the combos.
            fl7.ResetMode = ResetMode;
            fl7.TargetFreq = TargetFreq;
            // only support sector erase
            fl7.OnlyProgramInUseRegions = FL7Class.EraseMethodType.SECTOR_ERASE_METHOD;            
            // TargetType follows the flash type combo through its selection handler in both modes.
            fl7.Target = TargetType;
            // start to flash target
            fl7.FL7Program(fileName);
        }        
        
        /// <summary>
        /// Begin, end and status events add a new line. Per-address events rewrite the last line
        /// through UpdateRichTextBoxProgress and move the progress bar, so progress updates in
        /// place. Events without a case are ignored.
        /// </summary>
        private void fl7_EventCB(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                // Downlaoding Flashloader
                case FL7Class.ProgressEventType.BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    UpdateRichTextBox("\nBegin download flashloader");                    
                    break;

                case FL7Class.ProgressEventType.DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    UpdateRichTextBox("\nDownload flashloader progress");                    
                    break;

                case FL7Class.ProgressEventType.END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    UpdateRichTextBox("\nEnd download flashloader");
                    break;

                // Programming                
                case FL7Class.ProgressEventType.BEGIN_PROGRAMMING_PROGRSS_EVENT:
                    UpdateRichTextBox("\nBegin Programming\n");                    
                    break;

                case FL7Class.ProgressEventType.PROGRAMMING_PROGRSS_EVENT:
                    // Start, size and current address are each printed as eight hex digits, for
                    // example "Progress : 00000000, 00010000, 00004000".
                    String s1 = "Progress : ";
                    s1 += String.Format("{0:X8}", Message.ProgressInd.Start);
                    s1 += ", ";
                    s1 += String.Format("{0:X8}", Message.ProgressInd.Size);
                    s1 += ", ";
                    s1 += String.Format("{0:X8}", Message.ProgressInd.CurrentAddr);                    
                    UpdateRichTextBoxProgress(s1);
                    // progressBar keeps its default range of 0 to 100, and ProgressBar.Value
                    // throws for a value outside that range.
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    break;

                case FL7Class.ProgressEventType.END_PROGRAMMING_PROGRSS_EVENT:
                    UpdateRichTextBox("\nEnd programming");                    
                    break;

                // ReadBack
                case FL7Class.ProgressEventType.BEGIN_READ_BACK_PROGRSS_EVENT:
                    UpdateRichTextBox("\nBegin read back\n");
                    break;

                case FL7Class.ProgressEventType.READ_BACK_PROGRSS_EVENT:
                    String s2 = "Progress : ";
                    s2 += String.Format("{0:X8}", Message.ProgressInd.Start);
                    s2 += ", ";
                    s2 += String.Format("{0:X8}", Message.ProgressInd.Size);
                    s2 += ", ";
                    s2 += String.Format("{0:X8}", Message.ProgressInd.CurrentAddr);                    
                    UpdateRichTextBoxProgress(s2);
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    break;

                case FL7Class.ProgressEventType.END_READ_BACK_PROGRSS_EVENT:
                    UpdateRichTextBox("\nEnd read back");                    
                    break;

                // Erasing
                case FL7Class.ProgressEventType.BEGIN_ERASE_PROGRESS_EVENT:
                    UpdateRichTextBox("\nBegin erase\n");
                    break;

                case FL7Class.ProgressEventType.ERASE_CHIP_PROGRESS_EVENT:
                    UpdateRichTextBox("\nErase chip");
                    break;

                case FL7Class.ProgressEventType.ERASE_SECTOR_PROGRESS_EVENT:
                    String s3 = "Progress : ";
                    s3 += String.Format("{0:X8}", Message.ProgressInd.Start);
                    s3 += ", ";
                    s3 += String.Format("{0:X8}", Message.ProgressInd.Size);
                    s3 += ", ";
                    s3 += String.Format("{0:X8}", Message.ProgressInd.CurrentAddr);                    
                    UpdateRichTextBoxProgress(s3);
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    break;

                case FL7Class.ProgressEventType.END_ERASE_PROGRESS_EVENT:
                    UpdateRichTextBox("\nEnd erase");
                    break;

                // CRC32 
                case FL7Class.ProgressEventType.BEGIN_CALC_CRC32_PROGRESS_EVENT:
                    UpdateRichTextBox("\nBegin calc CRC32\n");
                    break;

                case FL7Class.ProgressEventType.CALC_CRC32_PROGRESS_EVENT:
                    UpdateRichTextBox("\nCalc CRC32 progress");
                    break;

                case FL7Class.ProgressEventType.CRC32_RESULT_PROGRESS_EVENT:
                    // Replaces the last line with both CRC values as eight hex digits each.
                    String s4 = "CRC32 Result TgCrc32=";
                    s4 += String.Format("{0:X8}", Message.ProgressEventCrc32Ind.TargetCrc);
                    s4 += " FileCrc32= ";
                    s4 += String.Format("{0:X8}", Message.ProgressEventCrc32Ind.FileCrc);
                    UpdateRichTextBoxProgress(s4);
                    break;

                case FL7Class.ProgressEventType.CRC32_OK_PROGRESS_EVENT:
                    UpdateRichTextBox("\nCRC32 OK");
                    break;

                case FL7Class.ProgressEventType.CRC32_ERROR_PROGRESS_EVENT:
                    UpdateRichTextBox("\nCRC32 ERROR");
                    break;

                case FL7Class.ProgressEventType.END_CALC_CRC32_PROGRESS_EVENT:
                    UpdateRichTextBox("\nEND CALC CRC32");
                    break;


                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    UpdateRichTextBox("\nError Code : ");
                    // The code text is appended to the same line as "Error Code : ".
                    ShowErrorMessage(Message.ProgressErrorCodeInd.ErrorCode);
                    break;

                case FL7Class.ProgressEventType.THREAD_BEGIN_EVENT:
                    UpdateRichTextBox("\nThread begin");
                    break;

                case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    UpdateRichTextBox("\nThread end");
                    break;

                case FL7Class.ProgressEventType.TARGET_NOT_BOOT_MODE_PROGRESS_EVENT:
                    UpdateRichTextBox("\nTarget not in boot mode");
                    break;

                case FL7Class.ProgressEventType.TARGET_IN_BOOT_MODE_PROGRESS_EVENT:
                    UpdateRichTextBox("\nTarget in boot mode");
                    break;

                default:
                    break;
            }
        }
        
        /*
         * Purpose: Updates the output window
         */
        private void UpdateRichTextBox(string text)
        {

            // From another thread, Invoke runs this method on the UI thread and waits for it to
            // finish, so appended pieces keep their order.
            if (richTextBox_OutputWindow.InvokeRequired)
            {
                SetStringDelegate method = new SetStringDelegate(UpdateRichTextBox);
                Invoke(method, new object[] { text });
            }
            else
            {
                //Set text
                richTextBox_OutputWindow.Text += text;
                //Set cursor to end of text
                richTextBox_OutputWindow.SelectionStart += richTextBox_OutputWindow.Text.Length;
                //Scroll to end of cursor
                richTextBox_OutputWindow.ScrollToCaret();
            }
        }

        /*
         * Purpose: Updates the output window with the progress 
         */
        private void UpdateRichTextBoxProgress(string text)
        {
            // Uses the same Invoke pattern as UpdateRichTextBox, so progress lines stay in step
            // with appended lines.
            if (richTextBox_OutputWindow.InvokeRequired)
            {
                SetStringDelegate method = new SetStringDelegate(UpdateRichTextBoxProgress);
                Invoke(method, new object[] { text });
            }
            else
            {
                // Replaces everything after the last newline. After "Begin Programming\n" the last
                // line is empty, so the first progress text fills it and each later one overwrites
                // it.
                string[] x = richTextBox_OutputWindow.Text.Split('\n');
                x[x.Length - 1] = text;
                richTextBox_OutputWindow.Text = String.Join("\n", x);
                richTextBox_OutputWindow.Text.Remove(richTextBox_OutputWindow.Text.Length - 1);
                //Set cursor to end of text
                richTextBox_OutputWindow.SelectionStart += richTextBox_OutputWindow.Text.Length;
                //Scroll to end of cursor
                richTextBox_OutputWindow.ScrollToCaret();
            }
        }
        /*
         * Purpose: Updates the progress bar
         */
        private void UpdateProgressBar(int percent)
        {
            // Marshals to the UI thread in the same way as the text updates before setting the
            // value.
            if (progressBar.InvokeRequired)
            {
                SetIntDelegate method = new SetIntDelegate(UpdateProgressBar);
                Invoke(method, new object[] { percent });
            }
            else
            {
                progressBar.Value = percent;
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shown modally, then disposed once it closes.
            AboutBox about = new AboutBox();
            about.ShowDialog();
            about.Dispose();
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Shown modally, then disposed once it closes.
            HelpForm help = new HelpForm();
            help.ShowDialog();
            help.Dispose();
        }

        private void ShowErrorMessage(FL7Class.ErrorCodeType Error)
        {
            // Values up to ERR_VERIFY_PATCH_ERROR print their enum name; larger values print the
            // number as an Int16.
            if (Error <= FL7Class.ErrorCodeType.ERR_VERIFY_PATCH_ERROR)
            {
                UpdateRichTextBox(Convert.ToString(Error));
            }
            else
            {
                UpdateRichTextBox("Unknown error code " + Convert.ToInt16(Error));
            }
        }
        #endregion        

        #region READ_CFG_and_COM_Port_COMMAND
        private void AppClosing(object sender, FormClosingEventArgs e)
        {
            // The timer is stopped before the current selections are saved to the ini.
            timer_ComPort.Stop();
            timer_ComPort.Enabled = false;
            WriteMyIniFile();
        }

        /// <summary>
        /// Every line must contain exactly six double quotes and, after they are removed, exactly
        /// two commas. Any other line shows its line number and ends the process, and so does an
        /// empty line. A missing or unreadable file returns false.
        /// </summary>
        private bool ReadModelNameCfgFile()
        {
            try
            {
                string filepath = System.IO.Directory.GetCurrentDirectory();
                filepath += CfgFileName;

                int linenumber = 0;

                string str;
                StreamReader sr = new StreamReader(filepath);
                while ((str = sr.ReadLine()) != null)
                {
                    int quoteCount, quoteIndex;
                    quoteCount = 0;
                    quoteIndex = 0;
                    linenumber ++;

                    // Each search restarts one past the last quote found, so every quote is
                    // counted once.
                    while((quoteIndex = str.IndexOf('\"', quoteIndex)) != -1)
                    {
                        quoteCount ++;
                        quoteIndex ++;
                    }                    
                    str = str.Replace("\"", "");

                    int commaCount, commaIndex;
                    commaCount = 0;
                    commaIndex = 0;
                    // Commas are counted after quotes are removed, so a comma inside a quoted
                    // field counts too; "A,B","1","X" has three and is rejected.
                    while((commaIndex = str.IndexOf(',', commaIndex)) != -1)
                    {
                        commaCount ++;
                        commaIndex ++;
                    }                    

                    // 6 = 3 * 2
                    if (quoteCount != 6 || commaCount != 2)
                    {
                        MessageBox.Show("CFG format NOT corrrect in line " + linenumber + "\nFormat: \"Model Name\",\"COM Port\", \"Flash Type\" !");
                        Environment.Exit(1);
                    }
                    
                    // Text outside the quotes is kept, so a space after a comma becomes part of
                    // the next field; "A", "1", "X" gives " 1" as the second field.
                    ModelNameArray.Add(str.Split(','));
                }
                sr.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read CFG file exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only in ModelName mode, this finds the first cfg row whose name equals the selection and
        /// selects the baud rate and flash type items that start with that row's fields.
        /// </summary>
        private void comboBox_ModelName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            var model_name_string = (string)cb.SelectedItem;

            int index;
            bool found = FindCfgMatch(out index, 0, model_name_string);
            if (found && comboBox_SelectMode.SelectedIndex == (int)SelectModeType.ModelName)
            {
                int i = comboBox_BaudRate.FindString(ModelNameArray[index][1]);
                if (i < comboBox_BaudRate.Items.Count && i >= 0)
                {
                    comboBox_BaudRate.SelectedIndex = i;
                }

                i = comboBox_FlashType.FindString(ModelNameArray[index][2]);
                if (i < comboBox_FlashType.Items.Count && i >= 0)
                {
                    comboBox_FlashType.SelectedIndex = i;
                }               
            }
        }
              
        /// <summary>
        /// A linear search that compares column ComboBoxNo exactly and case-sensitively. It returns
        /// the first matching row, so with duplicate names the earliest wins. On a miss, index ends
        /// equal to the row count.
        /// </summary>
        private bool FindCfgMatch(out int index, int ComboBoxNo, string ComboBoxText)
        {
            index = 0;
            bool found = false;

            while (index < ModelNameArray.Count)
            {
                if (ModelNameArray[index][ComboBoxNo] == ComboBoxText)
                {
                    found = true;
                    break;
                }
                index ++;
            }
            return found;
        }

        /// <summary>
        /// When either list is empty, as during startup, it only fills the lists for the selected
        /// mode. Otherwise it saves the indexes of the mode being left, swaps in the other mode's
        /// lists, and restores that mode's saved indexes. For example, switching away from
        /// ModelName with baud index 2 stores 2 in BaudRateIndex[0], which is restored when
        /// ModelName is chosen again.
        /// </summary>
        private void comboBox_SelectMode_SelectedIndexChanged(object sender, EventArgs e)
        {            
            if (comboBox_BaudRate.Items.Count == 0 || comboBox_FlashType.Items.Count == 0)
            {
                // UI First Initialization
                // Select by ModelName
                if (comboBox_SelectMode.SelectedIndex == (int)SelectModeType.ModelName)
                {
                    SetupModelNameComportFlashType();
                }
                else
                {
                    ReplaceComboBoxToAllBaudRate();
                    ReplaceComboBoxToAllFlashType();
                }
            }
            else
            {                
                // Saved because SetupModelNameComportFlashType clears the model list before
                // refilling it.
                ModelNameIndex = comboBox_ModelName.SelectedIndex;                                
                // Select by ModelName: Model Name, Com Port, Flash Type
                if (comboBox_SelectMode.SelectedIndex == (int)SelectModeType.ModelName)
                {
                    // Save user setting
                    BaudRateIndex[1] = comboBox_BaudRate.SelectedIndex;
                    FlashTypeIndex[1] = comboBox_FlashType.SelectedIndex;

                    comboBox_ModelName.Enabled = true;
                    comboBox_BaudRate.Enabled = false;
                    comboBox_FlashType.Enabled = false;

                    // baudrate, flashtype
                    SetupModelNameComportFlashType();

                    // Each restored index is range-checked because the cfg lists and the full
                    // lists differ in length.
                    if (BaudRateIndex[0] < comboBox_BaudRate.Items.Count && BaudRateIndex[0] >= 0)
                    {
                        comboBox_BaudRate.SelectedIndex = BaudRateIndex[0];
                    }
                    if (FlashTypeIndex[0] < comboBox_FlashType.Items.Count && FlashTypeIndex[0] >= 0)
                    {
                        comboBox_FlashType.SelectedIndex = FlashTypeIndex[0];
                    }                    
                }
                // Select by BaudRate and TargetType: Com Port, BaudRate, Flash Type
                else
                {
                    // Save user setting
                    BaudRateIndex[0] = comboBox_BaudRate.SelectedIndex;
                    FlashTypeIndex[0] = comboBox_FlashType.SelectedIndex;

                    comboBox_ModelName.Enabled = false;
                    comboBox_BaudRate.Enabled = true;
                    comboBox_FlashType.Enabled = true;                    

                    ReplaceComboBoxToAllBaudRate();
                    ReplaceComboBoxToAllFlashType();
                    if (BaudRateIndex[1] < comboBox_BaudRate.Items.Count && BaudRateIndex[1] >= 0)
                    {
                        comboBox_BaudRate.SelectedIndex = BaudRateIndex[1];
                    }
                    if (FlashTypeIndex[1] < comboBox_FlashType.Items.Count && FlashTypeIndex[1] >= 0)
                    {
                        comboBox_FlashType.SelectedIndex = FlashTypeIndex[1];
                    }
                }
                
                // already saved
                if (ModelNameIndex < comboBox_ModelName.Items.Count && ModelNameIndex >= 0)
                {
                    // In ModelName mode the list was rebuilt with no selection, so this raises the
                    // model handler. Where that row's values are found, its baud rate and flash
                    // type replace the indexes restored above.
                    comboBox_ModelName.SelectedIndex = ModelNameIndex;
                }
            }
        }

        /// <summary>
        /// Does the same lookup as the model selection handler when the combo becomes enabled, so
        /// the baud rate and flash type follow the selected model again.
        /// </summary>
        private void comboBox_ModelName_EnabledChanged(object sender, EventArgs e)
        {            
            ComboBox cb = (ComboBox)sender;
            var model_name_string = (string)cb.SelectedItem;

            if (cb.Enabled)
            {
                int index;
                bool found = FindCfgMatch(out index, 0, model_name_string);
                if (found && comboBox_SelectMode.SelectedIndex == (int)SelectModeType.ModelName)
                {
                    int i = comboBox_BaudRate.FindString(ModelNameArray[index][1]);
                    if (i < comboBox_BaudRate.Items.Count && i >= 0)
                    {
                        comboBox_BaudRate.SelectedIndex = i;
                    }

                    i = comboBox_FlashType.FindString(ModelNameArray[index][2]);
                    if (i < comboBox_FlashType.Items.Count && i >= 0)
                    {
                        comboBox_FlashType.SelectedIndex = i;
                    }
                }
            }
        }           
                      
        /// <summary>
        /// Parses the selected text as a TargetType member, ignoring case. In BaudRateFlashType
        /// mode the items are enum values, so their text is the member name.
        /// </summary>
        private void comboBox_FlashType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox_FlashType.SelectedItem != null)
            {
                TargetType = (FL7Class.TargetType)Enum.Parse(typeof(FL7Class.TargetType), comboBox_FlashType.SelectedItem.ToString(), true);
            }
        }

        /// <summary>
        /// Uses the last subkey name under NDP, drops its first character and parses the rest with
        /// the invariant culture, so "v4.0" gives 4. The SP value of that subkey is read as the
        /// service pack, with 0 when it is absent.
        /// </summary>
        public double DotNetFrameworkVersionInstalled(string DotNetFrameworkVerIni, string DotNetServicePackIni)
        {            
            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");            
            string[] keyNames = baseKey.GetSubKeyNames();            
            double max_ver = Convert.ToDouble(keyNames[keyNames.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
            RegistryKey subKey = baseKey.OpenSubKey(keyNames[keyNames.Length - 1]);
            int service_pack = Convert.ToInt32(subKey.GetValue("SP", 0));            
            subKey.Close();
            baseKey.Close();

            // The ini's values are kept for saving, and the installed ones fill those it lacks.
            FL7DotNetFrameworkVer = DotNetFrameworkVerIni;
            FL7DotNetServicePack = DotNetServicePackIni;

            if (DotNetFrameworkVerIni == "")
            {
                // Uses the current culture's number format, so 4.0 is stored as "4".
                FL7DotNetFrameworkVer = max_ver.ToString();
            }

            if (DotNetServicePackIni == "")
            {
                FL7DotNetServicePack = service_pack.ToString();
            }

            return max_ver;
        }

        /// <summary>
        /// Refills the list from BaudRates and selects BaudRateIndex[1] when it is in range;
        /// otherwise the list is left with no selection.
        /// </summary>
        public void ReplaceComboBoxToAllBaudRate()
        {            
            comboBox_BaudRate.Items.Clear();            
            foreach (string x in BaudRates)
            {
                comboBox_BaudRate.Items.Add(x);
            }
            comboBox_BaudRate.SelectedItem = BaudRateIndex[1];
            if (BaudRateIndex[1] < comboBox_BaudRate.Items.Count && BaudRateIndex[1] >= 0)
            {
                comboBox_BaudRate.SelectedIndex = BaudRateIndex[1];
            }
        }

        public void ReplaceComboBoxToAllFlashType()
        {            
            comboBox_FlashType.DataSource = null;
            // The list is cleared first and then bound to every TargetType value in value order.
            // Binding raises the flash type handler before FlashTypeIndex[1] is applied.
            comboBox_FlashType.DataSource = Enum.GetValues(typeof(FL7Class.TargetType));
            comboBox_FlashType.SelectedItem = FlashTypeIndex[1];
            if (FlashTypeIndex[1] < comboBox_FlashType.Items.Count && FlashTypeIndex[1] >= 0)
            {                
                comboBox_FlashType.SelectedIndex = FlashTypeIndex[1];
            }
        }

        private void timer_ComPort_Tick(object sender, EventArgs e)
        {
            // Rebuilds the port list while keeping the user's selected port if it still exists.
            if (timer_ComPort.Enabled)
            {
                // Rolling Update available COM Port
                ComPortSetting(true);
            }
        }
        #endregion
    }
}
