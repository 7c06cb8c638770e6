/*
 * Resolves the app's colour scheme: each static property looks up a lowercase key in a shared
 * override dictionary and falls back to the matching AppColorsStd field when the key is absent.
 * Reset empties the overrides and Add fills them, with the first value per key winning. Properties
 * are evaluated on every read, so a control sees a change only if it reads the property after Add
 * or Reset. Controls that copy a colour when they are built, such as those made in Controls and
 * Badge, keep the value they got.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TelroRel
{
    public class AppColors
    {

        /// <summary>
        /// Override colours by key. Keys use the default case-sensitive string comparer, so only
        /// the exact lowercase keys used by the properties below take effect; an entry stored as
        /// "Text" would never be found by Text.
        /// </summary>
        public static Dictionary<string, Color> individuell = new Dictionary<string, Color>();
        /// <summary>
        /// Replaces the dictionary instead of clearing it, so every property falls back to
        /// AppColorsStd until new overrides are added.
        /// </summary>
        public static void Reset()
        {
            individuell = new Dictionary<string, Color>();
        }

        /// <summary>
        /// Keeps the first colour given for a key. A second Add with the same key is ignored rather
        /// than throwing or replacing, so call Reset first to change a colour that is already set.
        /// </summary>
        public static void Add(string key, Color color)
        {
            if (!individuell.ContainsKey(key))
            {
                individuell.Add(key, color);
            }
        }

        /// <summary>
        /// Key "text". For example, with no override Text returns AppColorsStd.Text, and after
        /// Add("text", c) it returns c.
        /// </summary>
        static public Color Text
        {
            get {
                if (!individuell.ContainsKey("text"))
                {
                    return AppColorsStd.Text;
                }

                return individuell["text"];
            } 
        }

        /// <summary>
        /// Key "back". Read by CreateNavigationPage, GetWebView and GetLabelCenter at the moment
        /// they build their controls.
        /// </summary>
        static public Color Back
        {
            get
            {
                if (!individuell.ContainsKey("back"))
                {
                    return AppColorsStd.Back;
                }

                return individuell["back"];
            }
        }

        /// <summary>
        /// Keys "titleback" and "titletext" (below) colour the navigation bar that
        /// Controls.CreateNavigationPage sets up.
        /// </summary>
        static public Color TitleBack
        {
            get
            {
                if (!individuell.ContainsKey("titleback"))
                {
                    return AppColorsStd.TitleBack;
                }

                return individuell["titleback"];
            }
        }

        static public Color TitleText
        {
            get {
                if (!individuell.ContainsKey("titletext"))
                {
                    return AppColorsStd.TitleText;
                }

                return individuell["titletext"];
            } 
        }

        /// <summary>
        /// Keys "barback", "bartext" and "bartextselected" each fall back independently, so
        /// overriding one bar colour leaves the others at their defaults.
        /// </summary>
        static public Color BarBack
        {
            get {
                if (!individuell.ContainsKey("barback"))
                {
                    return AppColorsStd.BarBack;
                }

                return individuell["barback"];
            } 
        }

        static public Color BarText
        {
            get {
                if (!individuell.ContainsKey("bartext"))
                {
                    return AppColorsStd.BarText;
                }

                return individuell["bartext"];
            } 
        }

        static public Color BarTextSelected
        {
            get
            {
                if (!individuell.ContainsKey("bartextselected"))
                {
                    return AppColorsStd.BarTextSelected;
                }

                return individuell["bartextselected"];
            }
        }
        /// <summary>
        /// Menu colours use the keys "menuback", "menutext" and "menutextselected".
        /// </summary>
        static public Color MenuBack
        {
            get {
                if (!individuell.ContainsKey("menuback"))
                {
                    return AppColorsStd.MenuBack;
                }

                return individuell["menuback"];
            } 
        }

        static public Color MenuText
        {
            get
            {
                if (!individuell.ContainsKey("menutext"))
                {
                    return AppColorsStd.MenuText;
                }

                return individuell["menutext"];
            }
        }
        static public Color MenuTextSelected
        {
            get
            {
                if (!individuell.ContainsKey("menutextselected"))
                {
                    return AppColorsStd.MenuTextSelected;
                }

                return individuell["menutextselected"];
            }
        }

        /// <summary>
        /// Key "buttonback"; "buttontext" below pairs with it.
        /// </summary>
        static public Color ButtonBack
        {
            get
            {
                if (!individuell.ContainsKey("buttonback"))
                {
                    return AppColorsStd.ButtonBack;
                }

                return individuell["buttonback"];
            }
        }

        static public Color ButtonText
        {
            get
            {
                if (!individuell.ContainsKey("buttontext"))
                {
                    return AppColorsStd.ButtonText;
                }

                return individuell["buttontext"];
            }
        }

        static public Color EntryText
        {
            get
            {
                if (!individuell.ContainsKey("entrytext"))
                {
                    return AppColorsStd.EntryText;
                }

                return individuell["entrytext"];
            }
        }

        /// <summary>
        /// Key "entryback". Its fallback AppColorsStd.EntryBack differs between iOS and other
        /// platforms, so without an override the result depends on the platform.
        /// </summary>
        static public Color EntryBack
        {
            get
            {
                if (!individuell.ContainsKey("entryback"))
                {
                    return AppColorsStd.EntryBack;
                }

                return individuell["entryback"];
            }
        }

        /// <summary>
        /// Key "labeltext". Controls.GetLabel passes this value to LayoutPage.GetItemColor together
        /// with the control item.
        /// </summary>
        static public Color LabelText
        {
            get
            {
                if (!individuell.ContainsKey("labeltext"))
                {
                    return AppColorsStd.LabelText;
                }

                return individuell["labeltext"];
            }
        }

        /// <summary>
        /// Badge keys are "badgecolor", "badgetextcolor" and "badgetabcolor". The Badge constructor
        /// reads BadgeTextColor once, so an override added later does not recolour existing badges.
        /// </summary>
        static public Color BadgeColor
        {
            get
            {
                if (!individuell.ContainsKey("badgecolor"))
                {
                    return AppColorsStd.BadgeColor;
                }

                return individuell["badgecolor"];
            }
        }

        static public Color BadgeTextColor
        {
            get
            {
                if (!individuell.ContainsKey("badgetextcolor"))
                {
                    return AppColorsStd.BadgeTextColor;
                }

                return individuell["badgetextcolor"];
            }
        }

        static public Color BadgeTabColor
        {
            get
            {
                if (!individuell.ContainsKey("badgetabcolor"))
                {
                    return AppColorsStd.BadgeTabColor;
                }

                return individuell["badgetabcolor"];
            }
        }

        /// <summary>
        /// Key "listviewselected"; "listviewseparatorcolor" follows.
        /// </summary>
        static public Color ListViewSelected
        {
            get
            {
                if (!individuell.ContainsKey("listviewselected"))
                {
                    return AppColorsStd.ListViewSelected;
                }

                return individuell["listviewselected"];
            }
        }

        static public Color ListViewSeparatorColor
        {
            get
            {
                if (!individuell.ContainsKey("listviewseparatorcolor"))
                {
                    return AppColorsStd.ListViewSeparatorColor;
                }

                return individuell["listviewseparatorcolor"];
            }
        }

        /// <summary>
        /// Chat colours use keys beginning with "chat": "chatdate", "chatnewmark", "chatme",
        /// "chatother", "chattext" and "chatlink", each with its own fallback.
        /// </summary>
        static public Color ChatDate
        {
            get
            {
                if (!individuell.ContainsKey("chatdate"))
                {
                    return AppColorsStd.ChatDate;
                }

                return individuell["chatdate"];
            }
        }

        static public Color ChatNewMark
        {
            get
            {
                if (!individuell.ContainsKey("chatnewmark"))
                {
                    return AppColorsStd.ChatNewMark;
                }

                return individuell["chatnewmark"];
            }
        }

        static public Color ChatMe
        {
            get
            {
                if (!individuell.ContainsKey("chatme"))
                {
                    return AppColorsStd.ChatMe;
                }

                return individuell["chatme"];
            }
        }

        static public Color ChatOther
        {
            get
            {
                if (!individuell.ContainsKey("chatother"))
                {
                    return AppColorsStd.ChatOther;
                }

                return individuell["chatother"];
            }
        }

        static public Color ChatText
        {
            get
            {
                if (!individuell.ContainsKey("chattext"))
                {
                    return AppColorsStd.ChatText;
                }

                return individuell["chattext"];
            }
        }

        static public Color ChatLink
        {
            get
            {
                if (!individuell.ContainsKey("chatlink"))
                {
                    return AppColorsStd.ChatLink;
                }

                return individuell["chatlink"];
            }
        }

        /// <summary>
        /// Key "waiting". Like every property here, it does two lookups on the shared dictionary:
        /// ContainsKey and then the indexer.
        /// </summary>
        static public Color Waiting
        {
            get
            {
                if (!individuell.ContainsKey("waiting"))
                {
                    return AppColorsStd.Waiting;
                }

                return individuell["waiting"];
            }
        }

        /// <summary>
        /// Key "placeholderstext", spelled with the plural exactly as written here.
        /// </summary>
        static public Color PlaceholdersText
        {
            get
            {
                if (!individuell.ContainsKey("placeholderstext"))
                {
                    return AppColorsStd.PlaceholdersText;
                }

                return individuell["placeholderstext"];
            }
        }
    }
}
