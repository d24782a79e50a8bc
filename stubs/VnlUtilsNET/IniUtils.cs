// Stand-in for the maker's VnlUtilsNET library: reads and writes plain INI files ("[Section]"
// headers and "Key=Value" lines), with only the members that SelfUpdaterLib calls. Section and key
// names match in any letter case.
using System;
using System.Collections.Generic;
using System.IO;

namespace VnlUtilsNET
{
    public class IniUtils
    {
        /// <summary>
        /// The key's value, or "" when the file, the section or the key is missing.
        /// </summary>
        public static string ReadValue(string section, string key, string iniFile)
        {
            string current = null;
            foreach (string line in ReadLines(iniFile))
            {
                string name = SectionName(line);
                if (name != null)
                {
                    current = name;
                }
                else if (Same(current, section) && Same(KeyName(line), key))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the key, adding the file, the section or the key where missing and keeping every
        /// other line. A null value is written as an empty one.
        /// </summary>
        public static void WriteValue(string section, string key, string value, string iniFile)
        {
            List<string> lines = ReadLines(iniFile);
            string entry = key + "=" + (value ?? "");
            string current = null;
            int end = -1;   // where a new key goes: after the section's last non-blank line

            for (int i = 0; i < lines.Count; i++)
            {
                string name = SectionName(lines[i]);
                if (name != null)
                {
                    current = name;
                    if (Same(name, section))
                    {
                        end = i + 1;
                    }
                }
                else if (Same(current, section))
                {
                    if (Same(KeyName(lines[i]), key))
                    {
                        lines[i] = entry;
                        File.WriteAllLines(iniFile, lines);
                        return;
                    }
                    if (lines[i].Trim().Length > 0)
                    {
                        end = i + 1;
                    }
                }
            }

            if (end < 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            lines.Insert(end, entry);
            File.WriteAllLines(iniFile, lines);
        }

        /// <summary>
        /// The section names in file order, or null when the file is missing or has no section.
        /// </summary>
        public static string[] GetSectionNames(string iniFile)
        {
            List<string> names = new List<string>();
            foreach (string line in ReadLines(iniFile))
            {
                string name = SectionName(line);
                if (name != null)
                {
                    names.Add(name);
                }
            }
            return names.Count > 0 ? names.ToArray() : null;
        }

        private static List<string> ReadLines(string iniFile)
        {
            return File.Exists(iniFile) ? new List<string>(File.ReadAllLines(iniFile)) : new List<string>();
        }

        private static string SectionName(string line)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]") ? line.Substring(1, line.Length - 2).Trim() : null;
        }

        private static string KeyName(string line)
        {
            int equals = line.IndexOf('=');
            return equals > 0 ? line.Substring(0, equals).Trim() : null;
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
