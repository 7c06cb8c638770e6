using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// An item of a server list, also the selection a page is opened with. Colours are hex strings
    /// that the bindings convert; selectedcolor is set in code and reports its change.
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        Color _selectedcolor;

        public event PropertyChangedEventHandler PropertyChanged;

        public string id { get; set; }
        public string caption { get; set; }
        public string details { get; set; }
        public string html { get; set; }
        public string link { get; set; }
        public string status { get; set; }
        public string icon { get; set; }
        public string dial { get; set; }
        public string modules { get; set; }
        public string badge { get; set; }
        public string extra1 { get; set; }
        public string extra2 { get; set; }
        public string extra3 { get; set; }
        public string extra4 { get; set; }
        public string extra5 { get; set; }
        public string extra6 { get; set; }
        public string extra7 { get; set; }
        public string extra8 { get; set; }
        public string extra9 { get; set; }
        public string extra10 { get; set; }
        public string extra11 { get; set; }
        public string extra12 { get; set; }
        public Dictionary<string, string> extra { get; set; }
        public string captioncolor { get; set; }
        public string detailscolor { get; set; }
        public string backgroundcolor { get; set; }
        public string tintcolor { get; set; }
        public bool isvisible { get; set; } = true;

        [JsonIgnore]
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

    /// <summary>
    /// One line of a chat, made from a ListItem; Typ picks the template in ChatTemplateSelector.
    /// </summary>
    public class ChatItem
    {
        public string Typ { get; set; }
        public FormattedString Text { get; set; }
        public Color Color { get; set; }
        public string ImgSrc { get; set; }
        public string ButtonText { get; set; }
        public ICommand Command { get; set; }
        public string id { get; set; }
    }
}
