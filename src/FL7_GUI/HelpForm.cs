/*
 * Shows a fixed-size dialog with read-only help text on the steps for programming a target and on
 * the layout of ModelName.cfg and FlashLoaderGUI.ini; the text is set once in InitializeComponent,
 * and Close, also the accept key, ends the dialog with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace FL7_GUI
{
    /// <summary>
    /// Help > Help: how to use the window, ModelName.cfg and the FlashLoaderGUI.ini keys.
    /// </summary>
    public class HelpForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox_Help;
        private System.Windows.Forms.Button button_Close;

        public HelpForm()
        {
            InitializeComponent();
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
        private void InitializeComponent()
        {
            this.textBox_Help = new System.Windows.Forms.TextBox();
            this.button_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox_Help
            // 
            this.textBox_Help.Location = new System.Drawing.Point(12, 12);
            this.textBox_Help.Multiline = true;
            this.textBox_Help.Name = "textBox_Help";
            this.textBox_Help.ReadOnly = true;
            this.textBox_Help.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Help.Size = new System.Drawing.Size(460, 300);
            this.textBox_Help.TabIndex = 1;
            this.textBox_Help.Text = "Programming the target:\r\n" +
                "1. File > Open file: choose the Intel-Hex file to program.\r\n" +
                "2. Select: ModelName takes the baud rate and target type from the chosen model; " +
                "BaudRateFlashType lets you choose every baud rate and target type.\r\n" +
                "3. Choose the model, or the baud rate and target type, and the COM port.\r\n" +
                "4. Start: the output window and the progress bar follow the programming.\r\n\r\n" +
                "ModelName.cfg, beside the program: one model a line, " +
                "\"Model Name\",\"Baud Rate\",\"Target Type\".\r\n\r\n" +
                "FlashLoaderGUI.ini, section [Setup]: COMPort, SelectMode, BaudRate, ModelName, " +
                "TargetType, TargetFreq, ResetMode and PatchCode (TYPE,ADDRESS,VALUE;... with " +
                "TYPE RD16, WR16, RD32 or WR32 and hex numbers). The settings are saved on exit.";
            // 
            // button_Close
            // 
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Close.Location = new System.Drawing.Point(397, 322);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(75, 23);
            this.button_Close.TabIndex = 0;
            this.button_Close.Text = "Close";
            this.button_Close.UseVisualStyleBackColor = true;
            // 
            // HelpForm
            // 
            this.AcceptButton = this.button_Close;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 357);
            this.Controls.Add(this.textBox_Help);
            this.Controls.Add(this.button_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Help";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
