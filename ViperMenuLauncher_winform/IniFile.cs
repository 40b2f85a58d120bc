/*
 * Reads and writes one value at a time by loading every line of the file on each call, and each
 * write rewrites the whole file. IsSection and IsKey hold the shared matching rules, so spaces
 * around a header or a key name are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ViperMenuLauncher_winform
{
    /// <summary>
    /// Reads and writes values in an INI file of [section] headers and key=value lines. Section and
    /// key names match without regard to case; a missing file, section or key reads as "".
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        private static bool IsSection(string line, string section)
        {
            return line.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string line, string key)
        {
            int equals = line.IndexOf('=');
            // A line whose '=' is absent or first is never a key; for "  Port = COM1", the trimmed
            // name "Port" matches "port".
            return equals > 0 && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase);
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            // Only the first matching section header is used; a missing section is appended at the
            // end with its key.
            int start = lines.FindIndex(line => IsSection(line, Section));
            if (start < 0)
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            else
            {
                int end = start + 1;
                // The scan stops at a matching key or at the next line starting with "[". For
                // example, a key absent from [A] that is followed by [B] is inserted just before
                // [B], or at the end of the file.
                while (end < lines.Count && !lines[end].TrimStart().StartsWith("[") && !IsKey(lines[end], Key))
                    end++;
                if (end < lines.Count && IsKey(lines[end], Key))
                    lines[end] = Key + "=" + Value;
                else
                    lines.Insert(end, Key + "=" + Value);
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
                return "";
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.TrimStart().StartsWith("["))
                    inSection = IsSection(line, Section);
                else if (inSection && IsKey(line, Key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }
    }
}
