/*
 * Runs the app against an in-process `PortalServer` through `StartOnline`, which replaces any
 * earlier server and launches a new app. Tests drive the app through screen text, using `Find` to
 * get element numbers for `Tap` and `Type`. They then check the rendered screen, `phone.Alerts`,
 * cache files, and server state such as tokens and stored forms. Several tests change server data
 * or stop the server mid-test to exercise the sync, error and offline paths.
 */
using System.IO;
using System.Linq;
using Plugin.Badge;
using TelroRel;
using Xamarin.Forms;
using Xunit;
using static TelroRel.Tests.Phone;

namespace TelroRel.Tests
{
    /// <summary>
    /// The app against the club-portal server stand-in, in process.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// Jumps straight to a page by command, such as "meldung-3", instead of navigating through
        /// the menu.
        /// </summary>
        static void Open(Xamarin.Forms.Platform.Android.HeadlessPlatform phone, string command) => phone.Run(() => App.masterMainPage.ExecuteCommand("", command));

        [Fact]
        public void LoginChecksThePasswordAndOpensTheStartPage()
        {
            var phone = StartOnline();
            Assert.Contains("== Anmeldung ==", phone.Screen());
            // A wrong password gives exactly one alert and leaves the token empty. The user name
            // typed here stays in place, so only the password is retyped below.
            phone.Type(phone.Find("entry \"Benutzer\""), "anna");
            phone.Type(phone.Find("entry \"Passwort\""), "falsch");
            phone.Tap(phone.Find("button \"Anmelden\""));
            Assert.Equal(new[] { "Fehler: Benutzername oder Passwort ist falsch." }, phone.Alerts);
            Assert.Equal("", App.token);

            phone.Type(phone.Find("entry \"Passwort\""), "anna1");
            phone.Tap(phone.Find("button \"Anmelden\""));
            // A successful login leaves exactly one server token for the user, and it is the one
            // stored in `token.txt`. The menu then shows member entries instead of "Anmelden".
            Assert.Equal(Phone.Server.GetTokens("anna").Single(), Common.Read("token.txt"));
            Assert.Contains("== Start ==", phone.Screen());
            phone.Menu();
            Assert.Contains("label \"Neuigkeiten\"", phone.Screen());
            Assert.DoesNotContain("label \"Anmelden\"", phone.Screen());
        }

        [Fact]
        public void LogoutReturnsToTheLoginPageWithTheCacheCleared()
        {
            // Logging in first fills the cache, so `highlights` exists before the logout.
            var phone = StartOnline("anna");
            Assert.True(Common.Exists("highlights"));
            // Logging out revokes the token on the server and deletes cached files such as
            // `highlights`.
            phone.Tap(phone.Find("button \"Abmelden\""));
            Assert.Contains("== Anmeldung ==", phone.Screen());
            Assert.Empty(Phone.Server.GetTokens("anna"));
            Assert.False(Common.Exists("highlights"));
        }

        [Fact]
        public void ListOpensItsDetailPageWithTheActionsTheItemAllows()
        {
            var phone = StartOnline("anna");
            phone.Tap(phone.Find("button \"Neuigkeiten\""));
            // The `after` argument skips lines until one contains "Saisonstart", so this taps the
            // first row from there on.
            phone.Tap(phone.Find("row", "Saisonstart"));
            var screen = phone.Screen();
            Assert.Contains("== Hallenplan ==", screen);
            Assert.Contains("label \"Nr. 2\"", screen);
            Assert.Contains("button \"Datei öffnen\"", screen);
            // The detail page offers only the actions this item allows: file opening, but no
            // calendar entry.
            Assert.DoesNotContain("In den Kalender", screen);
        }

        [Fact]
        public void APageOpenedWithAnIdListsThatItemAloneAndOpensItsDetail()
        {
            var phone = StartOnline("anna");
            // The "-3" suffix restricts the list to that one item, so the screen has exactly one
            // line ending in "] row".
            Open(phone, "meldung-3");
            var screen = phone.Screen();
            Assert.Contains("== Meldung ==", screen);
            Assert.Single(screen.Split('\n'), l => l.EndsWith("] row"));
            phone.Tap(phone.Find("row", "Meldung"));
            screen = phone.Screen();
            // Title and text must appear as adjacent labels, in this order.
            Assert.Contains("label \"Sommerfest\"\nlabel \"Feiern Sie mit uns!\"", screen);
            Assert.Contains("label \"Nr. 3\"", screen);
        }

        [Fact]
        public void PostedFormAndChatMessageAreStoredAndSeenOnReload()
        {
            var phone = StartOnline("anna");
            Open(phone, "mehr");
            phone.Tap(phone.Find("Anfrage"));
            phone.Tap(phone.Find("button \"Absenden\""));
            // Submitting empty stops at the required field, with one alert that names it.
            Assert.Equal("Fehler: Bitte füllen Sie das Feld 'name' aus.", phone.Alerts.Single());
            phone.Type(phone.Find("entry \"Ihr Name\""), "Anna");
            phone.Type(phone.Find("picker"), "Tennis");
            phone.Tap(phone.Find("radio ( ) Frau"));
            phone.Type(phone.Find("editor"), "Bitte um Rückruf");
            phone.Tap(phone.Find("button \"Absenden\""));
            Assert.Single(phone.Alerts);
            // Fields left untouched are still sent, with their defaults "0" and "3".
            Assert.Contains("\"abteilung\":\"Tennis\",\"anrede\":\"Frau\"", Phone.Server.GetForm("anfrage"));
            Assert.Contains("\"rueckruf\":\"0\",\"bewertung\":\"3\",\"nachricht\":\"Bitte um Rückruf\"", Phone.Server.GetForm("anfrage"));

            Open(phone, "chat");
            phone.Type(phone.Find("entry"), "Bis morgen");
            phone.Tap(phone.Find("button \"Senden\""));
            // The sent message appears under the sender's name, and the entry is cleared. The
            // newest item gets the own-message color.
            Assert.Contains("label \"Anna Berger\n  Bis morgen\"", phone.Screen());
            Assert.Equal("", ((Entry)App.layoutPage.postFields["text"]).Text);
            var own = FindAll<ListView>().Single().ItemsSource.Cast<ChatItem>().Last();
            Assert.Equal(AppColors.ChatMe, own.Color);
        }

        [Fact]
        public void DeltaSyncAddsNewItemsAndRemovesDeletedOnes()
        {
            var phone = StartOnline("anna");
            Open(phone, "news");
            // The server changes after the list was loaded, so only the refresh's delta sync can
            // show the new item. Removing item 2 drops "Hallenplan" from both the screen and the
            // `news` cache file.
            Phone.Server.AddItem("news", "Vereinsfahrt");
            Phone.Server.DeleteItem("news", "2");
            phone.Run(() => App.layoutPage.RefreshListView(false, true));
            var screen = phone.Screen();
            Assert.Contains("Vereinsfahrt", screen);
            Assert.DoesNotContain("Hallenplan", screen);
            Assert.DoesNotContain("Hallenplan", Common.Read("news"));
        }

        [Fact]
        public void BadgesShowOnMenuEntriesTabsAndTheAppIcon()
        {
            var phone = StartOnline("anna");
            // The refresh sets the news menu badge to "4", and the app icon count equals the total
            // in `badges["badge"]`.
            phone.Run(() => App.masterMainPage.RefreshBadges(true));
            Assert.Equal("4", App.masterMainPage.menu.menu.Single(m => m.action == "news").badge);
            var total = App.masterMainPage.badges["badge"];
            Assert.Equal(int.Parse(total), ((CrossBadge)CrossBadge.Current).Count);

            Open(phone, "verein");
            var tabs = (TabbedPage)App.masterMainPage.Detail;
            // The first tab shows "4" until the next refresh, after which it is expected to be
            // empty. The third tab shows the total.
            Assert.Equal("4", TabBadge.GetBadgeText(((NavigationPage)tabs.Children[0]).RootPage));
            phone.Run(() => App.masterMainPage.RefreshBadges(true));
            Assert.Equal("", TabBadge.GetBadgeText(((NavigationPage)tabs.Children[0]).RootPage));
            Assert.Equal(App.masterMainPage.badges["badge"], TabBadge.GetBadgeText(((NavigationPage)tabs.Children[2]).RootPage));
        }

        [Fact]
        public void AccountTabsComeFromGetaccounts()
        {
            var phone = StartOnline("anna");
            // Anna's two accounts give one tab each, and only the selected tab's items are shown.
            // Ben gets a single `NavigationPage` instead.
            Open(phone, "vereine");
            var tabs = (TabbedPage)App.masterMainPage.Detail;
            Assert.Equal(new[] { "TSV Nord", "SC Süd" }, tabs.Children.Select(c => c.Title));
            var screen = phone.Screen();
            Assert.Contains("Saisonstart", screen);
            Assert.DoesNotContain("Sommerfest", screen);
            phone.Tap(phone.Find("SC Süd"));
            Assert.Contains("Sommerfest", phone.Screen());

            phone = StartOnline("ben");
            Open(phone, "vereine");
            Assert.IsType<NavigationPage>(App.masterMainPage.Detail);
            Assert.Contains("Sommerfest", phone.Screen());
        }

        [Fact]
        public void ServerDownUsesTheCachedLayoutElseShowsTheError()
        {
            var phone = StartOnline("anna");
            // With the server stopped, a new `App` still renders the start page from the cached
            // `layout.txt`.
            Phone.Server.Stop();
            App.app = new App();
            phone.Load(App.app);
            Assert.Contains("== Start ==", phone.Screen());

            // Without the cached layout, the app shows the logo and the connection error instead.
            Common.Delete("layout.txt");
            App.app = new App();
            phone.Load(App.app);
            var screen = phone.Screen();
            Assert.Contains("image logo.png", screen);
            Assert.Contains("label \"Connection refused", screen);
        }

        [Fact]
        public void AnExpiredLoginIsReportedAndCleared()
        {
            var phone = StartOnline("anna");
            Open(phone, "news");
            // Logging out directly revokes the token on the server while the app still holds it.
            // The refresh then gives one alert and keeps the cached list on screen.
            Common.CallWebserviceSync("logout");
            phone.Run(() => App.layoutPage.RefreshListView(true, false));
            Assert.StartsWith("Fehler: Ihre Anmeldung ist abgelaufen", phone.Alerts.Single());
            Assert.Contains("Saisonstart", phone.Screen());

            // Reloading the layout clears the token both in memory and in `token.txt`, and adds a
            // second alert.
            phone.Run(() => App.masterMainPage.LoadLayout());
            Assert.Equal("", App.token);
            Assert.Equal("", Common.Read("token.txt"));
            Assert.Equal(2, phone.Alerts.Count);
        }
    }
}
