// Stand-in for PeltaDex.Core's KeyValueFile: the members that PackageManager calls, over a file of Key=Value lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PeltaDex.Core.ProgramServices
{
    public class KeyValueFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public KeyValueFile(string path)
        {
            this.path = path;
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(key, null), out value) ? value : defaultValue;
        }

        public void Save()
        {
            File.WriteAllLines(path, values.Select(pair => pair.Key + "=" + pair.Value).ToArray());
        }
    }
}
