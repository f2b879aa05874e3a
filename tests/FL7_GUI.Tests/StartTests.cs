/*
 * Checks that a new MainForm lists the cfg's models in file order, and lists its target types and
 * baud rates once each in order of first appearance, with Model_C repeating Model_A's values. It
 * also checks that the form writes the ini's TargetFreq and ResetMode to the output window.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FL7_GUI.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormFillsItsListsFromTheCfgAndEchoesTheIni()
        {
            using (var dir = new WorkDir("[Setup]\nTargetFreq=FREQ_24MHZ\nResetMode=SW_RESET_MODE\n"))
            using (var form = new MainForm())
            {
                Assert.Equal(new object[] { "Model_A", "Model_B", "Model_C" }, FormAccess.Get<ComboBox>(form, "comboBox_ModelName").Items.Cast<object>());
                Assert.Equal(new object[] { "SC14441_EXT_QSPI_FLASH_BMC", "SC14452_EXT_SPI_FLASH_BMC" }, FormAccess.Get<ComboBox>(form, "comboBox_FlashType").Items.Cast<object>());
                Assert.Equal(new object[] { "115200", "57600" }, FormAccess.Get<ComboBox>(form, "comboBox_BaudRate").Items.Cast<object>());
                Assert.Contains("TargetFreq : FREQ_24MHZ", FormAccess.Output(form));
                Assert.Contains("ResetMode  : SW_RESET_MODE", FormAccess.Output(form));
            }
        }
    }
}
