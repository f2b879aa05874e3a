using System;
using System.Collections.Generic;
using System.IO;

namespace Ini
{
    /// <summary>
    /// Reads and writes the keys of an ini file in managed code, in place of the Windows
    /// private-profile calls. Section and key names match without regard to case.
    /// </summary>
    public class IniFile
    {
        private string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Replaces the key's line in its section, or adds the key at the section's end, and the
        /// section at the file's end; every other line stays.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int end;
            int key = FindKey(lines, Section, Key, out end);
            if (key >= 0)
            {
                lines[key] = Key + "=" + Value;
            }
            else if (end >= 0)
            {
                lines.Insert(end, Key + "=" + Value);
            }
            else
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Gives the value's text, or "" when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int end;
            int key = FindKey(lines, Section, Key, out end);
            return key < 0 ? "" : lines[key].Substring(lines[key].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Gives the key's line in the section, or -1. End is the line after the section's last
        /// non-empty line, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string Section, string Key, out int end)
        {
            bool inSection = false;
            int key = -1;
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (inSection)
                    {
                        break;
                    }
                    inSection = string.Equals(line.Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && key < 0 && line.IndexOf('=') > 0)
                {
                    if (string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        key = i;
                    }
                }
                if (inSection && line != "")
                {
                    end = i + 1;
                }
            }
            return key;
        }
    }
}
