// Stand-in of Xamarin.Forms' Android platform: the screen as text. The visible page's elements are
// numbered so that they can be tapped and typed into, as a user does on the phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Plugin.Badge;
using Xamarin.Forms.Maps;

namespace Xamarin.Forms.Platform.Android
{
    public partial class HeadlessPlatform
    {
        /// <summary>A numbered element of the last screen: a view, a span, a tab page or a list row.</summary>
        public class Item
        {
            public object Target;
            public View Owner;
            public ListView List;
            public int Row;
        }

        public List<Item> Items = new List<Item>();
        /// <summary>Further header parts (status colour) that the Android stand-in adds.</summary>
        public static List<Func<string>> HeaderParts = new List<Func<string>>();
        /// <summary>Lines that renderers add below the element they render (after a tab's title).</summary>
        public static ConditionalWeakTable<VisualElement, Func<string>> RendererLines = new ConditionalWeakTable<VisualElement, Func<string>>();
        /// <summary>What a tap on a tab, pin or other element does through its renderer's native view.</summary>
        public static ConditionalWeakTable<object, Action> RendererTaps = new ConditionalWeakTable<object, Action>();
        /// <summary>Called for each element on screen after each step; renderers are made from here.</summary>
        public event Action<VisualElement> Shown;

        readonly ConditionalWeakTable<object, View> carouselItems = new ConditionalWeakTable<object, View>();
        StringBuilder text;

        /// <summary>The screen as text; its numbers are what Tap and Type take.</summary>
        public string Screen()
        {
            RunUntilIdle();
            Items = new List<Item>();
            text = new StringBuilder();
            var pages = VisiblePages();
            var title = pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            var header = "== " + title + " ==";
            foreach (var part in HeaderParts)
                header += " " + part();
            if (((CrossBadge)CrossBadge.Current).Count > 0)
                header += " [app badge " + ((CrossBadge)CrossBadge.Current).Count + "]";
            text.AppendLine(header);

            if (Application.Current?.MainPage is FlyoutPage flyout && flyout.IsPresented)
            {
                text.AppendLine("-- menu --");
                Walk(flyout.Flyout, 0);
                text.AppendLine("-- page --");
            }
            foreach (var multi in pages.Where(p => p is TabbedPage || p is CarouselPage))
            {
                text.Append(multi is TabbedPage ? "tabs:" : "pages:");
                foreach (var child in ((IElementController)multi).LogicalChildren.OfType<Page>())
                {
                    text.Append(" [" + Add(new Item { Target = child }) + "] " + child.Title + (pages.Contains(child) ? "*" : ""));
                    if (RendererLines.TryGetValue(child, out Func<string> badge))
                        text.Append(badge());
                }
                text.AppendLine();
            }
            Walk(pages.LastOrDefault(), 0);
            var screen = text.ToString();
            text = null;
            return screen;
        }

        int Add(Item item)
        {
            Items.Add(item);
            return Items.Count;
        }

        void Line(int depth, string line, Item item = null)
        {
            if (text == null || line == "")
                return;
            text.Append(new string(' ', depth * 2));
            if (item != null)
                text.Append("[" + Add(item) + "] ");
            text.AppendLine(line.Replace("\n", "\n" + new string(' ', depth * 2)));
        }

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element element, int depth, ListView list = null, int row = 0)
        {
            if (element is VisualElement ve && !ve.IsVisible)
                return;
            if (element is VisualElement shown)
                Shown?.Invoke(shown);
            var view = element as View;
            var tap = view != null && Tappable(view) ? new Item { Target = view } : null;
            switch (element)
            {
                case ContentPage page:
                    Walk(page.Content, depth);
                    break;
                case Label label:
                    var spans = label.FormattedText?.Spans;
                    Line(depth, "label \"" + (spans != null ? string.Concat(spans.Select(s => s.Text)) : label.Text) + "\"", tap);
                    if (spans != null)
                        foreach (var span in spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                            Line(depth + 1, "link \"" + span.Text + "\"", new Item { Target = span, Owner = label });
                    break;
                case Button button:
                    Line(depth, "button \"" + button.Text + "\"", new Item { Target = button });
                    break;
                case Entry entry:
                    // A real Android password field masks its characters with dots; here each
                    // character of the text becomes one '*', and a null text gives nothing after
                    // the colon.
                    Line(depth, "entry \"" + entry.Placeholder + "\": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text), new Item { Target = entry });
                    break;
                case Editor editor:
                    Line(depth, "editor \"" + editor.Placeholder + "\": " + editor.Text, new Item { Target = editor });
                    break;
                case SearchBar search:
                    Line(depth, "search \"" + search.Placeholder + "\": " + search.Text, new Item { Target = search });
                    break;
                case Switch chk:
                    Line(depth, "switch " + (chk.IsToggled ? "on" : "off"), new Item { Target = chk });
                    break;
                case RadioButton radio:
                    Line(depth, "radio " + (radio.IsChecked ? "(x) " : "( ) ") + radio.Content, new Item { Target = radio });
                    break;
                case DatePicker date:
                    Line(depth, "date " + date.Date.ToString("yyyy-MM-dd"), new Item { Target = date });
                    break;
                case Picker picker:
                    Line(depth, "picker \"" + picker.Title + "\": " + picker.SelectedItem + " [" + string.Join("|", picker.ItemsSource?.Cast<object>() ?? new object[0]) + "]", new Item { Target = picker });
                    break;
                case WebView web:
                    // A real WebView loads and draws the page. Here a URL source shows only its
                    // URL, and an HTML source shows its markup. The numbered links come only from
                    // anchor tags whose href is in double quotes.
                    Line(depth, "web " + (web.Source is UrlWebViewSource url ? url.Url : "html: " + (web.Source as HtmlWebViewSource)?.Html), tap);
                    // Each link of its HTML, to tap as the user taps it in the page.
                    foreach (Match link in Regex.Matches((web.Source as HtmlWebViewSource)?.Html ?? "", "<a\\s[^>]*href=\"([^\"]*)\""))
                        Line(depth + 1, "link \"" + link.Groups[1].Value + "\"", new Item { Target = link.Groups[1].Value, Owner = web });
                    break;
                case Image image:
                    Line(depth, "image " + Source(image.Source), tap);
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line(depth, "(loading)");
                    break;
                // A real BoxView draws a coloured rectangle of any size. Here only a box requested
                // 0 to 2 units high shows, as a divider line; any other BoxView, including one
                // with no height request (-1), adds no line.
                case BoxView box when box.HeightRequest >= 0 && box.HeightRequest <= 2:
                    Line(depth, "----");
                    break;
                case ListView listView:
                    var cells = listView.TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        Line(depth, "row", new Item { Target = cells[i], List = listView, Row = i });
                        if (cells[i] is ViewCell cell)
                            Walk(cell.View, depth + 1);
                    }
                    break;
                case CarouselView carousel:
                    if (carousel.ItemsSource != null)
                        foreach (var item in carousel.ItemsSource)
                            Walk(CarouselItem(carousel, item), depth);
                    break;
                case Map map:
                    // Coordinates in the invariant form, whatever the phone's locale.
                    Line(depth, "map" + (map.VisibleRegion == null ? "" : string.Create(CultureInfo.InvariantCulture, $" center {map.VisibleRegion.Center.Latitude}/{map.VisibleRegion.Center.Longitude} radius {map.VisibleRegion.Radius.Kilometers} km")));
                    foreach (var pin in map.Pins)
                        Line(depth + 1, "pin \"" + pin.Label + "\" " + pin.Address + string.Create(CultureInfo.InvariantCulture, $" ({pin.Position.Latitude}/{pin.Position.Longitude})"), new Item { Target = pin });
                    break;
                case Layout<View> layout:
                    if (tap != null)
                        Line(depth++, "tap area", tap);
                    foreach (var child in layout.Children)
                        Walk(child, depth);
                    break;
                case ContentView content:
                    if (tap != null)
                        Line(depth++, "tap area", tap);
                    Walk(content.Content, depth);
                    break;
                case ScrollView scroll:
                    Walk(scroll.Content, depth);
                    break;
            }
            if (element is VisualElement rendered && RendererLines.TryGetValue(rendered, out Func<string> lines))
                Line(depth + 1, lines());
        }

        static string Source(ImageSource source)
        {
            if (source is FileImageSource file)
                return file.File;
            if (source is UriImageSource uri)
                return uri.Uri?.ToString();
            return source == null ? "(none)" : source.ToString();
        }

        /// <summary>CarouselView creates no views itself: one is made per item from its template.</summary>
        View CarouselItem(CarouselView carousel, object item)
        {
            if (!carouselItems.TryGetValue(item, out View view))
            {
                var template = carousel.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, carousel) : carousel.ItemTemplate;
                view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = carousel;
                carouselItems.Add(item, view);
            }
            return view;
        }

        Item Get(int n)
        {
            if (Items.Count == 0)
                Screen();
            if (n < 1 || n > Items.Count)
                throw new ArgumentOutOfRangeException(nameof(n), "no element " + n + " on the screen");
            return Items[n - 1];
        }

        /// <summary>Taps element n of the last screen.</summary>
        public void Tap(int n)
        {
            var item = Get(n);
            Run(() =>
            {
                if (RendererTaps.TryGetValue(item.Target, out Action tap))
                {
                    tap();
                    return;
                }
                switch (item.Target)
                {
                    case Button button:
                        button.SendClicked();
                        break;
                    case Switch chk:
                        chk.IsToggled = !chk.IsToggled;
                        break;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        break;
                    case Cell cell:
                        item.List.NotifyRowTapped(item.Row, cell);
                        break;
                    case string url when item.Owner is WebView web:
                        // The web view asks the app before it follows a link.
                        web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
                        break;
                    case Span span:
                        foreach (var recognizer in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                            recognizer.SendTapped(item.Owner);
                        break;
                    case Page page when page.Parent is TabbedPage tabbed:
                        tabbed.CurrentPage = page;
                        break;
                    case ContentPage page:
                        ((CarouselPage)page.Parent).CurrentPage = page;
                        break;
                    case View view:
                        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            recognizer.SendTapped(view);
                        break;
                }
            });
        }

        /// <summary>Types text into element n: an entry, editor or search bar, a picker's item or a date.</summary>
        public void Type(int n, string value)
        {
            var item = Get(n);
            Run(() =>
            {
                switch (item.Target)
                {
                    case InputView input:
                        input.Text = value;
                        break;
                    case Picker picker:
                        // A real picker lets the user choose from a list dialog. Here the typed
                        // text must equal an item's ToString exactly; First throws
                        // InvalidOperationException when no item matches, and a null ItemsSource
                        // throws too.
                        picker.SelectedItem = picker.ItemsSource.Cast<object>().First(o => o.ToString() == value);
                        break;
                    case DatePicker date:
                        // A real DatePicker takes its date from a calendar dialog. Here
                        // DateTime.Parse reads the text in the current culture and throws
                        // FormatException on text it cannot read.
                        date.Date = DateTime.Parse(value);
                        break;
                }
            });
        }

        /// <summary>Opens the flyout menu; with n, taps its n-th entry.</summary>
        public void Menu(int n = 0)
        {
            var flyout = (FlyoutPage)Application.Current.MainPage;
            Run(() => flyout.IsPresented = true);
            if (n == 0)
                return;
            var list = flyout.Flyout.LogicalChildren.OfType<View>().SelectMany(Descendants).OfType<ListView>().First();
            Run(() => list.NotifyRowTapped(n - 1, list.TemplatedItems[n - 1]));
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in element.LogicalChildren.SelectMany(Descendants))
                yield return child;
        }

        /// <summary>Goes back one page, or closes the open menu. False when there is nothing to go back to.</summary>
        public bool Back()
        {
            var flyout = Application.Current.MainPage as FlyoutPage;
            if (flyout != null && flyout.IsPresented)
            {
                Run(() => flyout.IsPresented = false);
                return true;
            }
            var navigation = VisiblePages().OfType<NavigationPage>().LastOrDefault(p => p.Navigation.NavigationStack.Count > 1);
            if (navigation == null)
                return false;
            Run(() => navigation.PopAsync());
            return true;
        }
    }
}
