using System;
using System.Collections.Generic;
using System.Linq;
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
        public Page Page;
        public PageItem pageitem;
        public long AccountID;
        /// <summary>
        /// Pages opened from this page (or from the tab it shows), first one first.
        /// </summary>
        public List<TabbedData> callStack = new List<TabbedData>();
        /// <summary>
        /// The input views of the page by control name; a POST action sends their values.
        /// </summary>
        public Dictionary<string, View> postFields = new Dictionary<string, View>();

        MainPage main;
        LayoutPage parentPage;
        ListItem auswahl;

        public LayoutPage(Page page, PageItem pageitem, MainPage main, LayoutPage parentPage = null, ListItem auswahl = null, long accountid = 0, bool active = true)
        {
            Page = page;
            this.pageitem = pageitem;
            this.main = main;
            this.parentPage = parentPage;
            this.auswahl = auswahl;
            AccountID = accountid;

            page.Appearing += Page_Appearing;
            BuildContent();

            // A page inside a tab becomes the active layout only when its tab appears.
            if (active)
                App.layoutPage = this;

            RefreshListView(true, false);
        }

        public void Page_Appearing(object sender, EventArgs e)
        {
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
            if (page is NavigationPage navigationPage)
                navigationPage.PopToRootAsync();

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
            postFields.Clear();

            if (Page is CarouselPage carouselPage)
            {
                carouselPage.Children.Clear();
                foreach (var ctl in pageitem.controls)
                {
                    var view = CreateControl(ctl);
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
                scrolling = scrolling || ctl.type == "list" || ctl.type == "chat" || ctl.type == "grid" || ctl.type == "carousel" || ctl.type == "map";
            }

            var contentPage = (ContentPage)Page;
            contentPage.BackgroundColor = AppColors.Back;
            if (scrolling)
                contentPage.Content = stack;
            else
                contentPage.Content = new ScrollView { Content = stack };
        }

        View CreateControl(ControlItem ctl)
        {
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
                        var hidden = new Entry { IsVisible = false, Text = value };
                        postFields[ctl.name] = hidden;
                        int.TryParse(value, out int stars);
                        return new RatingBar(Convert.ToInt32(ctl.GetConfig("stars") ?? "5"), hidden, stars);
                    }
                case "date":
                    {
                        var datePicker = new DatePicker { TextColor = AppColors.EntryText };
                        if (DateTime.TryParse(value, out DateTime date))
                            datePicker.Date = date;
                        Common.SetFont(datePicker);
                        postFields[ctl.name] = datePicker;
                        return datePicker;
                    }
                case "picker":
                    {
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
                            var radio = new RadioButton { Content = option, GroupName = ctl.name, TextColor = AppColors.LabelText };
                            Common.SetFont(radio);
                            radios.Children.Add(radio);
                        }
                        postFields[ctl.name] = radios;
                        return radios;
                    }
            }
            return null;
        }

        /// <summary>
        /// The text a POST action sends for an input view.
        /// </summary>
        static string GetPostValue(View view)
        {
            switch (view)
            {
                case Entry entry:
                    return entry.Text ?? "";
                case Editor editor:
                    return editor.Text ?? "";
                case Switch chk:
                    return chk.IsToggled ? "1" : "0";
                case DatePicker datePicker:
                    return datePicker.Date.ToString("yyyy-MM-dd");
                case Picker picker:
                    return picker.SelectedItem as string ?? "";
                case StackLayout radios:
                    return radios.Children.OfType<RadioButton>().Where(r => r.IsChecked).Select(r => r.Content.ToString()).FirstOrDefault() ?? "";
            }
            return "";
        }

        /// <summary>
        /// Reloads the data of the page's list controls. The page has none yet, so nothing is
        /// loaded.
        /// </summary>
        public void RefreshListView(bool waiting, bool deltasync)
        {
        }

        public void ExecuteAction(ControlItem ctl, ListItem auswahl)
        {
            var action = MainPage.Replace(ctl.action, auswahl);
            var caption = MainPage.Replace(ctl.caption, auswahl);
            var interf = DependencyService.Get<ITelroRel>();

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
                Post(action.Substring(5));
            }
            else
            {
                OpenPage(action, auswahl);
            }
        }

        /// <summary>
        /// Sends the input fields as a JSON object name → text. A token reply logs in; any other
        /// reply but "OK" is shown, and the page's data is reloaded.
        /// </summary>
        void Post(string webservice)
        {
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
                    App.token = result.Substring(6);
                    Common.Write("token.txt", App.token);
                    main.LoadLayout();
                    return;
                }
                if (result != "OK" && result != "")
                    Page.DisplayAlert("Hinweis", result, "OK");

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

            var newPage = main.CreatePage(pageitm, this, selection ?? auswahl, null, AccountID);
            var root = this;
            while (root.parentPage != null)
                root = root.parentPage;
            root.callStack.Add(new TabbedData { name = pageitm.name, layout = App.layoutPage });

            main.OpenNewPage(Page, newPage, pageitm.type == "noheader");
        }

        public static Button GetButton(string caption, ControlItem ctl)
        {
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
