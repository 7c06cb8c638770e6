/*
 * Starts a phone from page definitions and checks each data control (list, grid, carousel, chat,
 * search, map) by its screen text, the Xamarin.Forms views it builds and what a tap opens. Most
 * tests pass a list's items as the cache entry named by the control's value, and pair the start
 * page with the shared detail page so that a tap can be checked by the label it shows. No server
 * is started, so a post fails with a connection error and a control without a cache entry shows
 * that error.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelroRel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using static TelroRel.Tests.Phone;

namespace TelroRel.Tests
{
    /// <summary>
    /// Data controls read their items from the cache files that CallWebservice falls back to
    /// when the server cannot be reached.
    /// </summary>
    public class DataControlTests
    {
        /// <summary>
        /// The label fills #ID#, #CAPTION# and #DETAILS# from the opened item: item 1 "Sommerfest"
        /// with details "am Sonntag" gives "1: Sommerfest / am Sonntag", and an item without
        /// details ends in "/ ", as in "9: Lauf / ".
        /// </summary>
        static readonly object Detail = Page("detail", "", Ctl("label", caption: "#ID#: #CAPTION# / #DETAILS#"));

        /// <summary>
        /// One cache entry keyed by the list name a control reads; the anonymous objects become the
        /// items' JSON fields.
        /// </summary>
        static Dictionary<string, string> Cache(string file, params object[] items) => new Dictionary<string, string> { { file, JsonConvert.SerializeObject(items) } };

        [Fact]
        public void ListShowsItemsInTheBoxTemplateAndOpensTheTappedOne()
        {
            var phone = Start(new[] { Page("start", "", Ctl("list", value: "news", action: "detail")), Detail },
                cache: Cache("news", new { id = "1", caption = "Sommerfest", details = "am Sonntag" }, new { id = "2", caption = "Training" }));
            var screen = phone.Screen();
            Assert.Contains("label \"Sommerfest\"", screen);
            Assert.Contains("label \"am Sonntag\"", screen);
            // With no template in the config, each list cell is a Frame.
            Assert.IsType<Frame>(((ViewCell)FindAll<ListView>().Single().TemplatedItems[0]).View);

            // "row" finds the first row, item 1; afterwards the list on the root page of the
            // navigation stack keeps that item in the selected colour.
            phone.Tap(phone.Find("row"));
            Assert.Contains("label \"1: Sommerfest / am Sonntag\"", phone.Screen());
            var item = (ListItem)FindAll<ListView>(App.masterMainPage.Detail.Navigation.NavigationStack[0]).Single().ItemsSource.Cast<object>().First();
            Assert.Equal(AppColors.ListViewSelected, item.selectedcolor);
        }

        [Fact]
        public void ListTemplatesFollowTheConfigAndTableButtonsOpenTheirRow()
        {
            var phone = Start(new[]
            {
                Page("start", "", Ctl("list", value: "bilder", config: "template=image"), Ctl("list", value: "termine", action: "detail", config: "template=table;table=labelbold:*|button:80")),
                Detail
            }, cache: new Dictionary<string, string>
            {
                { "bilder", JsonConvert.SerializeObject(new[] { new { id = "5", icon = "foto.png" } }) },
                { "termine", JsonConvert.SerializeObject(new[] { new { id = "8", caption = "Turnier", extra1 = "Turnier", extra2 = "Zusagen" }, new { id = "9", caption = "Lauf", extra1 = "Lauf", extra2 = "Zusagen" } }) }
            });
            var lists = FindAll<ListView>();
            // "template=image" gives an ImageFit cell and "template=table" a Grid cell.
            Assert.IsType<ImageFit>(((ViewCell)lists[0].TemplatedItems[0]).View);
            Assert.IsType<Grid>(((ViewCell)lists[1].TemplatedItems[0]).View);
            Assert.Contains("image foto.png", phone.Screen());

            // Both rows have a "Zusagen" button; the second argument picks the one in the "Lauf"
            // row, and the detail page shows item 9, so a table button opens its own row.
            phone.Tap(phone.Find("button \"Zusagen\"", "Lauf"));
            Assert.Contains("label \"9: Lauf / \"", phone.Screen());
        }

        [Fact]
        public void GridRowsOpenTheirItem()
        {
            var phone = Start(new[] { Page("start", "", Ctl("grid", value: "kontakte", action: "detail", config: "table=labelbold:*|label:auto")), Detail },
                cache: Cache("kontakte", new { id = "3", caption = "Anna", extra1 = "Anna", extra2 = "Vorstand" }));
            // The table config shows extra2 as a label; the tap area opens item 3, whose details
            // are empty.
            Assert.Contains("label \"Vorstand\"", phone.Screen());
            phone.Tap(phone.Find("tap area"));
            Assert.Contains("label \"3: Anna / \"", phone.Screen());
        }

        [Fact]
        public void CarouselPicksATemplatePerItemAndOpensTheTappedCard()
        {
            var phone = Start(new[] { Page("start", "", Ctl("carousel", value: "highlights", action: "detail", config: "height=180")), Detail },
                cache: Cache("highlights", new { id = "1", caption = "IMAGE", icon = "a.png" }, new { id = "2", caption = "BILD", icon = "b.png", details = "Text" },
                    new { id = "3", caption = "Mit Icon", icon = "c.png", tintcolor = "#FF0000" }, new { id = "4", caption = "Schlicht", details = "Details" }));
            var carousel = FindAll<CarouselView>().Single();
            var selector = (DataTemplateSelector)carousel.ItemTemplate;
            var items = carousel.ItemsSource.Cast<ListItem>().ToList();
            Assert.Equal(4, items.Select(i => selector.SelectTemplate(i, carousel)).Distinct().Count());
            // The same caption "BILD" selects item 1's template when extra2 is "IMAGE" and item
            // 2's when details and an icon are set, so the selector does not go by caption alone.
            Assert.Equal(selector.SelectTemplate(items[0], carousel), selector.SelectTemplate(new ListItem { caption = "BILD", extra2 = "IMAGE" }, carousel));
            Assert.Equal(selector.SelectTemplate(items[1], carousel), selector.SelectTemplate(new ListItem { caption = "BILD", details = "x", icon = "y" }, carousel));

            phone.Tap(phone.Find("tap area", "Mit Icon"));
            Assert.Contains("label \"4: Schlicht / Details\"", phone.Screen());
        }

        [Fact]
        public void ChatShowsLinesByTypeWithTappableLinksAndPostsToItsList()
        {
            var phone = Start(new[] { Page("start", "", Ctl("chat", value: "chat", action: "detail")), Detail },
                cache: Cache("chat", new { id = "1", caption = "Anna", details = "siehe https://club.example/x bis dann", status = "l" },
                    new { id = "2", caption = "Ich", details = "Ok", status = "r" }, new { id = "3", icon = "foto.png", status = "i" }, new { id = "4", caption = "Heute" }));
            var screen = phone.Screen();
            // Caption and details share one label, and the URL inside the details is also shown as
            // a separate link.
            Assert.Contains("label \"Anna\n  siehe https://club.example/x bis dann\"", screen);
            Assert.Contains("link \"https://club.example/x\"", screen);
            Assert.Contains("image foto.png", screen);
            var lines = FindAll<ListView>().Single().ItemsSource.Cast<ChatItem>().ToList();
            Assert.Equal(new[] { "l", "r", "i", null }, lines.Select(l => l.Typ));
            // "l" and "r" lines get their own colours; the image line and the line without a
            // status use the background colour.
            Assert.Equal(new[] { AppColors.ChatOther, AppColors.ChatMe, AppColors.Back, AppColors.Back }, lines.Select(l => l.Color));
            // The first line is split into four spans: the caption in the date colour, then the
            // text before the URL, the URL in the link colour and the text after it.
            Assert.Equal(new[] { AppColors.ChatDate, AppColors.ChatText, AppColors.ChatLink, AppColors.ChatText }, lines[0].Text.Spans.Select(sp => sp.TextColor));

            phone.Tap(phone.Find("image", "Ok"));
            Assert.Contains("label \"2: Ich / Ok\"", phone.Screen());
            phone.Back();
            // The typed text goes to the entry registered under "text" in the layout page's post
            // fields.
            phone.Type(phone.Find("entry"), "Hallo");
            phone.Tap(phone.Find("button \"Senden\""));
            // Without a server the send fails with an alert, and the entry still holds "Hallo"
            // afterwards.
            Assert.StartsWith("Fehler: Connection refused", phone.Alerts.Single());
            Assert.Equal("Hallo", ((Entry)App.layoutPage.postFields["text"]).Text);
        }

        [Fact]
        public void SearchFiltersThePagesListsByCaptionOrDetails()
        {
            var phone = Start(new[] { Page("start", "", Ctl("search", caption: "Suche"), Ctl("list", value: "news")) },
                cache: Cache("news", new { id = "1", caption = "Sommerfest" }, new { id = "2", caption = "Training", details = "FEST am Platz" }, new { id = "3", caption = "Lauf" }));
            // "fest" matches "Sommerfest" by caption and item 2 by its details "FEST am Platz", so
            // the match ignores case; "Lauf" matches neither and is hidden until the search is
            // cleared.
            phone.Type(phone.Find("search"), "fest");
            var screen = phone.Screen();
            Assert.Contains("Sommerfest", screen);
            Assert.Contains("Training", screen);
            Assert.DoesNotContain("Lauf", screen);
            phone.Type(phone.Find("search"), "");
            Assert.Contains("Lauf", phone.Screen());
        }

        [Fact]
        public void MapShowsAPinPerItemAndTheInfoWindowOpensIt()
        {
            var phone = Start(new[] { Page("start", "", Ctl("map", value: "orte", action: "detail", config: "km=5;height=250")), Detail },
                cache: Cache("orte", new { id = "1", caption = "Halle", details = "Hauptstr. 1", extra1 = "48,1/11,5", status = "rot" }, new { id = "2", caption = "Platz", extra1 = "48.2/11.6", status = "pink" }));
            // extra1 holds "latitude/longitude"; item 1 writes "48,1/11,5" with decimal commas and
            // still gives the centre 48.1/11.5, while "km=5" gives the 5 km radius.
            Assert.Contains("map center 48.1/11.5 radius 5 km", phone.Screen());
            var map = FindAll<CustomMap>().Single();
            Assert.Equal(250, map.HeightRequest);
            // Each pin takes its item's status as its colour, and item 2's "48.2/11.6" becomes the
            // second pin's position.
            Assert.Equal(new[] { "rot", "pink" }, map.CustomPins.Select(p => p.farbe));
            Assert.Equal(new Position(48.2, 11.6), map.Pins[1].Position);

            // Invoking a pin's info window opens its item, here item 1 with its details.
            phone.Run(() => map.CustomPins[0].InvokeInfoWindow());
            Assert.Contains("label \"1: Halle / Hauptstr. 1\"", phone.Screen());
        }

        [Fact]
        public void OfflineWithoutCacheShowsTheErrorInPlaceOfTheControl()
        {
            // No cache entry for "news": the list's place shows a label with the connection error,
            // with no rows and no loading placeholder left behind.
            var phone = Start(new[] { Page("start", "", Ctl("list", value: "news")) });
            var screen = phone.Screen();
            Assert.Contains("label \"Connection refused", screen);
            Assert.DoesNotContain("row", screen);
            Assert.DoesNotContain("(loading)", screen);
        }
    }
}
