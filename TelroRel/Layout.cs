using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// The server's layout (reply to "menu"): pages, side-menu entries, colours and settings.
    /// </summary>
    public class Layout
    {
        public List<PageItem> pages;
        public List<MenuItem> menu;
        public List<KeyValItem> colors;
        public List<KeyValItem> config;

        /// <summary>
        /// The value of the first config entry with that key, or null.
        /// </summary>
        public string GetConfig(string key)
        {
            return KeyValItem.Find(config, key);
        }
    }

    public class KeyValItem
    {
        public string key;
        public string val;

        public static string Find(List<KeyValItem> list, string key)
        {
            if (list != null)
                foreach (var item in list)
                    if (item.key == key)
                        return item.val;
            return null;
        }
    }

    public class PageItem
    {
        public string name;
        public string type;
        public string caption;
        public string icon;
        public List<ControlItem> controls;
    }

    public class ControlItem
    {
        public string type;
        public string name;
        public string caption;
        public string value;
        public string action;
        public string status;
        public List<KeyValItem> config;

        public string GetConfig(string key)
        {
            return KeyValItem.Find(config, key);
        }

        public bool HasConfig(string key)
        {
            return GetConfig(key) != null;
        }

        /// <summary>
        /// The configured "height", or std when there is none.
        /// </summary>
        public int GetConfigHeight(int std)
        {
            var height = GetConfig("height");
            return string.IsNullOrEmpty(height) ? std : System.Convert.ToInt32(height);
        }

        /// <summary>
        /// Reads "l,t,r,b" (or one or two numbers) as Xamarin.Forms parses a Thickness.
        /// </summary>
        public Thickness GetConfigThickness(string key, string std = "0")
        {
            return (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString(GetConfig(key) ?? std);
        }
    }

    /// <summary>
    /// An entry of the side menu. The list binds to its properties; selectedcolor is set while the
    /// list is shown and therefore reports its change.
    /// </summary>
    public class MenuItem : INotifyPropertyChanged
    {
        Color _selectedcolor;

        public event PropertyChangedEventHandler PropertyChanged;

        public string caption { get; set; }
        public string action { get; set; }
        public string sichtbar { get; set; }
        public string badge { get; set; }

        public Color selectedcolor
        {
            get { return _selectedcolor; }
            set
            {
                _selectedcolor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(selectedcolor)));
            }
        }
    }
}
