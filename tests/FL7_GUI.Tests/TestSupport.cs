/*
 * Gives the tests a throwaway current directory holding the files MainForm reads, a writer of
 * Intel-Hex files, and reflection access to the form's private members. WorkDir must be disposed,
 * which restores the previous directory and deletes its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FL7_GUI;

namespace FL7_GUI.Tests
{
    /// <summary>
    /// A temporary working directory holding ModelName.cfg and, when given, FlashLoaderGUI.ini,
    /// made the current directory while the test runs, as MainForm reads both from there.
    /// </summary>
    public sealed class WorkDir : IDisposable
    {
        /// <summary>
        /// Model_A and Model_C share the same baud rate and target type.
        /// </summary>
        public const string Cfg =
            "\"Model_A\",\"115200\",\"SC14441_EXT_QSPI_FLASH_BMC\"\n" +
            "\"Model_B\",\"57600\",\"SC14452_EXT_SPI_FLASH_BMC\"\n" +
            "\"Model_C\",\"115200\",\"SC14441_EXT_QSPI_FLASH_BMC\"\n";

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fl7test_" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public WorkDir(string ini = null)
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "ModelName.cfg"), Cfg);
            if (ini != null)
            {
                File.WriteAllText(IniPath, ini);
            }
            // Switched only after both files exist; the current directory is process-wide, so
            // every later relative path resolves here.
            Directory.SetCurrentDirectory(Dir);
        }

        public string IniPath
        {
            get { return Path.Combine(Dir, "FlashLoaderGUI.ini"); }
        }

        /// <summary>
        /// Writes an Intel-Hex file: one data record per (address, bytes) pair and the end record.
        /// </summary>
        public string HexFile(string name, params Tuple<int, byte[]>[] records)
        {
            var text = new StringBuilder();
            foreach (var record in records)
            {
                text.Append(Record(record.Item1, 0x00, record.Item2)).Append("\r\n");
            }
            text.Append(":00000001FF\r\n");
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text.ToString());
            return path;
        }

        public static string Record(int address, byte type, byte[] data)
        {
            // Length, the address's high and low bytes, and the type come before the data. Only
            // the low 16 bits of the address are used, so 0x1100 gives 0x11 then 0x00.
            byte[] bytes = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            // The checksum is the two's complement of the byte sum, so all bytes, checksum
            // included, sum to 0 modulo 256. For 16 bytes 0 to 15 at 0x0000, the sum is 16 + 120 =
            // 136 and the checksum is 0x78.
            byte checksum = (byte)(-bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Concat(new[] { checksum }).Select(b => b.ToString("X2")));
        }

        public void Dispose()
        {
            // Restores the old directory first, so the one being deleted is no longer current.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Reaches MainForm's private controls and handlers, as the window's own events reach them.
    /// </summary>
    public static class FormAccess
    {
        public static T Get<T>(object form, string field)
        {
            // The name must match a private instance field of the form's class exactly, or
            // GetField returns null and a NullReferenceException follows.
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Set(object form, string field, object value)
        {
            form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
        }

        public static void Click(object form, string handler)
        {
            // Handlers get a null sender and EventArgs.Empty, so they must take (object,
            // EventArgs) and must not rely on the sender.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        public static string Output(MainForm form)
        {
            return Get<System.Windows.Forms.RichTextBox>(form, "richTextBox_OutputWindow").Text;
        }
    }
}
