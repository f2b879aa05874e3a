/*
 * Drives programming end to end, through MainForm's Start handler and through FL7Class directly,
 * on Intel-Hex files that WorkDir writes. The tests check the output window, the progress bar, the
 * log file, the events and the error codes. Each test runs inside its own WorkDir, so FL7.log and
 * any other relative paths land in that temporary current directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FL7Library;
using Xunit;

namespace FL7_GUI.Tests
{
    public class ProgrammingTests
    {
        /// <summary>
        /// Sixteen bytes, 0 to 15, used as the data of every record these tests write.
        /// </summary>
        private static readonly byte[] Bytes = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Puts the hex path into the private fileName field and adds and selects /dev/ttyUSB12 in
        /// the port list, so Start can run without the file dialog.
        /// </summary>
        private static MainForm FormReadyToStart(WorkDir dir, string hexFile)
        {
            var form = new MainForm();
            FormAccess.Set(form, "fileName", hexFile);
            var ports = FormAccess.Get<ComboBox>(form, "comboBox_COMPort");
            ports.Items.Add("/dev/ttyUSB12");
            ports.SelectedIndex = ports.Items.IndexOf("/dev/ttyUSB12");
            return form;
        }

        [Fact]
        public void StartProgramsTheHexFileWithTheIniPatchCodes()
        {
            // The ini's PatchCode holds two writes, so Start also reads and sends patch codes; the
            // hex file has two 16-byte records, at 0x0000 and at 0x1100.
            using (var dir = new WorkDir("[Setup]\nPatchCode=WR16,1A,FF;WR32,20,12345678\n"))
            {
                string hex = dir.HexFile("image.hex", Tuple.Create(0x0000, Bytes), Tuple.Create(0x1100, Bytes));
                using (var form = FormReadyToStart(dir, hex))
                {
                    FormAccess.Click(form, "button_Start_Click");

                    string output = FormAccess.Output(form);
                    foreach (string line in new[] { "Thread begin", "Target in boot mode", "End download flashloader", "Begin erase",
                                                    "End erase", "Begin Programming", "End programming", "CRC32 OK", "END CALC CRC32", "Thread end" })
                    {
                        Assert.Contains(line, output);
                    }
                    Assert.DoesNotContain("Error Code", output);
                    Assert.Equal(100, FormAccess.Get<ProgressBar>(form, "progressBar").Value);
                    // The port number comes from the selected port name: /dev/ttyUSB12 gives 12.
                    Assert.Equal(12u, FormAccess.Get<FL7Class>(form, "fl7").ComPort);
                }
            }
        }

        [Fact]
        public void StartShowsTheErrorCodeOfABadChecksum()
        {
            using (var dir = new WorkDir())
            {
                string record = WorkDir.Record(0x0000, 0x00, Bytes);
                string hex = Path.Combine(dir.Dir, "bad.hex");
                // Replacing the record's last two hex digits, its checksum, with 00 makes the
                // checksum wrong while the data stay readable.
                File.WriteAllText(hex, record.Substring(0, record.Length - 2) + "00\n:00000001FF\n");
                using (var form = FormReadyToStart(dir, hex))
                {
                    FormAccess.Click(form, "button_Start_Click");

                    Assert.Contains("Error Code : IH_RECORD_CHECKSUM_ERROR", FormAccess.Output(form));
                    Assert.DoesNotContain("CRC32 OK", FormAccess.Output(form));
                }
            }
        }

        [Fact]
        public void PatchCodesReachTheTargetInTheirOrder()
        {
            using (var dir = new WorkDir())
            {
                var fl7 = new FL7Class(7);
                fl7.LogOn = 1;
                fl7.AddPatchCode(FL7Class.PatchCodePrimType.WRITE16_REG_PC_CMD, 0x1A, 0x12345);
                fl7.AddPatchCode(FL7Class.PatchCodePrimType.WRITE32_REG_PC_CMD, 0x20, 0xDEADBEEF);
                fl7.AddPatchCode(FL7Class.PatchCodePrimType.READ16_REG_PC_CMD, 0x1A, 0);

                fl7.FL7Program(dir.HexFile("image.hex", Tuple.Create(0x0000, Bytes)));

                // Each expected line gives the patch's index, address and value, then what the
                // target holds afterwards. The 16-bit write keeps only 0x2345 of 0x12345, and the
                // later 16-bit read at 0x1A gets that value back.
                Assert.Equal(new[] { "patch 0: 0000001A 00012345 -> 00002345",
                                     "patch 2: 00000020 DEADBEEF -> DEADBEEF",
                                     "patch 1: 0000001A 00000000 -> 00002345" },
                             File.ReadAllLines(Path.Combine(dir.Dir, "FL7.log")).Where(l => l.StartsWith("patch")));
            }
        }

        [Fact]
        public void EachInstanceProgramsWithItsOwnOptionsAndEvents()
        {
            using (var dir = new WorkDir())
            {
                string hex = dir.HexFile("image.hex", Tuple.Create(0x0000, Bytes));
                var first = new FL7Class(1);
                var sessions = new System.Collections.Generic.List<uint>();
                // Every progress event of the first instance must carry session id 1, the same 1
                // passed to its constructor. No line of FL7.log may start with "patch", even
                // though the first instance has a patch code.
                first.EventCB += message => sessions.Add(message.ProgressInd.SessionId);
                first.AddPatchCode(FL7Class.PatchCodePrimType.WRITE16_REG_PC_CMD, 0x1A, 0xFF);
                var second = new FL7Class(2);
                second.LogOn = 1;

                first.FL7Program(hex);
                second.FL7Program(hex);

                Assert.NotEmpty(sessions);
                Assert.All(sessions, session => Assert.Equal(1u, session));
                Assert.DoesNotContain(File.ReadAllLines(Path.Combine(dir.Dir, "FL7.log")), line => line.StartsWith("patch"));
            }
        }

        [Fact]
        public void ReadFlashLoaderCapabilityFillsTheCallersStruct()
        {
            var capability = new FL7Class.FlashLoaderCapabilityType();

            // The capability struct is passed by ref and must come back filled, with a non-zero
            // build year and a non-empty name.
            Assert.Equal(FL7Class.ErrorCodeType._NO_ERROR, FL7Class.ReadFlashLoaderCapability(ref capability));
            Assert.NotEqual(0u, capability.BuildYear);
            Assert.False(string.IsNullOrEmpty(capability.NameStr));
        }

        [Fact]
        public void FailedProgramRaisesTheErrorEvent()
        {
            using (var dir = new WorkDir())
            {
                var fl7 = new FL7Class(1);
                var errors = new System.Collections.Generic.List<FL7Class.ErrorCodeType>();
                fl7.ErrorEvent += errors.Add;

                fl7.FL7Program(Path.Combine(dir.Dir, "missing.hex"));

                // Assert.Single also fails when the event fires more than once, so exactly one
                // error is expected.
                Assert.Equal(FL7Class.ErrorCodeType.IH_OPEN_INPUT_FILE_ERROR, Assert.Single(errors));
            }
        }

        [Fact]
        public void AutoNamedLogFileIsWritten()
        {
            using (var dir = new WorkDir())
            {
                var fl7 = new FL7Class(1);
                fl7.LogOn = 1;
                fl7.AutoNameLogFile();

                fl7.FL7Program(dir.HexFile("image.hex", Tuple.Create(0x0000, Bytes)));

                string log = Assert.Single(Directory.GetFiles(dir.Dir, "*.log"));
                // The log must be the directory's only .log file, named FL7_ followed by a
                // four-digit group and four more numeric groups.
                Assert.Matches(@"^FL7_\d{4}_\d+_\d+_\d+_\d+\.log$", Path.GetFileName(log));
            }
        }
    }
}
