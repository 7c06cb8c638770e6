/*
 * Builds small layouts with Phone.Start, Page and Ctl, then taps, types and reads the printed
 * screen. The tests also look into App.layoutPage (pageitem, callStack, postFields) and the calls
 * logged by Phone.Device. They cover placeholder filling from the selection, control config and
 * status, page navigation and its call stack, input registration, dial buttons, and the exit and
 * logout actions.
 */
using System.Linq;
using TelroRel;
using Xamarin.Forms;
using Xunit;
using static TelroRel.Tests.Phone;

namespace TelroRel.Tests
{
    public class LayoutPageTests
    {
        [Fact]
        public void StartShowsTextControlsWithTheSelectionsPlaceholders()
        {
            // The action "detail-42" opens "detail" with selection 42, so "Nr #ID#" shows as "Nr
            // 42".
            var phone = Start(new[]
            {
                Page("start", "", Ctl("button", caption: "Details", action: "detail-42")),
                Page("detail", "", Ctl("label", caption: "Nr #ID#", config: "color=#FF0000|#00FF00"), Ctl("title", caption: "Titel"), Ctl("center", caption: "Mitte"),
                    Ctl("label", caption: "versteckt", status: "#familie#"))
            });
            Assert.Contains("== start ==", phone.Screen());
            phone.Tap(phone.Find("button \"Details\""));

            var screen = phone.Screen();
            Assert.Contains("== detail ==", screen);
            Assert.Contains("label \"Nr 42\"", screen);
            Assert.Contains("label \"Titel\"", screen);
            Assert.Contains("label \"Mitte\"", screen);
            // The control whose status is "#familie#" is not drawn at all.
            Assert.DoesNotContain("versteckt", screen);
            // The first Label in the page's single StackLayout is the "Nr 42" label. Its config
            // "color=#FF0000|#00FF00" sets the text colour first and the background second.
            var label = ((ContentPage)App.layoutPage.Page).Content.LogicalChildren.OfType<StackLayout>().Single().Children.OfType<Label>().First();
            Assert.Equal(Color.FromHex("#FF0000"), label.TextColor);
            Assert.Equal(Color.FromHex("#00FF00"), label.BackgroundColor);
            Assert.Equal("detail", App.layoutPage.pageitem.name);
            Assert.Equal("detail", App.layoutPage.Page.Title);
        }

        [Fact]
        public void OpeningPagesRecordsThemInTheCallStackOfTheFirstPage()
        {
            var phone = Start(new[]
            {
                Page("start", "", Ctl("button", caption: "weiter", action: "zwei")),
                Page("zwei", "", Ctl("button", caption: "fehlt", action: "gibtsnicht"), Ctl("button", caption: "leer", action: "")),
            });
            var start = App.layoutPage;
            phone.Tap(phone.Find("weiter"));
            Assert.Equal("zwei", App.layoutPage.pageitem.name);
            // The page the app started on records each page opened from it by name.
            Assert.Equal(new[] { "zwei" }, start.callStack.Select(c => c.name));

            // An empty action does nothing and raises no alert; only the unknown page "gibtsnicht"
            // raises one.
            phone.Tap(phone.Find("leer"));
            phone.Tap(phone.Find("fehlt"));
            Assert.Equal(new[] { "Fehler: Layout gibtsnicht nicht gefunden" }, phone.Alerts);
            // Back returns true and shows the start page again.
            Assert.True(phone.Back());
            Assert.Equal("start", App.layoutPage.pageitem.name);
        }

        [Fact]
        public void WebControlShowsAUrlOrHtmlOfTheSelection()
        {
            var phone = Start(new[] { Page("start", "", Ctl("web", value: "https://club.example/x", config: "height=300"), Ctl("web", value: "<b>#ID#</b>")) });
            var screen = phone.Screen();
            Assert.Contains("web https://club.example/x", screen);
            // With no selection, "#ID#" is replaced by nothing, leaving "<b></b>".
            Assert.Contains("web html: <b></b>", screen);
        }

        [Fact]
        public void InputControlsRegisterTheirFieldsAndPostReportsTheError()
        {
            var phone = Start(new[]
            {
                Page("start", "", Ctl("entry", "user", "Benutzer", "anna"), Ctl("password", "password", "Passwort"), Ctl("editor", "text", "Text", config: "rounded=1"),
                    Ctl("checkbox", "news", "Newsletter", "1"), Ctl("rating", "stars", value: "2", config: "stars=4"), Ctl("date", "day", value: "2026-12-24"),
                    Ctl("picker", "size", "Größe", "S|M|L"), Ctl("radio", "pay", value: "bar|karte"), Ctl("button", caption: "Senden", action: "POST:form"))
            });
            phone.Type(phone.Find("entry \"Passwort\""), "geheim");
            phone.Type(phone.Find("picker"), "M");
            phone.Tap(phone.Find("radio ( ) karte"));
            var screen = phone.Screen();
            Assert.Contains("entry \"Benutzer\": anna", screen);
            // The password is masked one star per character: "geheim" has six letters, so it shows
            // "******".
            Assert.Contains("entry \"Passwort\": ******", screen);
            Assert.Contains("switch on", screen);
            Assert.Contains("date 2026-12-24", screen);
            Assert.Contains("picker \"Größe\": M [S|M|L]", screen);
            // Value 2 with "stars=4" gives 2 filled stars and 4 − 2 = 2 empty ones.
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("star_fill.png")));
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("star_empty.png")));
            Assert.True(((ExtendedEditorControl)App.layoutPage.postFields["text"]).HasRoundedCorner);
            // Every input control is registered under its field name in page order; the button
            // registers nothing.
            Assert.Equal(new[] { "user", "password", "text", "news", "stars", "day", "size", "pay" }, App.layoutPage.postFields.Keys);

            phone.Tap(phone.Find("button \"Senden\""));
            // With no server to answer, the POST fails and its error is shown as an alert.
            Assert.StartsWith("Fehler: Connection refused", phone.Alerts.Single());
        }

        [Fact]
        public void DialButtonShowsTheSelectedNumberAndDialsIt()
        {
            var phone = Start(new[]
            {
                Page("start", "", Ctl("button", caption: "Person", action: "person-7")),
                Page("person", "", Ctl("button", action: "DIAL:1"), Ctl("button", caption: "ohne", action: "DIAL:2"))
            });
            // Calls ExecuteAction directly to pass a ListItem whose dial numbers are "0301~0302".
            App.layoutPage.ExecuteAction(new ControlItem { action = "person" }, new ListItem { dial = "0301~0302" });
            // Lets the queued UI work finish before the screen is read.
            phone.RunUntilIdle();
            // DIAL indices count from 0 in the "~"-separated list: DIAL:1 shows "0302", and DIAL:2
            // finds no third number, so that button is left out even though it has a caption.
            Assert.DoesNotContain("ohne", phone.Screen());
            phone.Tap(phone.Find("button \"0302\""));
            Assert.Contains("dial 0302", Phone.Device.Calls);
        }

        [Fact]
        public void ExitAndLogoutActionsRunAsMenuCommands()
        {
            // Two menu entries: "Login" marked "extern" and "Start" marked "intern".
            var phone = Start(new[] { Page("start", "", Ctl("button", caption: "Beenden", action: "#exit"), Ctl("button", caption: "Abmelden", action: "#logout")) },
                new[] { new { caption = "Login", action = "login", sichtbar = "extern" }, new { caption = "Start", action = "start", sichtbar = "intern" } });
            phone.Menu();
            var screen = phone.Screen();
            Assert.Contains("label \"Start\"", screen);
            // Only the "intern" entry appears in the menu here.
            Assert.DoesNotContain("Login", screen);

            phone.Tap(phone.Find("Beenden"));
            Assert.Contains("exit", Phone.Device.Calls);
            phone.Tap(phone.Find("Abmelden"));
            Assert.Equal("", App.token);
            Assert.Equal("", Common.Read("token.txt"));
            // Logout clears the token in memory and in token.txt and deletes layout.txt.
            Assert.False(Common.Exists("layout.txt"));
        }
    }
}
