/*
 * Ini holds string settings: it copies the application properties first, then adds key=value lines
 * from the given text. A key keeps its first value, so properties win over lines, and earlier
 * lines win over later duplicates. StringSection pairs a text with a link that defaults to "".
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TelroRel
{
    public class StringSection
    {
        public StringSection(string txt)
        {
            Text = txt;
            Link = "";
        }

        public StringSection(string txt, string lnk)
        {
            Text = txt;
            Link = lnk;
        }

        public string Text { set; get; }

        public string Link { set; get; }
    }

    public class Ini
    {
        public Dictionary<string, string> data = new Dictionary<string, string>();

        public Ini(string iniData = "")
        {
            if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Properties != null)
            {
                foreach (var kvp in Xamarin.Forms.Application.Current.Properties)
                {
                    data.Add(kvp.Key, kvp.Value.ToString());
                }
            }

            while (iniData.Length > 0)
            {
                // A line with no "=" becomes a key with an empty value; a blank line adds the key
                // "" once.
                string line = Common.ParseLine(ref iniData).Trim();
                string key = Common.Parse(ref line, "=").Trim();
                if (!data.ContainsKey(key))
                {
                    data.Add(key, line);
                }
            }
        }

        /// <summary>
        /// Missing keys and empty values both return defaultvalue.
        /// </summary>
        public string Get(string key, string defaultvalue = "")
        {
            if (!data.ContainsKey(key))
            {
                return defaultvalue;
            }
            if (string.IsNullOrEmpty(data[key]))
            {
                return defaultvalue;
            }
            return data[key];
        }

        /// <summary>
        /// Lists the entries one per line as "key: value".
        /// </summary>
        public string Text()
        {
            string text = "";
            foreach (var kvp in data)
            {
                text += kvp.Key + ": " + kvp.Value + "\n";
            }
            return text;
        }
    }
}
