/*
 * Checks IniFile against real files in a temporary directory: a read that finds nothing gives an
 * empty string, and a write changes or adds one line while keeping every other line.
 */
using System.IO;
using Ini;
using Xunit;

namespace FL7_GUI.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void MissingFileSectionOrKeyReadsEmpty()
        {
            using (var dir = new WorkDir())
            {
                Assert.Equal("", new IniFile(dir.IniPath).IniReadValue("Setup", "COMPort"));

                File.WriteAllText(dir.IniPath, "[Other]\nCOMPort=COM3\n[Setup]\nBaudRate = 9600 \n");
                var ini = new IniFile(dir.IniPath);
                Assert.Equal("", ini.IniReadValue("Missing", "BaudRate"));
                // COMPort exists only under [Other], so the key search must stop at the section's
                // bounds; the next read shows that names match in any case and that the value
                // loses its surrounding spaces.
                Assert.Equal("", ini.IniReadValue("Setup", "COMPort"));
                Assert.Equal("9600", ini.IniReadValue("setup", "baudrate"));
            }
        }

        [Fact]
        public void WriteReplacesKeyInPlaceAndAddsMissingKeysAndSections()
        {
            using (var dir = new WorkDir())
            {
                File.WriteAllText(dir.IniPath, "## header ##\n[Setup]\nCOMPort=COM1\nBaudRate=9600\n\n[Other]\nKey=1\n");
                var ini = new IniFile(dir.IniPath);

                ini.IniWriteValue("Setup", "comport", "COM4");
                ini.IniWriteValue("Setup", "ModelName", "Model_B");
                ini.IniWriteValue("New", "Key", "2");

                // The replaced line takes the key as it was written, comport. ModelName goes after
                // the section's last non-empty line, ahead of the blank line, and [New] is added
                // at the file's end.
                Assert.Equal(new[] { "## header ##", "[Setup]", "comport=COM4", "BaudRate=9600", "ModelName=Model_B", "",
                                     "[Other]", "Key=1", "[New]", "Key=2" },
                             File.ReadAllLines(dir.IniPath));
            }
        }
    }
}
