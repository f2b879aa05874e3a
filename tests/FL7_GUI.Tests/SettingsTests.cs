/*
 * Checks how MainForm fills and keeps its port, mode, model, baud rate and target type choices:
 * from ModelName.cfg and FlashLoaderGUI.ini at start, through combo box changes, and back into the
 * ini when the window closes. Changes are made by setting SelectedIndex, so the form's own change
 * handlers run, and closing goes through the exit menu handler.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using FL7Library;
using Xunit;

namespace FL7_GUI.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Gives the combo box's selected item as text, or null when nothing is selected.
        /// </summary>
        private static string Selected(MainForm form, string combo)
        {
            object item = FormAccess.Get<ComboBox>(form, combo).SelectedItem;
            return item == null ? null : item.ToString();
        }

        [Fact]
        public void ChoosingAModelSetsItsBaudRateAndTargetType()
        {
            using (var dir = new WorkDir())
            using (var form = new MainForm())
            {
                // With no ini, the first cfg model is chosen and some port is selected; running
                // the port timer's handler once must not write an error.
                Assert.Equal("Model_A", Selected(form, "comboBox_ModelName"));
                Assert.NotNull(Selected(form, "comboBox_COMPort"));
                FormAccess.Click(form, "timer_ComPort_Tick");
                Assert.DoesNotContain("Error", FormAccess.Output(form));

                FormAccess.Get<ComboBox>(form, "comboBox_ModelName").SelectedIndex = 1;

                // Index 1 is Model_B, whose cfg line sets 57600 and SC14452_EXT_SPI_FLASH_BMC, and
                // the form's TargetType field follows that choice.
                Assert.Equal("57600", Selected(form, "comboBox_BaudRate"));
                Assert.Equal("SC14452_EXT_SPI_FLASH_BMC", Selected(form, "comboBox_FlashType"));
                Assert.Equal(FL7Class.TargetType.SC14452_EXT_SPI_FLASH_BMC, FormAccess.Get<FL7Class.TargetType>(form, "TargetType"));
            }
        }

        [Fact]
        public void SwitchingModesKeepsEachModesOwnChoices()
        {
            using (var dir = new WorkDir())
            using (var form = new MainForm())
            {
                var mode = FormAccess.Get<ComboBox>(form, "comboBox_SelectMode");
                FormAccess.Get<ComboBox>(form, "comboBox_ModelName").SelectedIndex = 1;
                // Mode 1 is BaudRateFlashType, where the baud rate and target type are chosen
                // freely.
                mode.SelectedIndex = 1;
                FormAccess.Get<ComboBox>(form, "comboBox_BaudRate").SelectedIndex = 4;
                FormAccess.Get<ComboBox>(form, "comboBox_FlashType").SelectedIndex = 8;

                // Back in mode 0 the model's values return; back in mode 1, the free choices made
                // before, 9600 and SC14450_EXT_SPI_FLASH_BMC, return.
                mode.SelectedIndex = 0;
                Assert.Equal("Model_B", Selected(form, "comboBox_ModelName"));
                Assert.Equal("57600", Selected(form, "comboBox_BaudRate"));
                Assert.Equal("SC14452_EXT_SPI_FLASH_BMC", Selected(form, "comboBox_FlashType"));

                mode.SelectedIndex = 1;
                Assert.Equal("9600", Selected(form, "comboBox_BaudRate"));
                Assert.Equal("SC14450_EXT_SPI_FLASH_BMC", Selected(form, "comboBox_FlashType"));
            }
        }

        [Fact]
        public void SettingsAreReadFromTheIni()
        {
            // Picks the last serial port name in ordinal order, or an empty string on a machine
            // without ports.
            string port = SerialPort.GetPortNames().OrderBy(p => p, StringComparer.Ordinal).LastOrDefault() ?? "";
            using (var dir = new WorkDir("[Setup]\nCOMPort=" + port + "\nSelectMode=BaudRateFlashType\nBaudRate=19200\n" +
                                         "ModelName=Model_C\nTargetType=SC14450_EXT_SPI_FLASH_BMC\nTargetFreq=FREQ_24MHZ\n" +
                                         "ResetMode=JUMP2START_ADDR_MODE\nPatchCode=WR16,1A,FF;RD32,20,0\n"))
            using (var form = new MainForm())
            {
                Assert.Equal(port, Selected(form, "comboBox_COMPort"));
                Assert.Equal("BaudRateFlashType", Selected(form, "comboBox_SelectMode"));
                Assert.Equal("19200", Selected(form, "comboBox_BaudRate"));
                Assert.Equal("Model_C", Selected(form, "comboBox_ModelName"));
                Assert.Equal("SC14450_EXT_SPI_FLASH_BMC", Selected(form, "comboBox_FlashType"));
                string output = FormAccess.Output(form);
                // Each patch code is echoed with its full type name and its eight-digit hex
                // address and value, so RD32 with value 0 shows as zeros.
                Assert.Contains("PatchCode  : WRITE16_REG_PC_CMD,0000001A,000000FF", output);
                Assert.Contains("PatchCode  : READ32_REG_PC_CMD,00000020,00000000", output);
                Assert.Contains("TargetFreq : FREQ_24MHZ", output);
                Assert.Contains("ResetMode  : JUMP2START_ADDR_MODE", output);
            }
        }

        [Fact]
        public void UnknownPortAndBadPatchCodeInTheIni()
        {
            // COM99 is not expected among the machine's ports: the form must still select a port,
            // and must report the non-hex address XYZ in the output window.
            using (var dir = new WorkDir("[Setup]\nCOMPort=COM99\nPatchCode=WR16,XYZ,FF\n"))
            using (var form = new MainForm())
            {
                Assert.NotNull(Selected(form, "comboBox_COMPort"));
                Assert.Contains("wrong address in patch code (ini file)", FormAccess.Output(form));
            }
        }

        [Fact]
        public void ClosingWithASavedModelTheCfgLacksStillWritesTheSettings()
        {
            // Model_Z is not in the cfg, yet closing must still write a TargetType, the one that
            // Model_A and Model_C carry.
            using (var dir = new WorkDir("[Setup]\nModelName=Model_Z\n"))
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    FormAccess.Click(form, "exitToolStripMenuItem_Click");
                }

                Assert.Contains("TargetType=SC14441_EXT_QSPI_FLASH_BMC", File.ReadAllLines(dir.IniPath));
            }
        }

        [Fact]
        public void ClosingWritesTheSettingsThatTheNextStartReads()
        {
            using (var dir = new WorkDir())
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    FormAccess.Get<ComboBox>(form, "comboBox_ModelName").SelectedIndex = 2;
                    FormAccess.Get<ComboBox>(form, "comboBox_SelectMode").SelectedIndex = 1;
                    FormAccess.Get<ComboBox>(form, "comboBox_BaudRate").SelectedIndex = 3;
                    FormAccess.Get<ComboBox>(form, "comboBox_FlashType").SelectedIndex = 5;
                    FormAccess.Click(form, "exitToolStripMenuItem_Click");
                }

                string[] ini = File.ReadAllLines(dir.IniPath);
                // No ini existed before the form closed, so closing creates the file; the [Setup]
                // header is expected on its second line.
                Assert.Equal("[Setup]", ini[1]);
                Assert.Contains("DotNETFrameworkVersion=4", ini);
                using (var form = new MainForm())
                {
                    Assert.Equal("BaudRateFlashType", Selected(form, "comboBox_SelectMode"));
                    // Index 2 is Model_C, and in BaudRateFlashType mode, baud index 3 and type
                    // index 5 are 19200 and SC14450_EXT_FLASH_BMC; a new form must read all four
                    // back.
                    Assert.Equal("Model_C", Selected(form, "comboBox_ModelName"));
                    Assert.Equal("19200", Selected(form, "comboBox_BaudRate"));
                    Assert.Equal("SC14450_EXT_FLASH_BMC", Selected(form, "comboBox_FlashType"));
                }
            }
        }
    }
}
