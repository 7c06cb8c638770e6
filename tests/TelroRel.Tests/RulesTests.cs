/*
 * Checks the app's rule helpers: menu visibility, placeholder replacement, action visibility,
 * config readers, push commands, string parsing and ini reading. Most tests call static members
 * directly. Those that need app properties, the stored token or cache files first launch the app
 * through `Start`. `App.token` and other statics are shared, so each test sets what it reads.
 */
using System.Collections.Generic;
using TelroRel;
using Xamarin.Forms;
using Xunit;
using static TelroRel.Tests.Phone;

namespace TelroRel.Tests
{
    public class RulesTests
    {
        [Fact]
        public void MenuEntriesShowByLoginState()
        {
            // With an empty token, entries marked "" or "extern" show and "intern" hides. With a
            // token, "extern" hides and "intern" shows.
            App.token = "";
            Assert.True(MenuPage.MenuSichtbar(""));
            Assert.True(MenuPage.MenuSichtbar("extern"));
            Assert.False(MenuPage.MenuSichtbar("intern"));
            App.token = "t";
            Assert.True(MenuPage.MenuSichtbar(null));
            Assert.False(MenuPage.MenuSichtbar("extern"));
            Assert.True(MenuPage.MenuSichtbar("intern"));
        }

        [Fact]
        public void ReplaceFillsPlaceholdersAndDropsUnknownKeys()
        {
            App.token = "tok";
            var auswahl = new ListItem { id = "7", caption = "Cap", extra12 = "zwölf", extra = new Dictionary<string, string> { { "farbe", "rot" } } };
            // `#EXTRA1#` gives an empty string because `extra1` is unset, which explains the
            // double space before "rot". `#KEYfarbe#` reads `extra["farbe"]`. An unknown key such
            // as `#KEYnix#` vanishes entirely, so "a-#KEYnix#b" becomes "a-b".
            Assert.Equal("7 Cap zwölf  rot tok", MainPage.Replace("#ID# #CAPTION# #EXTRA12# #EXTRA1# #KEYfarbe# #TOKEN#", auswahl));
            Assert.Equal("a-b", MainPage.Replace("a-#KEYnix#b", auswahl));
            Assert.Equal("x ", MainPage.Replace("x #DETAILS#", null));
            Assert.Equal("", MainPage.Replace(null, auswahl));
        }

        [Fact]
        public void ActionVisibilityFollowsStatusDialAndToken()
        {
            // `Start` writes token "abc123", which the `token:` status checks below rely on.
            Start(new[] { Page("start", "") }, token: "abc123");
            Common.SetProperty("club", "x");
            Common.SetProperty("leer", "");
            // An empty string means visible and null means hidden. A property that is unset or
            // empty hides the action.
            Assert.Equal("", MainPage.IsActionVisible(new ControlItem { status = "#club#" }));
            Assert.Null(MainPage.IsActionVisible(new ControlItem { status = "#leer#" }));
            Assert.Null(MainPage.IsActionVisible(new ControlItem { status = "#familie#" }));

            // Once `geopos` is set, `#ifgeo` shows and `#ifnotgeo` hides.
            Common.geopos = "48,1/11,5/";
            Assert.Equal("", MainPage.IsActionVisible(new ControlItem { status = "#ifgeo" }));
            Assert.Null(MainPage.IsActionVisible(new ControlItem { status = "#ifnotgeo" }));

            // `DIAL:1` picks index 1 of the item's tilde-separated numbers, so "0301~0302" gives
            // "0302". With no item, no second part or an empty second part, the result is null.
            var dial = new ControlItem { action = "DIAL:1" };
            Assert.Null(MainPage.IsActionVisible(dial));
            Assert.Equal("0302", MainPage.IsActionVisible(dial, new ListItem { dial = "0301~0302" }));
            Assert.Null(MainPage.IsActionVisible(dial, new ListItem { dial = "0301" }));
            Assert.Null(MainPage.IsActionVisible(dial, new ListItem { dial = "0301~" }));

            Assert.Equal("", MainPage.IsActionVisible(new ControlItem { status = "token:abc" }));
            Assert.Null(MainPage.IsActionVisible(new ControlItem { status = "token:xyz" }));

            // Control states are separated by commas and item states by pipes. One shared value
            // such as "offen" is enough. Without an item the action stays visible.
            var ctl = new ControlItem { status = "offen,bezahlt" };
            Assert.Equal("", MainPage.IsActionVisible(ctl, new ListItem { status = "neu|offen" }));
            Assert.Null(MainPage.IsActionVisible(ctl, new ListItem { status = "storniert" }));
            Assert.Equal("", MainPage.IsActionVisible(ctl));
        }

        [Fact]
        public void ItemColorsAndConfigReadersFallBackToTheirDefaults()
        {
            // The color value "|#00FF00" splits at the pipe. Index 0 is empty and index 2 does not
            // exist, so both fall back to red; only index 1 yields green.
            var ctl = new ControlItem { config = new List<KeyValItem> { new KeyValItem { key = "color", val = "|#00FF00" }, new KeyValItem { key = "height", val = "120" }, new KeyValItem { key = "margin", val = "1,2,3,4" } } };
            Assert.Equal(Color.Red, LayoutPage.GetItemColor(ctl, Color.Red));
            Assert.Equal(Color.FromHex("#00FF00"), LayoutPage.GetItemColor(ctl, Color.Red, 1));
            Assert.Equal(Color.Red, LayoutPage.GetItemColor(ctl, Color.Red, 2));
            Assert.Equal(Color.Red, LayoutPage.GetItemColor(null, Color.Red));

            Assert.True(ctl.HasConfig("margin"));
            Assert.False(ctl.HasConfig("rounded"));
            // Height reads the config key and otherwise returns the default. A thickness string
            // with four numbers maps to left, top, right and bottom, and a single number applies
            // to all sides.
            Assert.Equal(120, ctl.GetConfigHeight(300));
            Assert.Equal(300, new ControlItem().GetConfigHeight(300));
            Assert.Equal(new Thickness(1, 2, 3, 4), ctl.GetConfigThickness("margin"));
            Assert.Equal(new Thickness(0, 0, 0, 6), ctl.GetConfigThickness("marginitem", "0,0,0,6"));
            Assert.Equal(new Thickness(5), new ControlItem().GetConfigThickness("margin", "5"));
        }

        [Fact]
        public void PushStepsCarryIdTabAndAccountOfTheFirstStep()
        {
            // The command splits at '|' into steps, and a "-42" suffix becomes the step's
            // `auswahl.id`. `tab` and `accountid` attach only to the first step. The second step
            // has no suffix, so it gets no `auswahl` and account 0. The third step gets id "3"
            // with no caption.
            var push = new PushData(new Dictionary<string, string> { { "command", "news-42|newsdetail|chat-3" }, { "tab", "termine" }, { "accountid", "12" } });
            Assert.Equal(new[] { "news", "newsdetail", "chat" }, push.pages.ConvertAll(p => p.command));
            Assert.Equal("42", push.pages[0].auswahl.id);
            Assert.Equal("termine", push.pages[0].auswahl.caption);
            Assert.Equal(12, push.pages[0].accountid);
            Assert.Null(push.pages[1].auswahl);
            Assert.Equal(0, push.pages[1].accountid);
            Assert.Equal("3", push.pages[2].auswahl.id);
            Assert.Null(push.pages[2].auswahl.caption);
            Assert.Null(new PushData(new Dictionary<string, string> { { "command", "start" } }).pages[0].auswahl);
        }

        [Fact]
        public void ParseSplitsAtTheFirstSeparatorAndLinesDropCarriageReturns()
        {
            // `Parse` returns the text before the first separator and leaves the rest in `txt`.
            // When the separator is missing, it returns everything and leaves "".
            var txt = "a=b=c";
            Assert.Equal("a", Common.Parse(ref txt, "="));
            Assert.Equal("b=c", txt);
            Assert.Equal("b=c", Common.Parse(ref txt, ";"));
            Assert.Equal("", txt);
            // `ParseLine` drops the carriage return of "\r\n", and a final newline leaves nothing.
            txt = "eins\r\nzwei\n";
            Assert.Equal("eins", Common.ParseLine(ref txt));
            Assert.Equal("zwei", Common.ParseLine(ref txt));
            Assert.Equal("", txt);
        }

        [Fact]
        public void IniKeepsTheFirstValueAndPropertiesWin()
        {
            Start(new[] { Page("start", "") });
            Common.SetProperty("FontSize", "gross");
            // `FontSize` comes from the property set above, not from the ini text. For a duplicate
            // key the first value wins. The key is matched despite the space before '=', but the
            // value keeps its leading space. An empty value falls back to the default, just like a
            // missing key.
            var ini = new Ini("FontSize=klein\r\nStartPage = news\nStartPage=termine\nleer=");
            Assert.Equal("gross", ini.Get("FontSize"));
            Assert.Equal(" news", ini.Get("StartPage"));
            Assert.Equal("std", ini.Get("leer", "std"));
            Assert.Equal("std", ini.Get("fehlt", "std"));
        }

        [Fact]
        public void DeltaSyncAsksForNewerItemsAndMergesThemIntoTheCache()
        {
            // The reply adds item 3 and marks item 2 with details "#-". The test expects item 2 to
            // be dropped from the cache, while cached item 1 keeps its link.
            var answers = new Dictionary<string, string> { { "news", "[{\"id\":\"3\",\"caption\":\"neu\"},{\"id\":\"2\",\"details\":\"#-\"}]" } };
            var phone = Start(new[] { Page("start", "") }, answers: answers,
                cache: new Dictionary<string, string> { { "news", "[{\"id\":\"1\",\"link\":\"https://club.example/u1\"},{\"id\":\"2\",\"caption\":\"weg\"}]" } });
            string result = null;
            phone.Run(() => Common.CallWebservice("news", r => result = r, null, true, true));
            var items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ListItem>>(Common.Read("news"));
            Assert.Equal(new[] { "1", "3" }, items.ConvertAll(i => i.id));
            Assert.Equal("https://club.example/u1", items[0].link);
            // The callback receives the merged cache content, not the raw reply.
            Assert.Equal(Common.Read("news"), result);
        }
    }
}
