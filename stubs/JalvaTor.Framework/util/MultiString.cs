// Stand-in for the maker's framework: a list of "key=value" entries joined by a separator.
using System.Collections.Generic;

namespace JalvaTor.Framework.util
{
    public class MultiString
    {
        private readonly string separator;
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public MultiString(string value, string separator)
        {
            this.separator = separator;
            if (value == null)
                return;
            foreach (string part in value.Split(separator))
            {
                string entry = part.Trim();
                if (entry.Length == 0)
                    continue;
                int eq = entry.IndexOf('=');
                entries.Add(eq < 0
                    ? new KeyValuePair<string, string>(entry, "")
                    : new KeyValuePair<string, string>(entry.Substring(0, eq).Trim(), entry.Substring(eq + 1).Trim()));
            }
        }

        /// <summary>The value of the key, null when there is none.</summary>
        public string GetStringValueByKey(string key)
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                if (entry.Key == key)
                    return entry.Value;
            }
            return null;
        }

        /// <summary>Sets the key (appending it when absent) and returns the whole string.</summary>
        public string SetStringValueByKey(string key, string value)
        {
            int index = entries.FindIndex(entry => entry.Key == key);
            KeyValuePair<string, string> newEntry = new KeyValuePair<string, string>(key, value);
            if (index < 0)
                entries.Add(newEntry);
            else
                entries[index] = newEntry;
            return string.Join(separator + " ", entries.ConvertAll(entry => entry.Key + "=" + entry.Value));
        }
    }
}
