using System;
using System.Collections.Generic;

namespace TelroRel
{
    /// <summary>
    /// The pages a push message opens, one after another. keys["command"] holds the steps
    /// separated by '|'; a step is a page name, optionally followed by "-id". keys["tab"] and
    /// keys["accountid"] belong to the first step.
    /// </summary>
    public class PushData
    {
        public List<PushPage> pages = new List<PushPage>();

        public PushData(Dictionary<string, string> keys)
        {
            foreach (var step in keys["command"].Split('|'))
            {
                var page = new PushPage { command = step };
                var p = step.IndexOf("-");
                if (p >= 0)
                {
                    page.command = step.Substring(0, p);
                    page.auswahl = new ListItem { id = step.Substring(p + 1) };
                }
                if (pages.Count == 0)
                {
                    if (keys.ContainsKey("tab") && !string.IsNullOrEmpty(keys["tab"]))
                    {
                        page.auswahl = page.auswahl ?? new ListItem();
                        page.auswahl.caption = keys["tab"];
                    }
                    if (keys.ContainsKey("accountid") && !string.IsNullOrEmpty(keys["accountid"]))
                        page.accountid = Convert.ToInt64(keys["accountid"]);
                }
                pages.Add(page);
            }
        }
    }

    public class PushPage
    {
        public string command;
        public ListItem auswahl;
        public long accountid;
    }

    /// <summary>
    /// A page name with the LayoutPage that shows it: a tab of a tabbed page, or a page opened
    /// from a tab.
    /// </summary>
    public class TabbedData
    {
        public string name;
        public LayoutPage layout;
    }
}
