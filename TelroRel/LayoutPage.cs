/*
 * Turns a PageItem's control list into Xamarin.Forms views, loads server data into the controls
 * that need it, and runs control actions. BuildContent calls CreateControl for each control. Input
 * views are registered in postFields, so that a POST action can send their values. Server-backed
 * controls (list, grid, carousel, chat, map) are wrapped by AddDataControl into DataControl
 * entries. RefreshListView then fills each entry through Common.CallWebservice and ShowItems.
 * ExecuteAction picks what an action string does, and OpenPage records every page it opens in the
 * call stack of the root LayoutPage. The constructor and RefreshPage both build the content first
 * and load data second, because loading only walks the dataControls that building fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// Builds a page's content from its PageItem, loads the data of its list controls from the
    /// server and runs the actions of its controls.
    /// </summary>
    public class LayoutPage
    {
        /// <summary>
        /// The page whose content BuildContent replaces, and on which alerts are shown.
        /// </summary>
        public Page Page;
        /// <summary>
        /// RefreshPage can swap this for a freshly looked-up item before rebuilding.
        /// </summary>
        public PageItem pageitem;
        /// <summary>
        /// Added to every data web service call when nonzero, and passed on to pages opened from
        /// here.
        /// </summary>
        public long AccountID;
        /// <summary>
        /// Pages opened from this page (or from the tab it shows), first one first.
        /// </summary>
        public List<TabbedData> callStack = new List<TabbedData>();
        /// <summary>
        /// The input views of the page by control name; a POST action sends their values.
        /// </summary>
        public Dictionary<string, View> postFields = new Dictionary<string, View>();

        /// <summary>
        /// Creates and opens new pages, refreshes badges when this page appears, and reloads the
        /// layout after a login reply.
        /// </summary>
        MainPage main;
        /// <summary>
        /// The page that opened this one. OpenPage follows these links up to the root, whose
        /// callStack records every opened page.
        /// </summary>
        LayoutPage parentPage;
        /// <summary>
        /// The selection this page was opened with. Every caption, value and action passes through
        /// MainPage.Replace with it.
        /// </summary>
        ListItem auswahl;
        List<DataControl> dataControls = new List<DataControl>();
        /// <summary>
        /// The message entries of chat controls, emptied after each successful POST.
        /// </summary>
        List<Entry> chatEntries = new List<Entry>();

        /// <summary>
        /// A control whose items come from the server: the view that shows them, in a box with
        /// an activity indicator, where an error text can take its place.
        /// </summary>
        class DataControl
        {
            public ControlItem ctl;
            public View view;
            /// <summary>
            /// Child 0 is the indicator and child 1 is the view. RefreshListView swaps child 1 with
            /// an error label and back again.
            /// </summary>
            public StackLayout box;
            public ActivityIndicator waiting;
            /// <summary>
            /// The last full list from the server. Filter always derives from this, so narrowing
            /// the list never discards items.
            /// </summary>
            public List<ListItem> items = new List<ListItem>();
        }

        public LayoutPage(Page page, PageItem pageitem, MainPage main, LayoutPage parentPage = null, ListItem auswahl = null, long accountid = 0, bool active = true)
        {
            Page = page;
            this.pageitem = pageitem;
            this.main = main;
            this.parentPage = parentPage;
            this.auswahl = auswahl;
            AccountID = accountid;

            // Subscribed before building, so the page becomes the active layout again each time it
            // reappears.
            page.Appearing += Page_Appearing;
            BuildContent();

            // A page inside a tab becomes the active layout only when its tab appears.
            if (active)
                App.layoutPage = this;

            // Shows the indicators and asks for a full load, not a delta.
            RefreshListView(true, false);
        }

        public void Page_Appearing(object sender, EventArgs e)
        {
            // Runs on each appearance, for example after navigating back, so that App.layoutPage
            // always points at the visible layout.
            App.layoutPage = this;
            main.RefreshBadges(false);
        }

        public void ResetCallstack()
        {
            callStack.Clear();
        }

        /// <summary>
        /// Goes back to the first page of the navigation page, then builds this page again from
        /// the layout name and reloads its data.
        /// </summary>
        public void RefreshPage(Page page, string name)
        {
            // The pop is not awaited, so the rebuild below starts while the navigation is still
            // running.
            if (page is NavigationPage navigationPage)
                navigationPage.PopToRootAsync();

            // An unknown name keeps the current pageitem, which is then rebuilt unchanged.
            var item = Common.GetPage(name);
            if (item != null)
                pageitem = item;
            BuildContent();
            RefreshListView(true, false);
        }

        /// <summary>
        /// A content page gets a StackLayout of the controls, in a ScrollView unless it holds a
        /// control that scrolls itself; a carousel page gets one content page per control.
        /// </summary>
        void BuildContent()
        {
            // BuildContent also runs from RefreshPage. Without clearing, POST would read discarded
            // views and RefreshListView would load data into boxes that are no longer shown.
            postFields.Clear();
            dataControls.Clear();
            chatEntries.Clear();

            if (Page is CarouselPage carouselPage)
            {
                carouselPage.Children.Clear();
                foreach (var ctl in pageitem.controls)
                {
                    var view = CreateControl(ctl);
                    // Null means the control is hidden or its type is unknown, so it gets no
                    // carousel page.
                    if (view == null)
                        continue;
                    var sl = new StackLayout();
                    sl.Children.Add(view);
                    carouselPage.Children.Add(new ContentPage { Title = ctl.caption, Content = sl, BackgroundColor = AppColors.Back });
                }
                return;
            }

            var stack = new StackLayout { BackgroundColor = AppColors.Back };
            bool scrolling = false;
            foreach (var ctl in pageitem.controls)
            {
                var view = CreateControl(ctl);
                if (view == null)
                    continue;
                stack.Children.Add(view);
                // A single control of any of these types makes the whole stack go into the page
                // directly instead of into a ScrollView.
                scrolling = scrolling || ctl.type == "list" || ctl.type == "chat" || ctl.type == "grid" || ctl.type == "carousel" || ctl.type == "map";
            }

            // Any page that is not a CarouselPage must be a ContentPage; another page type throws
            // on this cast.
            var contentPage = (ContentPage)Page;
            contentPage.BackgroundColor = AppColors.Back;
            if (scrolling)
                contentPage.Content = stack;
            else
                contentPage.Content = new ScrollView { Content = stack };
        }

        View CreateControl(ControlItem ctl)
        {
            // A null result hides the control. A non-empty result is used as the caption in place
            // of ctl.caption.
            var visible = MainPage.IsActionVisible(ctl, auswahl);
            if (visible == null)
                return null;

            var caption = visible != "" ? visible : MainPage.Replace(ctl.caption, auswahl);
            var value = MainPage.Replace(ctl.value, auswahl);

            switch (ctl.type)
            {
                case "label":
                    return Controls.GetLabel(caption, false, false, ctl);
                case "title":
                    return Controls.GetLabel(caption, true);
                case "center":
                    return Controls.GetLabelCenter(caption);
                case "button":
                    {
                        var button = GetButton(caption, ctl);
                        button.Clicked += (sender, e) => ExecuteAction(ctl, auswahl);
                        return button;
                    }
                case "web":
                    {
                        var webview = Controls.GetWebView(ctl);
                        if (value.StartsWith("http://") || value.StartsWith("https://"))
                            webview.Source = new UrlWebViewSource { Url = value };
                        else
                            webview.Source = new HtmlWebViewSource { Html = value };
                        return webview;
                    }
                case "entry":
                case "password":
                    {
                        var entry = new Entry
                        {
                            Placeholder = caption,
                            Text = value,
                            IsPassword = ctl.type == "password",
                            TextColor = AppColors.EntryText,
                            BackgroundColor = AppColors.EntryBack,
                            PlaceholderColor = AppColors.PlaceholdersText
                        };
                        Common.SetFont(entry);
                        // Keyed by control name, so a second control with the same name replaces
                        // the first in what gets posted. A null name throws, since dictionary keys
                        // cannot be null.
                        postFields[ctl.name] = entry;
                        return entry;
                    }
                case "editor":
                    {
                        var editor = new ExtendedEditorControl
                        {
                            HasRoundedCorner = ctl.HasConfig("rounded"),
                            Placeholder = caption,
                            Text = value,
                            TextColor = AppColors.EntryText,
                            PlaceholderColor = AppColors.PlaceholdersText
                        };
                        Common.SetFont(editor);
                        postFields[ctl.name] = editor;
                        return editor;
                    }
                case "checkbox":
                    return Controls.GetCheckbox(this, ctl.name, caption, value == "1");
                case "rating":
                    {
                        // The hidden Entry carries the value into postFields, where GetPostValue
                        // reads it through the Entry case. A non-numeric value starts the bar at 0
                        // stars, and a missing "stars" config gives 5.
                        var hidden = new Entry { IsVisible = false, Text = value };
                        postFields[ctl.name] = hidden;
                        int.TryParse(value, out int stars);
                        return new RatingBar(Convert.ToInt32(ctl.GetConfig("stars") ?? "5"), hidden, stars);
                    }
                case "date":
                    {
                        var datePicker = new DatePicker { TextColor = AppColors.EntryText };
                        // An unparsable value keeps the picker's default date.
                        if (DateTime.TryParse(value, out DateTime date))
                            datePicker.Date = date;
                        Common.SetFont(datePicker);
                        postFields[ctl.name] = datePicker;
                        return datePicker;
                    }
                case "picker":
                    {
                        // The value lists the options separated by '|', so "A|B|C" gives three.
                        // The chosen string is posted, or "" when nothing is selected.
                        var picker = new Picker { Title = caption, ItemsSource = value.Split('|'), TextColor = AppColors.EntryText };
                        Common.SetFont(picker);
                        postFields[ctl.name] = picker;
                        return picker;
                    }
                case "radio":
                    {
                        var radios = new StackLayout();
                        foreach (var option in value.Split('|'))
                        {
                            // The shared GroupName lets only one button of this control be
                            // checked. The StackLayout itself is registered, and GetPostValue
                            // takes the first checked button's content.
                            var radio = new RadioButton { Content = option, GroupName = ctl.name, TextColor = AppColors.LabelText };
                            Common.SetFont(radio);
                            radios.Children.Add(radio);
                        }
                        postFields[ctl.name] = radios;
                        return radios;
                    }
                case "search":
                    {
                        var search = new SearchBar { Placeholder = caption, TextColor = AppColors.EntryText };
                        Common.SetFont(search);
                        // Refilters the page's lists on every keystroke.
                        search.TextChanged += (sender, e) => Filter(e.NewTextValue);
                        return search;
                    }
                case "list":
                    {
                        var listView = new ListView
                        {
                            HasUnevenRows = true,
                            SeparatorColor = AppColors.ListViewSeparatorColor,
                            BackgroundColor = AppColors.Back
                        };
                        switch (ctl.GetConfig("template"))
                        {
                            case "image":
                                listView.ItemTemplate = ListViewTemplates.ListViewImageTemplate(ctl);
                                break;
                            case "table":
                                listView.ItemTemplate = ListViewTemplates.ListViewTableTemplate(ctl.GetConfig("table"), ItemCommand(ctl));
                                break;
                            default:
                                listView.ItemTemplate = ListViewTemplates.ListViewBoxTemplate(ctl);
                                break;
                        }
                        listView.ItemTapped += (sender, e) =>
                        {
                            var item = (ListItem)e.Item;
                            // Set on the tapped item itself, which the list's items come from.
                            item.selectedcolor = AppColors.ListViewSelected;
                            ExecuteAction(ctl, item);
                        };
                        // The box is returned, so the page shows the indicator above the list.
                        return AddDataControl(ctl, listView);
                    }
                case "grid":
                    {
                        var grid = new StackLayout { BackgroundColor = AppColors.Back };
                        BindableLayout.SetItemTemplate(grid, ListViewTemplates.ListViewTableTemplateGrid(ctl.GetConfig("table"), ItemCommand(ctl)));
                        return AddDataControl(ctl, grid);
                    }
                case "carousel":
                    {
                        // Without a "height" config the carousel template gets 200.
                        var carousel = new CarouselView { ItemTemplate = new CarouselTemplateSelector(ItemCommand(ctl), ctl.GetConfigHeight(200)) };
                        return AddDataControl(ctl, carousel);
                    }
                case "chat":
                    {
                        var chat = new ListView
                        {
                            HasUnevenRows = true,
                            SeparatorVisibility = SeparatorVisibility.None,
                            BackgroundColor = AppColors.Back,
                            ItemTemplate = new ChatTemplateSelector(ItemCommand(ctl))
                        };
                        var stack = new StackLayout();
                        stack.Children.Add(AddDataControl(ctl, chat));

                        var entry = new Entry { TextColor = AppColors.EntryText, BackgroundColor = AppColors.EntryBack, PlaceholderColor = AppColors.PlaceholdersText };
                        Common.SetFont(entry);
                        // A chat control without a name posts its message under "text".
                        postFields[ctl.name ?? "text"] = entry;
                        chatEntries.Add(entry);
                        stack.Children.Add(entry);

                        var send = GetButton("Senden", ctl);
                        // A throwaway ControlItem sends the POST to the chat's own web service.
                        // ExecuteAction then posts every field of the page, including this entry,
                        // and on success clears the entries and reloads.
                        send.Clicked += (sender, e) => ExecuteAction(new ControlItem { action = "POST:" + WebService(ctl) }, auswahl);
                        stack.Children.Add(send);
                        return stack;
                    }
                case "map":
                    {
                        // Without a "height" config the map is 300 high.
                        var map = new CustomMap { HeightRequest = ctl.GetConfigHeight(300) };
                        return AddDataControl(ctl, map);
                    }
            }
            return null;
        }

        View AddDataControl(ControlItem ctl, View view)
        {
            // The indicator starts hidden. RefreshListView shows it only when asked to wait.
            var data = new DataControl { ctl = ctl, view = view, box = new StackLayout(), waiting = new ActivityIndicator { Color = AppColors.Waiting, IsVisible = false } };
            data.box.Children.Add(data.waiting);
            data.box.Children.Add(view);
            dataControls.Add(data);
            return data.box;
        }

        /// <summary>
        /// The command of a template's tap or button: runs the control's action for the item with
        /// the id it is given.
        /// </summary>
        Command ItemCommand(ControlItem ctl)
        {
            // The DataControl and its items are looked up when the command runs, not when it is
            // built. This matters because ItemCommand is called before AddDataControl registers
            // the control, and items are replaced on each load.
            return new Command((id) =>
            {
                var data = dataControls.First(d => d.ctl == ctl);
                // Ids are compared as strings, so a tapped id only matches an item whose id has
                // the same text.
                var item = data.items.FirstOrDefault(i => i.id == id?.ToString());
                if (item != null)
                    ExecuteAction(ctl, item);
            });
        }

        /// <summary>
        /// The web service of a data control; the cache file is named after it.
        /// </summary>
        string WebService(ControlItem ctl)
        {
            // With value "news?x=1" and AccountID 42 the result is "news?x=1&accountid=42". With
            // AccountID 0 it is just the replaced value.
            return MainPage.Replace(ctl.value, auswahl) + (AccountID != 0 ? "&accountid=" + AccountID : "");
        }

        /// <summary>
        /// Shows only the items of the page's lists whose caption or details contain the text.
        /// </summary>
        void Filter(string text)
        {
            // Only "list" controls are filtered; grids, carousels, chats and maps keep their
            // items. An empty text restores the full list. Matching ignores case, so "ber" matches
            // a caption "Berlin".
            foreach (var data in dataControls.Where(d => d.ctl.type == "list"))
            {
                ((ListView)data.view).ItemsSource = string.IsNullOrEmpty(text) ? data.items : data.items.Where(i =>
                    (i.caption ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (i.details ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        void ShowItems(DataControl data)
        {
            var items = data.items;
            switch (data.view)
            {
                case CustomMap map:
                    // Pins are cleared before the center check. A map with no "center" config and
                    // no items is therefore left empty.
                    map.Pins.Clear();
                    var center = data.ctl.GetConfig("center") ?? items.FirstOrDefault()?.extra1;
                    if (center == null)
                        return;
                    // The radius comes from the "km" config, 10 when absent.
                    map.Init(CustomMap.GetLocation(center), Convert.ToInt32(data.ctl.GetConfig("km") ?? "10"));
                    foreach (var item in items)
                    {
                        var pin = new CustomPin { Position = CustomMap.GetLocation(item.extra1), Label = item.caption, Address = item.details, farbe = item.status };
                        // Each pin's info window runs the control's action for its own item.
                        pin.CustomInfoWindowClicked += (sender) => ExecuteAction(data.ctl, item);
                        map.AddPin(pin);
                    }
                    break;
                case CarouselView carousel:
                    carousel.ItemsSource = items;
                    break;
                // This case has to precede the plain ListView case, or chat lists would get raw
                // ListItems instead of ChatItems.
                case ListView listView when data.ctl.type == "chat":
                    listView.ItemsSource = items.Select(item => GetChatItem(data.ctl, item)).ToList();
                    break;
                case ListView listView:
                    listView.ItemsSource = items;
                    break;
                // Only grids reach this case, because data.view is never the box itself.
                case StackLayout grid:
                    BindableLayout.SetItemsSource(grid, items);
                    break;
            }
        }

        /// <summary>
        /// A chat line: the caption (sender and date) above the details, whose links open on tap.
        /// Own messages ("r") and others' ("l") get their bubble colours.
        /// </summary>
        ChatItem GetChatItem(ControlItem ctl, ListItem item)
        {
            var text = new FormattedString();
            // The caption is drawn two steps smaller than label text, on its own line above the
            // message.
            var caption = new Span { Text = item.caption + "\n", TextColor = AppColors.ChatDate, FontSize = Common.GetFontSize(typeof(Label), -2) };
            Common.SetFont(caption);
            text.Spans.Add(caption);
            foreach (var section in GetSections(item.details ?? ""))
            {
                var span = new Span { Text = section.Text, TextColor = section.Link == "" ? AppColors.ChatText : AppColors.ChatLink };
                if (section.Link != "")
                {
                    // Copied into a local so each span's command opens its own link.
                    var link = section.Link;
                    span.TextDecorations = TextDecorations.Underline;
                    span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Common.OpenUrl(link)) });
                }
                Common.SetFont(span);
                text.Spans.Add(span);
            }
            return new ChatItem
            {
                Typ = item.status,
                Text = text,
                Color = item.status == "l" ? AppColors.ChatOther : item.status == "r" ? AppColors.ChatMe : AppColors.Back,
                ImgSrc = item.icon,
                ButtonText = item.caption,
                Command = new Command(() => ExecuteAction(ctl, item)),
                id = item.id
            };
        }

        /// <summary>
        /// Splits a text into plain sections and links (http:// or https:// up to the next blank).
        /// </summary>
        static List<StringSection> GetSections(string text)
        {
            var sections = new List<StringSection>();
            // Because the pattern has a capture group, the links stay in the result at odd
            // indexes. For "a LINK b", where LINK is an http address, the parts are "a ", LINK, "
            // b". Empty parts appear when the text starts or ends with a link. They are skipped,
            // but only after indexing, so the odd/even rule still holds.
            var parts = Regex.Split(text, @"(https?://\S+)");
            for (int i = 0; i < parts.Length; i++)
                if (parts[i] != "")
                    sections.Add(i % 2 == 1 ? new StringSection(parts[i], parts[i]) : new StringSection(parts[i]));
            return sections;
        }

        /// <summary>
        /// The text a POST action sends for an input view.
        /// </summary>
        static string GetPostValue(View view)
        {
            switch (view)
            {
                // ExtendedEditorControl reaches the Editor case. An unmatched view type posts "".
                case Entry entry:
                    return entry.Text ?? "";
                case Editor editor:
                    return editor.Text ?? "";
                case Switch chk:
                    return chk.IsToggled ? "1" : "0";
                case DatePicker datePicker:
                    // Always year-month-day with a four-digit year, whatever the device culture.
                    return datePicker.Date.ToString("yyyy-MM-dd");
                case Picker picker:
                    return picker.SelectedItem as string ?? "";
                case StackLayout radios:
                    // Returns the content of the first checked radio button, or "" when none is
                    // checked.
                    return radios.Children.OfType<RadioButton>().Where(r => r.IsChecked).Select(r => r.Content.ToString()).FirstOrDefault() ?? "";
            }
            return "";
        }

        /// <summary>
        /// Reloads the items of every data control from its web service, or from its cache file
        /// when the server cannot be reached. deltasync asks only for items newer than the cached
        /// ones.
        /// </summary>
        public void RefreshListView(bool waiting, bool deltasync)
        {
            // The loop runs over a copy, so changes to dataControls made while it runs don't break
            // the enumeration.
            foreach (var data in dataControls.ToList())
            {
                // With waiting false, as on a delta refresh, the indicators stay hidden.
                data.waiting.IsVisible = data.waiting.IsRunning = waiting;
                Common.CallWebservice(WebService(data.ctl), (result) =>
                {
                    data.waiting.IsVisible = data.waiting.IsRunning = false;
                    // The six-character "ERROR:" prefix is cut off before the alert. The view
                    // keeps its old items in that case.
                    if (result.StartsWith("ERROR:"))
                    {
                        Page.DisplayAlert("Fehler", result.Substring(6), "OK");
                        return;
                    }
                    // A reply of JSON null gives an empty list instead of null, so ShowItems and
                    // Filter never see null.
                    data.items = JsonConvert.DeserializeObject<List<ListItem>>(result) ?? new List<ListItem>();
                    // Puts the view back if an earlier failure had replaced it with an error
                    // label.
                    if (data.box.Children[1] != data.view)
                        data.box.Children[1] = data.view;
                    ShowItems(data);
                }, (result) =>
                {
                    data.waiting.IsVisible = data.waiting.IsRunning = false;
                    // The failure text replaces the view until a later load succeeds.
                    data.box.Children[1] = Controls.GetLabelCenter(result);
                }, true, deltasync);
            }
        }

        public void ExecuteAction(ControlItem ctl, ListItem auswahl)
        {
            var action = MainPage.Replace(ctl.action, auswahl);
            var caption = MainPage.Replace(ctl.caption, auswahl);
            var interf = DependencyService.Get<ITelroRel>();

            // An action that is empty after replacement does nothing.
            if (action == "")
            {
                return;
            }
            if (action == "#exit" || action == "#logout")
            {
                App.masterMainPage.ExecuteCommand(caption, action);
            }
            else if (action.StartsWith("http://") || action.StartsWith("https://"))
            {
                Common.OpenUrl(action);
            }
            else if (action.StartsWith("DIAL:"))
            {
                if (interf != null)
                    interf.Dial(MainPage.IsActionVisible(ctl, auswahl));
            }
            else if (action.StartsWith("POST:"))
            {
                // The rest of the action after "POST:" is the web service.
                Post(action.Substring(5));
            }
            else if (action == "#file")
            {
                if (interf != null)
                    OpenFile(interf, auswahl);
            }
            else if (action == "#calendar" || action == "#contact")
            {
                if (interf != null)
                    AddToDevice(interf, action, auswahl);
            }
            else
            {
                // Anything else is taken as the name of a layout page.
                OpenPage(action, auswahl);
            }
        }

        /// <summary>
        /// Downloads the selection's link into the download folder and hands it to a viewer for
        /// its mime type (extra1).
        /// </summary>
        void OpenFile(ITelroRel interf, ListItem auswahl)
        {
            // The file name is the part after the last '/'. A link without '/' is used whole.
            var name = auswahl.link.Substring(auswahl.link.LastIndexOf('/') + 1);
            // The second argument depends on whether file system permission is granted.
            var path = interf.GetDownloadPath("TelroRel", interf.HasPermissionFilesystem() ? 0 : 2) + "/" + name;
            Common.DownloadFile(new Uri(auswahl.link), path, () =>
            {
                var answer = interf.OpenFile(name, auswahl.extra1, path);
                // A null or empty answer means the viewer opened the file.
                if (!string.IsNullOrEmpty(answer))
                    Page.DisplayAlert("Fehler", answer, "OK");
            });
        }

        /// <summary>
        /// "#calendar": an event from extra1 to extra2 at extra3; "#contact": company extra1, the
        /// two numbers of dial and the mails extra2 and extra3.
        /// </summary>
        async void AddToDevice(ITelroRel interf, string action, ListItem auswahl)
        {
            (bool success, string text) result;
            if (action == "#calendar")
            {
                // Both times are parsed with the invariant culture, so the device's culture
                // doesn't change how they are read.
                result = await interf.AddEventToCalendar(DateTime.Parse(auswahl.extra1, CultureInfo.InvariantCulture), DateTime.Parse(auswahl.extra2, CultureInfo.InvariantCulture),
                    auswahl.caption, auswahl.details, auswahl.extra3);
            }
            else
            {
                // dial may hold two numbers separated by '~': "123~456" gives "123" and "456",
                // while "123" gives "123" and "". A missing dial gives "" for both.
                var numbers = (auswahl.dial ?? "").Split('~');
                result = await interf.AddContact(auswahl.extra1, auswahl.caption, numbers[0], numbers.Length > 1 ? numbers[1] : "", auswahl.extra2, auswahl.extra3);
            }
            if (!result.success)
                await Page.DisplayAlert("Fehler", result.text, "OK");
        }

        /// <summary>
        /// Sends the input fields as a JSON object name → text. A token reply logs in; any other
        /// reply but "OK" is shown, and the page's data is reloaded.
        /// </summary>
        void Post(string webservice)
        {
            // Every registered field is sent, including hidden rating entries and chat entries,
            // each under its control name.
            var data = new Dictionary<string, string>();
            foreach (var field in postFields)
                data[field.Key] = GetPostValue(field.Value);

            Common.CallWebservice(webservice, JsonConvert.SerializeObject(data), (result) =>
            {
                if (result.StartsWith("ERROR:"))
                {
                    Page.DisplayAlert("Fehler", result.Substring(6), "OK");
                    return;
                }
                if (result.StartsWith("TOKEN:"))
                {
                    // The text after "TOKEN:" is stored and saved to file. LoadLayout then runs
                    // instead of the data reload below.
                    App.token = result.Substring(6);
                    Common.Write("token.txt", App.token);
                    main.LoadLayout();
                    return;
                }
                // An "OK" or empty reply stays silent.
                if (result != "OK" && result != "")
                    Page.DisplayAlert("Hinweis", result, "OK");

                // Chat entries are cleared only after a reply that is neither an error nor a
                // token.
                foreach (var entry in chatEntries)
                    entry.Text = "";
                RefreshListView(true, false);
            }, (result) =>
            {
                Page.DisplayAlert("Fehler", result, "OK");
            });
        }

        /// <summary>
        /// Opens the page named by the action; text after the first '-' is the id of a new
        /// selection. The page is recorded in the call stack of the first page of the chain.
        /// </summary>
        void OpenPage(string action, ListItem auswahl)
        {
            ListItem selection = null;
            if (action.Contains("-"))
            {
                // Only the first '-' splits, so "detail-12-3" opens page "detail" with id "12-3".
                var p = action.IndexOf("-");
                selection = new ListItem { id = action.Substring(p + 1) };
                action = action.Substring(0, p);
            }

            var pageitm = Common.GetPage(action);
            if (pageitm == null)
            {
                Page.DisplayAlert("Fehler", "Layout " + action + " nicht gefunden", "OK");
                return;
            }

            // A new selection from the action overrides this page's; otherwise the new page
            // inherits it.
            var newPage = main.CreatePage(pageitm, this, selection ?? auswahl, null, AccountID);
            var root = this;
            while (root.parentPage != null)
                root = root.parentPage;
            // Records App.layoutPage, the layout active at the moment of opening, in the root
            // page's stack, whichever page in the chain opened it.
            root.callStack.Add(new TabbedData { name = pageitm.name, layout = App.layoutPage });

            main.OpenNewPage(Page, newPage, pageitm.type == "noheader");
        }

        public static Button GetButton(string caption, ControlItem ctl)
        {
            // Part 0 of the "color" config sets the text colour and part 1 the background.
            var button = new Button
            {
                Text = caption,
                TextColor = GetItemColor(ctl, AppColors.ButtonText),
                BackgroundColor = GetItemColor(ctl, AppColors.ButtonBack, 1),
                FontSize = Common.GetFontSize(typeof(Button))
            };
            Common.SetFont(button);
            return button;
        }

        /// <summary>
        /// The control's config "color" holds "text|back" as hex colours; nr picks one. A missing
        /// control, key or part gives std.
        /// </summary>
        public static Color GetItemColor(ControlItem ctl, Color std, int nr = 0)
        {
            // With "#FFFFFF|#0000FF", nr 0 gives white and nr 1 blue. With "|#0000FF", nr 0 gives
            // std because the part is empty. With a single part, nr 1 gives std because the part
            // is missing.
            var colors = ctl?.GetConfig("color");
            if (string.IsNullOrEmpty(colors))
                return std;
            var parts = colors.Split('|');
            if (parts.Length <= nr || parts[nr] == "")
                return std;
            return Color.FromHex(parts[nr]);
        }
    }
}
