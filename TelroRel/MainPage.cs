/*
 * Builds the app's flyout root and decides which page appears in its detail area. Startup reads
 * the stored token and config, asks the webservice for the menu layout and falls back to the
 * cached layout.txt; then either a start page or the pages from a push message are opened.
 * CreatePage turns PageItem descriptions into pages recursively: tab types become tabbed pages,
 * autotab types get one tab per account from getaccounts, and other types become content pages
 * driven by LayoutPage. The tablist dictionary, rebuilt by every LoadLayout, maps each tabbed page
 * to the LayoutPages behind its tabs so tab switches and RefreshBadges can reach them. Location is
 * checked every two minutes and sent only when it changed and a token is set.
 */
using System;
using System.Collections.Generic;
using Plugin.Badge;
using Plugin.Badge.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace TelroRel
{
    public class MainPage : FlyoutPage
    {
        /// <summary>
        /// Flyout menu; LoadLayout's result handlers call its LoadMenu, and badge refreshes update
        /// it, so it must exist before LoadLayout runs.
        /// </summary>
        public MenuPage menu;
        /// <summary>
        /// Settings parsed from config.txt; ShowStart reads StartPage from it when neither the
        /// layout nor the token picks the start page.
        /// </summary>
        public Ini configuration;


        /// <summary>
        /// Static flag checked by RefreshBadges before it calls the webservice; it is true only
        /// while a badge result is being applied.
        /// </summary>
        static bool executingrefresh = false;
        /// <summary>
        /// Order matters: the config and the flyout menu are set up before LoadLayout, because its
        /// result handler uses both through menu.LoadMenu and ShowStart.
        /// </summary>
        public MainPage(PushData push = null)
        {
            try
            {
                App.masterMainPage = this;

                App.token = Common.Read("token.txt");

                configuration = new Ini(Common.Read("config.txt"));
                Common.SetStdColors();
                Detail = new ContentPage();
                Flyout = menu = new MenuPage();
                
                LoadLayout(push, true);

                UpdateGeoPos();
                Device.StartTimer(TimeSpan.FromMinutes(2), () =>
                {
                    UpdateGeoPos();
                    return true; // True = Repeat again, False = Stop the timer
                });

                // The flyout swipe gesture stays on only when the stored "flyout" property is
                // empty.
                IsGestureEnabled = Common.GetProperty("flyout") == "";

            }
            catch(Exception ex)
            {
                // Any setup error is shown to the user and also reported to the webservice with
                // its stack trace.
                DisplayAlert("Fehler", ex.Message + "\r\n" + ex.StackTrace, "OK");
                Common.CallWebservice("exeption:" + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Pushes newPage onto the navigation stack when the parent is a NavigationPage or sits
        /// directly in one; otherwise newPage replaces the whole detail area, and noheader has no
        /// effect.
        /// </summary>
        public async void OpenNewPage(Page parentPage, Page newPage, bool noheader= false)
        {
            if (parentPage is NavigationPage || (parentPage != null && parentPage.Parent is NavigationPage))
            {
                await parentPage.Navigation.PushAsync(newPage);

                // The bar is hidden only after the push completes, and only on the pushed page.
                if (noheader)
                    NavigationPage.SetHasNavigationBar(newPage, false);

            }
            else
            {
                Detail = newPage;
            }


        }

        /// <summary>
        /// Registers an empty TabbedData list for the new page in tablist. For each content child,
        /// CreatePage appends an entry in the same order as Children, so a child index also indexes
        /// this list.
        /// </summary>
        TabbedPage CreateTabbedPage(string caption, bool bottom= false)
        {
            var tabpage = new CustomTabbedPage(bottom);
            tabpage.Title = caption;
            tabpage.BackgroundColor = AppColors.Back;
            tabpage.BarBackgroundColor = AppColors.BarBack;
            tabpage.SelectedTabColor = AppColors.BarTextSelected;
            tabpage.UnselectedTabColor = AppColors.BarText;


            // Swiping between tabs is turned off on Android, so tabs change only by tapping the
            // bar.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(tabpage, false);

            tablist.Add(tabpage, new List<TabbedData>());
            // Per tab page, the index of the tab last shown; -1 until the first change, so that
            // change refreshes nothing.
            int selected = -1;
            // On a switch, the tab being left is refreshed first, then the new tab's layout is
            // told it appeared. Example: tab 0 is shown and the user picks tab 2, so tab 0 is
            // refreshed, selected becomes 2, and tab 2's Page_Appearing runs.
            tabpage.CurrentPageChanged += (sender, args) =>
            {
                if (selected != -1)
                    RefreshTab(tabpage, selected);
                selected = tabpage.Children.IndexOf(tabpage.CurrentPage);
                tablist[tabpage][selected].layout.Page_Appearing(null, null);
            };
            return tabpage;
        }

        /// <summary>
        /// Handles a menu or control command. "#exit" and "#logout" are fixed commands, and http or
        /// https targets open a web page. Anything else names a layout page, optionally followed by
        /// "-" and an id. The menu is closed whatever the outcome.
        /// </summary>
        public void ExecuteCommand(string caption, string action)
        {
            if (action == "#exit")
            {
                Exit();
            }
            else if (action == "#logout")
            {
                Logout();
            }
            else if (action.StartsWith("https://") || action.StartsWith("http://"))
            {
                CreateWebpage(caption, action);
            }
            else
            {
                ListItem auswahl = null;
                // The split is at the first "-": "details-42" opens page "details" with id "42",
                // and "a-b-c" opens "a" with id "b-c".
                if (action.Contains("-")) // Hängt die ID dran
                {
                    auswahl = new ListItem();
                    var p = action.IndexOf("-");
                    auswahl.id = action.Substring(p + 1);
                    action = action.Substring(0, p);

                }

                var pageitm = Common.GetPage(action);
                if (pageitm != null)
                {
                    OpenPage(pageitm, auswahl);
                }
                else
                {
                    DisplayAlert("Fehler", "Layout " + action + " nicht gefunden", "OK");
                }
            }



            CloseMenu();

        }

        /// <summary>
        /// Shows the URL in a web view inside a navigation page that replaces the detail area, so
        /// the caption appears as the bar title.
        /// </summary>
        public void CreateWebpage(string caption, string url)
        {
            var page = new ContentPage();
            page.Title = caption;
            WebView webview = Controls.GetWebView();
            webview.Source = new UrlWebViewSource() { Url = url };

            var st = new StackLayout();
            st.Children.Add(webview);
            page.Content = st;
            Detail = Controls.CreateNavigationPage(page);
        }

        /// <summary>
        /// Delegates to the platform service; when none is registered, nothing happens.
        /// </summary>
        public void Exit()
        {
            var interf = DependencyService.Get<ITelroRel>();
            if (interf != null)
                interf.Exit();
        }

        /// <summary>
        /// The logout call is made while the token is still set; afterwards the empty token is
        /// persisted, the cache and the app-icon badge are cleared, and the layout is reloaded.
        /// </summary>
        public void Logout()
        {
            Common.CallWebservice("logout");
            App.token = "";
            Common.Write("token.txt", App.token);
            Common.CacheLoeschen();
            Plugin.Badge.CrossBadge.Current.ClearBadge();
            LoadLayout();
            // With the token now empty, ShowStart resolves to the "login" page.
            ShowStart();
        }

        /// <summary>
        /// Without push data, one start page is opened. With push data, the first entry is opened
        /// as a page and each later entry runs as an action on the page the previous step led to.
        /// </summary>
        public void ShowStart(PushData push = null)
        {
            var startpage = App.layout.GetConfig("start");

            if (push == null)
            {
                // Resolution order: no token means "login"; otherwise the layout's "start"
                // setting, then StartPage from the config, which defaults to "start".
                var name = App.token == "" ? "login" : (startpage != null ? startpage : configuration.Get("StartPage", "start"));

                var pageitm = Common.GetPage(name);

                // Fallback when the named page is missing: "startextern" when logged out,
                // "startintern" when logged in.
                if (pageitm == null)
                    pageitm = App.token == "" ? Common.GetPage("startextern") : Common.GetPage("startintern");

                if (pageitm == null)
                {
                    DisplayAlert("Fehler", "Layout '" + name + "' nicht gefunden", "OK");
                    return;
                }

                OpenPage(pageitm);
            }
            else
            {
                int nr = 0;
                string lastpagename = "";
                // Example with pages A, B, C: A is opened; B's timer waits until the active layout
                // page is named A, then runs B and sets lastpagename to B; C's timer then waits
                // for B. The shared lastpagename is what chains them.
                foreach (var pushdata in push.pages)
                {
                    if (nr == 0)
                    {
                        var name = pushdata.command;
                        var pageitm = Common.GetPage(name);

                        if (pageitm == null)
                        {
                            DisplayAlert("Fehler", "Layout '" + name + "' nicht gefunden", "OK");
                            return;
                        }
                        OpenPage(pageitm, pushdata.auswahl, pushdata.accountid);

                        // For tab pages, auswahl.caption names the child page to preselect
                        // (CreatePage matches it against page names), so the next step must wait
                        // for that child rather than for the tabbed page itself.
                        lastpagename = pageitm.type != null && pageitm.type.StartsWith("tab") && (pushdata.auswahl != null && !string.IsNullOrEmpty(pushdata.auswahl.caption)) ? pushdata.auswahl.caption : name;

                    }
                    else
                    {
                        // Polls every 300 ms and keeps polling, with no limit, until the expected
                        // page is the active layout page.
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            if (App.layoutPage == null || App.layoutPage.pageitem.name != lastpagename)
                                return true;

                            ControlItem itm = new ControlItem();
                            itm.action = pushdata.command;
                            App.layoutPage.ExecuteAction(itm, pushdata.auswahl);
                            lastpagename = pushdata.command;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                        

                    }
                    nr++;
                }
            }
        }

        /// <summary>
        /// Builds the page and puts it in the detail area. Autotab pages first load the user's
        /// accounts and build one tab per usable account; other pages are built at once.
        /// </summary>
        public void OpenPage(PageItem pageitm, ListItem auswahl = null, long selectedaccount= 0)
        {
            if (!string.IsNullOrEmpty(pageitm.type) && pageitm.type.StartsWith("autotab")) 
            {

                Common.CallWebservice("getaccounts", (result) =>
                {
                    var vereine = JsonConvert.DeserializeObject<List<ListItem>>(result);
                    var using_vereine = new Dictionary<long, ListItem>();
                    foreach (var ve in vereine)
                    {
                        // Accounts with no modules are always kept. Plain "autotab" (7 chars)
                        // keeps accounts whose modules lack "E"; a longer type keeps accounts
                        // whose modules contain the suffix. Example: "autotabM" keeps modules "EM"
                        // but drops "E".
                        if (string.IsNullOrEmpty(ve.modules) || (pageitm.type.Length == 7 && !ve.modules.Contains("E"))
                        || (pageitm.type.Length > 7 && ve.modules.Contains(pageitm.type.Substring(7))))
                            using_vereine.Add(Convert.ToInt32(ve.id), ve);
                    }

                    // Noch nie angemeldet?
                    if (using_vereine.Count == 0)
                    {
                        DisplayAlert("Hinweis", "Sie sind mit keinem TelroRel-System verbunden", "OK");
                        return;
                    }

                    // The account to preselect falls back to App.lastaccountid when the caller
                    // gave none.
                    var pg = CreatePage(pageitm, null, null, using_vereine, 0, using_vereine.Count, selectedaccount != 0 ? selectedaccount : App.lastaccountid);
                    // With several accounts kept the result is a tabbed page and is shown as is; a
                    // single account gets a navigation page wrapped around it.
                    if (using_vereine.Count > 1)
                        Detail = pg;
                    else
                        Detail = Controls.CreateNavigationPage(pg, pageitm.type == "noheader");

                }, null, true);

            }
            else
            {
                var pg = CreatePage(pageitm, null, auswahl, null, selectedaccount);
                // Static and tabbed pages are placed as they are; other pages get a navigation
                // page, whose bar is hidden only when the type is exactly "noheader".
                if (pageitm.type != null && pageitm.type.StartsWith("static"))
                {
                    Detail = pg;
                }
                else if (pageitm.type != null && pageitm.type.StartsWith("tab"))
                {
                    Detail = pg;
                }
                else
                    Detail = Controls.CreateNavigationPage(pg, pageitm.type == "noheader");

            }

        }

        /// <summary>
        /// Builds a page from a PageItem and calls itself for tab children; tabpage is the tabbed
        /// page a child belongs to. Errors are reported to the webservice, and null is returned
        /// instead.
        /// </summary>
        public Page CreatePage(PageItem item, LayoutPage parentPage = null, ListItem auswahl = null, Dictionary<long, ListItem> accounts = null, long accountid=0, int accountcount=0, long selectedaccount = 0, TabbedPage tabpage = null)
        {
            try
            {
                if (item.type == "carousel")
                {
                    var carouselPage = new CarouselPage();
                    if (item.caption != null)
                        carouselPage.Title = Replace(item.caption, auswahl);
                    // The LayoutPage is created for its work on carouselPage; this method keeps no
                    // reference to it.
                    new LayoutPage(carouselPage, item, this, parentPage, auswahl, accountid);
                    return carouselPage;
                }
                else if (item.type == "tab" || item.type == "tabbottom")
                {
                    // Each control that passes the visibility check names a child page. Children
                    // are built with tabbedPage passed in, so content children register in
                    // tablist.
                    var tabbedPage = CreateTabbedPage(item.caption, item.type == "tabbottom");

                    Page currentpage = null;
                    foreach (var itm in item.controls)
                    {
                        // Called without a selection, so DIAL actions count as hidden and the
                        // status-matching rule is skipped.
                        if (IsActionVisible(itm) != null)
                        {

                            var pageitm = Common.GetPage(itm.action);
                            var tabpg = CreatePage(pageitm, parentPage, auswahl, null, 0, 0, 0, tabbedPage);

                            if (pageitm.type != null && pageitm.type.Contains("noheader"))
                                NavigationPage.SetHasNavigationBar(tabpg, false);

                            var pg = Controls.CreateNavigationPage(tabpg, false);
                            // A selection whose caption equals a child page's name makes that tab
                            // the current one.
                            if (auswahl != null && auswahl.caption == pageitm.name)
                                currentpage = pg;
                            pg.Title = itm.caption;
                            if (!string.IsNullOrEmpty(pageitm.icon))
                                pg.IconImageSource = pageitm.icon;

                            // A static tab's badge key is the control's action.
                            TabBadge.SetBadgeText(tabpg, GetBadge(itm.action));

                            TabBadge.SetBadgeColor(tabpg, AppColors.BadgeTabColor);
                            TabBadge.SetBadgeTextColor(tabpg, AppColors.BadgeTextColor);

                            tabbedPage.Children.Add(pg);

                        }
                    }

                    if (currentpage != null)
                        tabbedPage.CurrentPage = currentpage;

                    return tabbedPage;
                }
                else if (item.type != null && item.type.StartsWith("autotab") && accountcount != 1 && accountid == 0)
                {
                    var tabbedPage = CreateTabbedPage(item.caption);
                    
                    Page currentpage = null;
                    if (accounts != null)
                    {
                        foreach (var vereinitem in accounts)
                        {
                            var pageitm = Common.GetPage(item.name);
                            var tabpg = CreatePage(pageitm, parentPage, auswahl, accounts, vereinitem.Key, 0, 0, tabbedPage);

                            var pg = Controls.CreateNavigationPage(tabpg,false);
                            // The tab whose account id equals selectedaccount becomes the current
                            // tab.
                            if (vereinitem.Key == selectedaccount)
                                currentpage = pg;

                            pg.Title = vereinitem.Value.caption;
                            if (!string.IsNullOrEmpty(vereinitem.Value.icon))
                                pg.IconImageSource = vereinitem.Value.icon;
                            else
                                pg.IconImageSource = "home-25.png";

                            // Badge key is the page name followed by the account id, e.g. "news"
                            // with account 17 gives "news17".
                            TabBadge.SetBadgeText(tabpg, GetBadge(item.name + vereinitem.Key.ToString()));

                            TabBadge.SetBadgeColor(tabpg, AppColors.BadgeTabColor);
                            TabBadge.SetBadgeTextColor(tabpg, AppColors.BadgeTextColor);

                            tabbedPage.Children.Add(pg);

                        }
                    }

                    if (currentpage != null)
                        tabbedPage.CurrentPage = currentpage;

                    return tabbedPage;
                }
                else
                {
                    var contentPage = new ContentPage();

                    // Single-account case: count 1 and id 0 reach here, and the loop leaves
                    // accountid as the last key, which with one account is that account's id.
                    if (accountid == 0 && item.type != null && item.type.StartsWith("autotab"))
                    {
                        foreach (var vereinitem in accounts)
                        {
                            accountid = vereinitem.Key;
                        }

                    }                    
                    if (item.caption != null)
                        contentPage.Title = Replace(item.caption, auswahl);
                    // The last argument tells LayoutPage whether this page stands outside a tabbed
                    // page.
                    var layoutPage = new LayoutPage(contentPage, item, this, parentPage, auswahl, accountid, tabpage == null);
                        
                    if (tabpage != null)
                    {
                        // Registering the layout lets tab switches and RefreshBadges reach this
                        // child later.
                        tablist[tabpage].Add(new TabbedData() { name = item.name, layout = layoutPage });
                     }

                    return contentPage;
                }
            }
            catch (Exception ex)
            {
                Common.CallWebservice("exeption:" + ex.Message + "\r\n" + ex.StackTrace);

            }
            return null;
        }

        /// <summary>
        /// Returns null to hide a control and "" to show it; for DIAL actions it returns the phone
        /// number to use. Rules are checked in order, and the first one that decides wins.
        /// </summary>
        public static string IsActionVisible(ControlItem ctl, ListItem auswahl = null)
        {
            if (ctl.status != null && ctl.status.StartsWith("#"))
            {
                // A "#name#" status matches an application property of that name and shows the
                // control only when the value is non-empty. With no matching property, the checks
                // below continue.
                if (Application.Current.Properties != null)
                {
                    foreach (var item in Application.Current.Properties)
                    {
                        if (ctl.status == "#" + item.Key + "#")
                        {

                            return !string.IsNullOrEmpty((string)item.Value) ? "" : null;
                        }
                    }

                }
            }


            // Reached only if no property named "familie" matched above, so such controls are then
            // hidden.
            if (ctl.status == "#familie#")
            {
                return null;
            }

            if (ctl.status == "#network:online")
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return null;
                return "";
            }
            if (ctl.status == "#network:offline")
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    return null;
                return "";
            }

            if (ctl.status == "#ifgeo" || ctl.status == "#ifnotgeo")
            {
                // A position counts as known only when the stored text contains a comma.
                bool geo = Common.geopos != null && Common.geopos.Contains(",");

                return (ctl.status == "#ifgeo" ? geo : !geo) ? "" : null;
            }

            // "DIAL:n" picks the n-th '~'-separated number, counting from 0. Example: with dial
            // "111~~222", DIAL:1 is empty and hidden, DIAL:2 returns "222", and DIAL:3 is out of
            // range and hidden.
            if (ctl.action != null && ctl.action.StartsWith("DIAL:"))
            {
                if (auswahl == null)
                    return null;

                if (string.IsNullOrEmpty(auswahl.dial)) return null;

                var numbers = auswahl.dial.Split('~');
                var nr = Convert.ToInt32(ctl.action.Substring(5));
                if (numbers.Length <= nr)
                    return null;

                if (string.IsNullOrEmpty(numbers[nr]))
                    return null;

                return numbers[nr];
            }
            // "token:prefix" shows the control only when the current token starts with that
            // prefix.
            if (ctl.status != null && ctl.status.StartsWith("token:"))
            {
                if(!App.token.StartsWith(ctl.status.Substring(6)))
                    return null;
                return "";
            }



            // The control is shown when its status contains any '|'-separated entry of the
            // selection's status. Example: control "open,closed" with selection "closed|x" is
            // shown. An empty entry, as in "a||b", always matches.
            if (!string.IsNullOrEmpty(ctl.status) && auswahl != null && auswahl.status != null)
            {
                var stats = auswahl.status.Split('|');
                bool found = false;
                foreach (var stat in stats)
                    found = found || ctl.status.Contains(stat);

                if (!found)
                    return null;

            }
            return "";
        }

        /// <summary>
        /// Resets the tab's call stack and redraws it under its recorded page name. Tabbed pages
        /// not in tablist, for example ones built before the last LoadLayout, are ignored.
        /// </summary>
        public void RefreshTab(TabbedPage page, int selected)
        {
            if (tablist.ContainsKey(page))
            {
                var item = tablist[page][selected];
                item.layout.ResetCallstack();
                item.layout.RefreshPage(page.Children[selected], item.name);
            }
        }

        /// <summary>
        /// Fills placeholders from the selection; a missing selection or an empty field gives "".
        /// Empty input text returns "" as well.
        /// </summary>
        public static string Replace(string txt, ListItem auswahl)
        {
            if (txt == null)
                return "";
            txt = txt.Replace("#ID#", auswahl == null || string.IsNullOrEmpty(auswahl.id) ? "" : auswahl.id);
            txt = txt.Replace("#CAPTION#", auswahl == null || string.IsNullOrEmpty(auswahl.caption) ? "" : auswahl.caption);
            txt = txt.Replace("#DETAILS#", auswahl == null || string.IsNullOrEmpty(auswahl.details) ? "" : auswahl.details);
            txt = txt.Replace("#HTML#", auswahl == null || string.IsNullOrEmpty(auswahl.html) ? "" : auswahl.html);
            txt = txt.Replace("#LINK#", auswahl == null || string.IsNullOrEmpty(auswahl.link) ? "" : auswahl.link);
            txt = txt.Replace("#DEBUGSTATUS#", auswahl == null || string.IsNullOrEmpty(auswahl.status) ? "" : auswahl.status);
            txt = txt.Replace("#EXTRA1#", auswahl == null || string.IsNullOrEmpty(auswahl.extra1) ? "" : auswahl.extra1);
            txt = txt.Replace("#EXTRA2#", auswahl == null || string.IsNullOrEmpty(auswahl.extra2) ? "" : auswahl.extra2);
            txt = txt.Replace("#EXTRA3#", auswahl == null || string.IsNullOrEmpty(auswahl.extra3) ? "" : auswahl.extra3);
            txt = txt.Replace("#EXTRA4#", auswahl == null || string.IsNullOrEmpty(auswahl.extra4) ? "" : auswahl.extra4);
            txt = txt.Replace("#EXTRA5#", auswahl == null || string.IsNullOrEmpty(auswahl.extra5) ? "" : auswahl.extra5);
            txt = txt.Replace("#EXTRA6#", auswahl == null || string.IsNullOrEmpty(auswahl.extra6) ? "" : auswahl.extra6);
            txt = txt.Replace("#EXTRA7#", auswahl == null || string.IsNullOrEmpty(auswahl.extra7) ? "" : auswahl.extra7);
            txt = txt.Replace("#EXTRA8#", auswahl == null || string.IsNullOrEmpty(auswahl.extra8) ? "" : auswahl.extra8);
            txt = txt.Replace("#EXTRA9#", auswahl == null || string.IsNullOrEmpty(auswahl.extra9) ? "" : auswahl.extra9);
            txt = txt.Replace("#EXTRA10#", auswahl == null || string.IsNullOrEmpty(auswahl.extra10) ? "" : auswahl.extra10);
            txt = txt.Replace("#EXTRA11#", auswahl == null || string.IsNullOrEmpty(auswahl.extra11) ? "" : auswahl.extra11);
            txt = txt.Replace("#EXTRA12#", auswahl == null || string.IsNullOrEmpty(auswahl.extra12) ? "" : auswahl.extra12);

            txt = txt.Replace("#NOW#", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());

            txt = txt.Replace("#TOKEN#", App.token);


            // The platform version call is made only when the placeholder is present.
            if (txt.Contains("#STATUS#"))
            {
                var interf = DependencyService.Get<ITelroRel>();
                txt = txt.Replace("#STATUS#", interf.GetAppVersion() + " (" + App.status + ")");
            }

            // Each extra entry replaces "#KEY" + key + "#"; e.g. key "7" fills "#KEY7#".
            if(auswahl != null && auswahl.extra != null)
                foreach (var extra in auswahl.extra)
                    txt = txt.Replace("#KEY" + extra.Key + "#", extra.Value);
        
            // Markers left without a value are cut out piece by piece with Common.Parse, until no
            // "#KEY" remains in the text.
            while (txt.Contains("#KEY"))
            {
                var before = Common.Parse(ref txt, "#KEY");
                Common.Parse(ref txt, "#");
                before += txt;
                txt = before;
            }


            return txt;
        }

        /// <summary>
        /// Tabbed page to per-tab layout data; replaced with a new, empty dictionary at the start
        /// of every LoadLayout.
        /// </summary>
        public Dictionary< TabbedPage, List<TabbedData>> tablist;
        /// <summary>
        /// Fetches the menu layout, sending the platform push token along. On success the layout is
        /// cached and loaded. On failure the cached copy is used, and when there is none, the
        /// failure text is shown. The start page is shown only when start is set.
        /// </summary>
        public void LoadLayout(PushData push = null, bool start = true)
        {
            tablist = new Dictionary<TabbedPage, List<TabbedData>>();


            var interf = DependencyService.Get<ITelroRel>();

            var pushtoken = "";
            if (interf != null)
                pushtoken = interf.InitToken();

            Common.CallWebservice("menu&pushtoken=" + pushtoken, (result) =>
            {




                // Server errors come as "ERROR:message", optionally followed by "|ACTION:...";
                // e.g. "ERROR:Expired|ACTION:relogin" shows "Expired" and has action "relogin".
                if (result.StartsWith("ERROR:"))
                {
                    var msg = result.Substring(6);
                    string action = "";
                    if(msg.Contains("|ACTION:"))
                    {
                        action = msg.Substring(msg.IndexOf("|ACTION:") + 8);
                        msg = msg.Substring(0, msg.IndexOf("|ACTION:"));

                    }


                    DisplayAlert("Fehler", msg, "OK");
                    // Any action clears the stored token and reloads, which then leads to the
                    // login page.
                    if(action != "")
                    {
                        App.token = "";
                        Common.Write("token.txt", App.token);
                        LoadLayout();
                    }

                    return;

                }

                // Cached so the failure handler below can still build the menu without a
                // connection.
                Common.Write("layout.txt", result);
                // Start page and badges follow only when the menu accepted the layout.
                if (menu.LoadMenu(result))
                {
                    if (start)
                        ShowStart(push);
                    RefreshBadges(true);

                }

            }, (result) =>
            {
                var lasttext = Common.Read("layout.txt");

                if (!string.IsNullOrEmpty(lasttext))
                {


                    if (menu.LoadMenu(lasttext))
                    {
                        if (start)
                            ShowStart(push);

                        RefreshBadges(true);
                    }

                }
                else
                {
                    // With no cache to fall back on, the detail area shows the logo and the
                    // failure text.
                    var page = new ContentPage();
                    var sl = new StackLayout();
                    sl.Children.Add(new Image() { Source = "logo.png", Margin = new Thickness(30) });
                    sl.Children.Add(new Label() { Text = result, Margin = new Thickness(30) });
                    page.Content = sl;
                    Detail = page;
                }
            });
        }


        /// <summary>
        /// Stores the new position whenever it differs from the last one, but sends it to the
        /// server only while a token is set.
        /// </summary>
        void UpdateGeoPos()
        {
            Common.GetGeoPos((result) =>
            {
                if (Common.geopos == null || Common.geopos != result)
                {
                    Common.geopos = result;


                    if(!string.IsNullOrEmpty(App.token))
                    Common.CallWebservice("geopos&pos=" + Common.geopos);

                }

            });

            

        }

        public void CloseMenu()
        {
            // Hides the flyout panel.
            IsPresented = false;
        }

        /// <summary>
        /// Badge texts by key from the last "refreshbadges" result; null before the first result.
        /// </summary>
        public Dictionary<string, string> badges;
        /// <summary>
        /// Returns null when there is no entry, "" for a count of "0", and the count text
        /// otherwise. Example: with {"news17":"3","mail":"0"}, "news17" gives "3", "mail" gives "",
        /// and "chat" gives null.
        /// </summary>
        public string GetBadge(string key)
        {

            if (badges == null)
                return null;

            if (!badges.ContainsKey(key))
                return null;

            if (badges[key] == "0")
                return "";

            return badges[key];
        }


        /// <summary>
        /// Loads the badge map and applies it to registered tabs (only when refreshOtherPages is
        /// true), to the app icon and to the menu.
        /// </summary>
        public void RefreshBadges(bool refreshOtherPages)
        {
            if (executingrefresh)
                return;

            Common.CallWebservice("refreshbadges", (result) =>
            {


                executingrefresh = true;
                try
                {
                    badges = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                
                    // "badge" is the overall count, used for badge-type tabs, the menu's start
                    // entry and the app icon.
                    var globalbadge = GetBadge("badge");
                    if(tablist != null & refreshOtherPages)
                    {
                        foreach(var page in tablist)
                        {
                            foreach(var data in page.Value)
                            {
                                // A tab's effective type is its own page type unless its call
                                // stack says otherwise.
                                var navtype = data.layout.pageitem != null && data.layout.pageitem.type != null ? data.layout.pageitem.type : "";
                            
                                // When the tab's layout page has a call stack, its first entry
                                // decides the type checked below.
                                if (data.layout.callStack.Count > 0)
                                {                                
                                    navtype = Common.GetPage(data.layout.callStack[0].name).type;
                                }

                                // Badge-type tabs show the overall count; other tabs are updated
                                // only when the map has their key.
                                if (data.layout.pageitem != null && data.layout.pageitem.type != null && navtype.StartsWith("badge"))
                                {

                                    TabBadge.SetBadgeText(data.layout.Page, globalbadge);

                                    TabBadge.SetBadgeColor(data.layout.Page, AppColors.BadgeTabColor);
                                    TabBadge.SetBadgeTextColor(data.layout.Page, AppColors.BadgeTextColor);
                                    menu.SetStartBadge(globalbadge);
                                }
                                else
                                    if (data.layout.pageitem != null && data.layout.pageitem.name != null && badges.ContainsKey(data.layout.pageitem.name + (data.layout.AccountID != 0 ? data.layout.AccountID.ToString() : "")))
                                {

                                    // Account tabs use the page name plus the account id, other tabs
                                    // the page name, as in CreatePage.
                                    var badge = GetBadge(data.layout.pageitem.name + (data.layout.AccountID != 0 ? data.layout.AccountID.ToString() : ""));
                                    TabBadge.SetBadgeText(data.layout.Page, badge);

                                    TabBadge.SetBadgeColor(data.layout.Page, AppColors.BadgeTabColor);
                                    TabBadge.SetBadgeTextColor(data.layout.Page, AppColors.BadgeTextColor);
                                        // A tab with its own badge also has its list view
                                        // refreshed.
                                        data.layout.RefreshListView(false, true);

                                }

                            
                            }
                        }
                    }
                    // A count of "0" arrives here as "" from GetBadge, so a zero count clears the
                    // app-icon badge, while "5" sets it to 5.
                    if(!string.IsNullOrEmpty(globalbadge))
                        Plugin.Badge.CrossBadge.Current.SetBadge(Convert.ToInt32(globalbadge));
                    else
                        Plugin.Badge.CrossBadge.Current.ClearBadge();

                    menu.RefreshMenuBadges(this);
                }
                finally
                {
                    // The flag is reset in finally, so an error in applying a result does not
                    // block later refreshes.
                    executingrefresh = false;
                }

            });
        }


        bool GeoPosTick()
        {
            UpdateGeoPos();
            return true;
        }
    }
}
