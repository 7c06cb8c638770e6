/*
 * Drives the whole app through Handset.Phone by sending it text commands such as "type", "tap",
 * "menu", "back", "geo", "wait", "network", "launch" and "finger". Each test then checks the
 * printed screen, the recorded intents, the notification tray or what the server stored. Row turns
 * visible text into the element number that these commands expect, so most steps read the current
 * screen before they act on it. xUnit builds a new instance for each test, so each test gets its
 * own phone, which Dispose releases. Download and a raw TcpListener call Common.DownloadFile
 * directly to check its success and error callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;
using Plugin.Badge;
using TelroRel.Server;
using Xamarin.Forms;
using Xunit;

namespace TelroRel.Tests
{
    /// <summary>The app as the user runs it: the Android head on the phone stand-in, against the server stand-in.</summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// One phone per test instance, released in Dispose.
        /// </summary>
        readonly Handset.Phone phone = new Handset.Phone();

        /// <summary>
        /// A property rather than a field, so every access builds a new dictionary and no test sees
        /// another's changes. The "badge" value "2" becomes the notification number and the app
        /// badge count.
        /// </summary>
        static Dictionary<string, string> Message => new Dictionary<string, string>
        {
            ["title"] = "Neu", ["body"] = "Ein neuer Beitrag", ["command"] = "news-4|newsdetail", ["badge"] = "2", ["channel"] = "verein", ["group"] = "g1"
        };

        public void Dispose() => phone.Dispose();

        /// <summary>
        /// Returns the text the phone prints after the command, which tests assert on directly.
        /// </summary>
        string Do(string command) => phone.Command(command);

        /// <summary>The number of the element whose line, or a line below it, first holds text.</summary>
        int Row(string text)
        {
            // Starts at 0, so text found above the first "[k]" marker yields element 0.
            int n = 0;
            foreach (var line in phone.Screen().Split('\n').Select(l => l.Trim()))
            {
                // Only lines opening with "[" carry an element number, read from the digits before
                // the first "]": "[12] entry …" gives 12. Untagged lines below keep the last
                // number seen, which is why text on a continuation line still maps to its element.
                if (line.StartsWith("["))
                    n = int.Parse(line.Substring(1, line.IndexOf(']') - 1));
                if (line.Contains(text))
                    return n;
            }
            // Fails the test with a message naming the text that could not be found.
            throw new Xunit.Sdk.XunitException(text + " is not on the screen");
        }

        void Login()
        {
            // Each Row call reads the screen as it is at that moment, so field numbers are looked
            // up fresh after every step.
            phone.Launch();
            Do("type " + Row("\"Benutzer\"") + " anna");
            Do("type " + Row("\"Passwort\"") + " anna1");
            Do("tap " + Row("\"Anmelden\""));
        }

        void Menu(string entry)
        {
            // The first "menu" opens the menu so that Row can find the entry among its rows; "menu
            // n" then selects element n.
            Do("menu");
            Do("menu " + Row("\"" + entry + "\""));
        }

        void OpenNews(string caption)
        {
            Login();
            Menu("Neuigkeiten");
            Do("tap " + Row("\"" + caption + "\""));
        }

        [Fact]
        public void LaunchShowsTheLoginPage()
        {
            var screen = phone.Launch();
            Assert.Contains("== Anmeldung ==", screen);
            Assert.Contains("entry \"Benutzer\"", screen);
            Assert.IsType<TelroRel.Droid.MainActivity>(phone.Top);
        }

        [Fact]
        public void LoginShowsTheStartPageAndTheInternMenu()
        {
            Login();
            Assert.StartsWith("== Start ==", phone.Screen());
            var menu = Do("menu");
            Assert.Contains("label \"Meine Vereine\"", menu);
            // After login the menu holds the signed-in entries and no longer offers "Anmelden".
            Assert.DoesNotContain("label \"Anmelden\"", menu);
        }

        [Fact]
        public void ANewPushTokenReachesTheServer()
        {
            Login();
            // The token is stored on the server under the user who is logged in, here "anna".
            phone.NewToken("fcm-1");
            Assert.Equal("fcm-1", phone.Server.GetPushToken("anna"));
        }

        [Fact]
        public void APushMessageRaisesANotificationWithItsExtrasAndSetsTheAppBadge()
        {
            Login();
            phone.Push(Message);
            // Assert.Single checks that the tray holds exactly one notification and returns it.
            var n = Assert.Single(phone.Tray);
            Assert.Equal(("Neu", "Ein neuer Beitrag", "verein", "g1", 2), (n.Title, n.Text, n.ChannelId, n.Group, n.Number));
            // Each payload key comes back as an extra on the content intent; "body" arrives under
            // the key "message".
            Assert.Equal(new[] { "Neu", "Ein neuer Beitrag", "news-4|newsdetail", "2", "verein", "g1" },
                new[] { "title", "message", "command", "badge", "channel", "group" }.Select(n.ContentIntent.Intent.GetStringExtra));
            Assert.Equal("verein", phone.Notifications.Channels["verein"].Name);
            // The cast to CrossBadge exposes the Count that the push set.
            Assert.Equal(2, ((CrossBadge)CrossBadge.Current).Count);
        }

        [Fact]
        public void OpeningTheNotificationWhileTheAppRunsShowsThePushedPagesInOrder()
        {
            Login();
            // Kept so the test can check that opening the notification reuses the running activity
            // instead of starting another.
            var main = phone.Top;
            phone.Push(Message);
            phone.Open(1);
            Assert.Same(main, phone.Top);
            // The command "news-4|newsdetail" leaves two pages on the detail stack: the list
            // titled "Neuigkeiten" and an untitled page whose layout is "newsdetail".
            Assert.Equal(new[] { "Neuigkeiten", "" }, ((NavigationPage)App.masterMainPage.Detail).Navigation.NavigationStack.Select(p => p.Title));
            Assert.Equal("newsdetail", App.layoutPage.pageitem.name);
            // Opening the notification also removes it from the tray.
            Assert.Empty(phone.Tray);
        }

        [Fact]
        public void AMessageRefreshesTheVisibleList()
        {
            Login();
            Menu("Neuigkeiten");
            phone.Server.AddItem("news", "Vereinsfest", "Am Sonntag");
            // An item added on the server stays hidden until something reloads the list.
            Assert.DoesNotContain("Vereinsfest", phone.Screen());
            // A push without a command is still enough to reload the visible list.
            phone.Push(new Dictionary<string, string> { ["title"] = "Neu", ["body"] = "Ein neuer Beitrag" });
            Assert.Contains("label \"Vereinsfest\"", phone.Screen());
        }

        [Fact]
        public void ADialButtonStartsTheDialerWithTheNumber()
        {
            OpenNews("Neue Trainerin");
            Do("tap " + Row("button \"089 123456\""));
            // The dial URI keeps the number exactly as shown, spaces included.
            Assert.Equal((Intent.ActionDial, "tel:089 123456"), (phone.Intents.Last().Action, phone.Intents.Last().Data.ToString()));
        }

        [Fact]
        public void TheFileButtonDownloadsTheFileAndHandsItToAViewer()
        {
            OpenNews("Hallenplan");
            Do("tap " + Row("Datei öffnen"));
            var intent = phone.Intents.Last();
            // The file is handed over through a content URI under the app's file provider, with
            // the MIME type taken from the ".txt" extension.
            Assert.Equal((Intent.ActionView, "text/plain", "content://de.example.telrorel.fileprovider/external/Download/TelroRel/hallenplan.txt"), (intent.Action, intent.Type, intent.Data.ToString()));
            // The downloaded copy must match the source file shipped in the test output's data
            // folder byte for byte.
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data/files/hallenplan.txt")),
                File.ReadAllText(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Download/TelroRel/hallenplan.txt")));

            // A missing file, or a connection that breaks off in the body, downloads nothing.
            Assert.Equal(("error", false), Download(new Uri(phone.Server.BaseUrl + "files/fehlt.txt")));
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the URL is built.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                // Reads and discards the request headers up to the blank line that ends them.
                while (reader.ReadLine() != "") { }
                // Promises 1000 body bytes but sends only the 10 of "Der Anfang", then the using
                // block closes the connection, so the body is cut short.
                client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\nDer Anfang"));
            });
            // The truncated body must trigger the error callback and leave no file behind.
            Assert.Equal(("error", false), Download(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/hallenplan.txt")));
            listener.Stop();
        }

        /// <summary>Common.DownloadFile into a new folder: the callback that ran, and whether the file is there.</summary>
        static (string, bool) Download(Uri uri)
        {
            // A fresh temporary folder per call, so File.Exists can only see what this download
            // wrote.
            var dst = Path.Combine(Directory.CreateTempSubdirectory().FullName, "datei.txt");
            var answer = new TaskCompletionSource<string>();
            // Runs on a pool thread; whichever callback fires completes the task with its name.
            Task.Run(() => Common.DownloadFile(uri, dst, () => answer.SetResult("success"), () => answer.SetResult("error")));
            // Waits up to 10 seconds and reports "none" if neither callback ran by then, paired
            // with whether the file exists.
            return (answer.Task.Wait(10000) ? answer.Task.Result : "none", File.Exists(dst));
        }

        [Fact]
        public void CalendarAndContactButtonsStartTheirInsertIntents()
        {
            OpenNews("Sommerfest");
            Do("tap " + Row("In den Kalender"));
            var e = phone.Intents.Last();
            Assert.Equal((Intent.ActionInsert, "content://com.android.calendar/events"), (e.Action, e.Data.ToString()));
            Assert.Equal(new[] { "Sommerfest", "Feiern Sie mit uns!", "Vereinsheim", "Europe/Berlin" }, new[] { "title", "description", "eventLocation", "eventTimezone" }.Select(e.GetStringExtra));
            // Compares at minute resolution by integer-dividing both millisecond values by 60000;
            // the extra comes back as a boxed long. The expected start is 13:00 UTC.
            Assert.Equal(new DateTimeOffset(2025, 7, 12, 13, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds() / 60000, (long)e.Extras.Get("beginTime") / 60000);

            // Returns to the news list so the next item can be tapped.
            Do("back");
            Do("tap " + Row("\"Neue Trainerin\""));
            Do("tap " + Row("Kontakt speichern"));
            var c = phone.Intents.Last();
            Assert.Equal((Intent.ActionInsert, "vnd.android.cursor.dir/contact"), (c.Action, c.Type));
            Assert.Equal(new[] { "SC Süd", "Neue Trainerin", "089 123456", "0170 1234567", "maria@example.org", "tennis@example.org" },
                new[] { "company", "name", "phone", "secondary_phone", "email", "secondary_email" }.Select(c.GetStringExtra));
        }

        [Fact]
        public void StatusShowsTheAppVersion()
        {
            Login();
            Menu("Info");
            Assert.Contains("label \"Version 1.0/1 (online)\"", phone.Screen());
        }

        [Fact]
        public void TheLayoutsBarBackColourReachesTheStatusBar()
        {
            // Copies the test data into a temporary folder so the edit below leaves the shared
            // files untouched.
            var data = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            var layout = Path.Combine(data, "layout.json");
            // A plain text replace, so the layout changes only if this exact key/value text
            // appears in layout.json.
            File.WriteAllText(layout, File.ReadAllText(layout).Replace("\"barback\", \"val\": \"#23408F\"", "\"barback\", \"val\": \"#AA1100\""));
            // A separate server on a free port serving the edited data; it is disposed when the
            // test ends.
            using var server = new PortalServer(0, data);
            server.Start();
            // The first screen line carries the status colour that the layout set.
            Assert.StartsWith("== Anmeldung == status #AA1100", phone.Launch(server.Url));
            Assert.Equal("#AA1100", phone.Top.Window.StatusBarColor.ToString());
        }

        [Fact]
        public void ExitFinishesTheActivity()
        {
            Login();
            var main = phone.Top;
            Do("tap " + Row("button \"Beenden\""));
            Assert.True(main.IsFinishing);
            // Once the activity finishes, no activity is left on top.
            Assert.Null(phone.Top);
        }

        // The phone's own services: Xamarin.Essentials' stand-in.

        [Fact]
        public void ALinkButtonOpensTheBrowser()
        {
            Login();
            Do("tap " + Row("button \"Vereinsseite\""));
            // Compares the intent's ToString form, which shows both its action and its URI.
            Assert.Equal("Intent { act=android.intent.action.VIEW dat=https://example.org/verein }", phone.Intents.Last().ToString());
        }

        [Fact]
        public void AChatLinkOpensTheBrowser()
        {
            Login();
            Menu("Chat");
            Do("tap " + Row("link \"https://example.org/fest\""));
            Assert.Equal((Intent.ActionView, "https://example.org/fest"), (phone.Intents.Last().Action, phone.Intents.Last().Data.ToString()));
        }

        [Fact]
        public void TelAndMailtoLinksInAWebViewStartTheDialerAndTheMailApp()
        {
            OpenNews("Neue Trainerin");
            Do("tap " + Row("link \"tel:"));
            Assert.Equal((Intent.ActionDial, "tel:089 123456"), (phone.Intents.Last().Action, phone.Intents.Last().Data.ToString()));
            Do("tap " + Row("link \"mailto:"));
            Assert.Equal((Intent.ActionSendto, "mailto:maria@example.org"), (phone.Intents.Last().Action, phone.Intents.Last().Data.ToString()));
        }

        [Fact]
        public void AKnownPositionShowsIfgeoAndTravelsWithTheCallsBeforeLogin()
        {
            // The position is known before login, so it travels with the calls made before any
            // user is signed in.
            Do("geo 48.1 11.5");
            Login();
            // Stored under the empty user name and formatted with comma decimals and an empty
            // third part: "geo 48.1 11.5" becomes "48,1/11,5/".
            Assert.Equal("48,1/11,5/", phone.Server.GetGeoPos(""));
            Assert.Contains("label \"Standort bekannt\"", phone.Screen());
            Assert.DoesNotContain("Standort unbekannt", phone.Screen());
        }

        [Fact]
        public void WithoutAPositionIfnotgeoShows()
        {
            Login();
            Assert.Contains("label \"Standort unbekannt\"", phone.Screen());
            Assert.DoesNotContain("Standort bekannt", phone.Screen());
        }

        [Fact]
        public void ANewPositionReachesTheServerWithTheNextTick()
        {
            Login();
            Do("geo 48.2 11.6 520");
            Do("wait 100");
            // After 100 ms the server still holds nothing for "anna".
            Assert.Null(phone.Server.GetGeoPos("anna"));
            Do("wait 20");
            // 20 ms later the position has arrived, with its third value 520 filled in, so the
            // upload happens on a tick inside that window.
            Assert.Equal("48,2/11,6/520", phone.Server.GetGeoPos("anna"));
        }

        [Fact]
        public void OfflineAListReloadsFromItsCacheAndNetworkOfflineShows()
        {
            Login();
            Menu("Neuigkeiten");
            Do("network off");
            // Added while offline, so only a fresh fetch could show it.
            phone.Server.AddItem("news", "Vereinsfest");
            Menu("Start");
            Assert.Contains("label \"Offline\"", phone.Screen());
            Menu("Neuigkeiten");
            // The list comes from its cache: the older "Hallenplan" item is there and the new item
            // is not.
            Assert.Contains("label \"Hallenplan\"", phone.Screen());
            Assert.DoesNotContain("Vereinsfest", phone.Screen());
        }

        // A second start from the home screen: the saved login, the fingerprint lock, the offline start.

        string LoginExitAndLaunch()
        {
            Login();
            Do("tap " + Row("button \"Beenden\""));
            // Returns what the second launch prints.
            return Do("launch");
        }

        [Fact]
        public void ASavedLoginAsksForTheFingerThenShowsTheStartPage()
        {
            // With a saved login, the launch prints only the fingerprint prompt and shows no page
            // yet.
            Assert.Equal("(fingerprint prompt: touch the sensor)\n", LoginExitAndLaunch());
            Assert.StartsWith("== Start ==", Do("finger"));
            Assert.Contains("label \"Meine Vereine\"", Do("menu"));
            // The push service's own notification launches the app with the push's extras.
            Do("tap " + Row("\"Beenden\""));
            // The launch extra command=news|meldung-3 is carried through the fingerprint check and
            // opens its page once the finger is accepted.
            Do("launch command=news|meldung-3");
            Assert.StartsWith("== Meldung ==", Do("finger"));
        }

        [Fact]
        public void AWrongFingerKeepsThePromptAndBackClosesTheApp()
        {
            LoginExitAndLaunch();
            // A wrong finger only repeats the prompt.
            Assert.Equal("(fingerprint prompt: touch the sensor)\n", Do("finger wrong"));
            Assert.StartsWith("(home screen: the app is not running)", Do("back"));
            Assert.Null(phone.Top);
        }

        [Fact]
        public void WithoutASavedLoginTheLaunchShowsTheLoginPage()
        {
            phone.Launch();
            // Without a login, "back" closes the app before anything is saved.
            Do("back");
            Assert.StartsWith("== Anmeldung ==", Do("launch"));
        }

        [Fact]
        public void OfflineTheLaunchShowsTheCachedStartPage()
        {
            Login();
            Do("tap " + Row("button \"Beenden\""));
            Do("network off");
            Do("launch");
            // The fingerprint is still required offline before the cached start page appears.
            var screen = Do("finger");
            Assert.StartsWith("== Start ==", screen);
            Assert.Contains("label \"Offline\"", screen);
        }

        // The renderers of 001 on the platform stand-in.

        [Fact]
        public void OnlyACarouselCardWithATintColourIsTinted()
        {
            Login();
            var screen = phone.Screen();
            Assert.Contains("  image info.png\n    tinted #23408F", screen);
            // Exactly one line on the whole screen is tinted.
            Assert.Single(screen.Split('\n'), l => l.Contains("tinted"));
        }

        [Fact]
        public void ARoundedEditorGetsItsBorderAndHint()
        {
            Login();
            Menu("Mehr");
            // The "] " prefix ties the match to text that directly follows an element number.
            Do("tap " + phone.Platform.Find("] Anfrage"));
            Assert.Contains("min lines 5, border 2px #000000 radius 10, hint \"Ihre Nachricht\" in #D3D3D3", phone.Screen());
        }

        [Fact]
        public void MapMarkersShowTheirColourAndTheInfoWindowOpensThePin()
        {
            Login();
            Menu("Karte");
            var screen = phone.Screen();
            Assert.Contains("marker \"Sportplatz\" pinrot, info: Sportplatz / Hauptstraße 1", screen);
            Assert.Contains("marker \"Vereinsheim\" pinpink", screen);
            Assert.Contains("marker \"Tennishalle\" pingruen", screen);
            // Tapping the info window opens the pin's own page, here "Nr. 2".
            Do("tap " + Row("pin \"Vereinsheim\""));
            Assert.Contains("label \"Nr. 2\"", phone.Screen());
        }

        [Fact]
        public void TappingTheSelectedTabRefreshesIt()
        {
            Login();
            Menu("Verein");
            Do("tap " + Row("\"Saisonstart\""));
            Assert.StartsWith("== Saisonstart ==", phone.Screen());
            // Tapping the "Neuigkeiten*" tab while a detail page is open on it brings back the
            // tab's list together with its search bar.
            Do("tap " + phone.Platform.Find("] Neuigkeiten*"));
            Assert.Contains("search \"Suchen\"", phone.Screen());

            Menu("Mehr");
            Do("tap " + Row("\"TSV Nord\""));
            Assert.StartsWith("== Peter Hof ==", phone.Screen());
            // The same holds for the "Kontakte*" tab: the contact page is gone and the list shows
            // again.
            Do("tap " + phone.Platform.Find("] Kontakte*"));
            Assert.Contains("label \"TSV Nord\"", phone.Screen());
            Assert.DoesNotContain("== Peter Hof ==", phone.Screen());
        }

        [Fact]
        public void TabBadgesFollowRefreshbadges()
        {
            Login();
            Menu("Verein");
            // Each badge prints as count, text colour "on" background colour after the tab
            // caption.
            Assert.Contains("[1] Neuigkeiten* (4 #FFFFFF on #A0FFA500) [2] Termine (2 ", phone.Screen());
            phone.Server.AddItem("termine", "Sitzung");
            // RefreshBadges runs through Platform.Run so it executes on the platform's UI thread.
            phone.Platform.Run(() => App.masterMainPage.RefreshBadges(true));
            // The second screen line holds the tab bar.
            var tabs = phone.Screen().Split('\n')[1];
            // After the refresh, Neuigkeiten has no badge and Termine shows 1. The Übersicht value
            // is read from badges["badge"] rather than fixed in the test.
            Assert.Contains("[1] Neuigkeiten* [2] Termine (1 #FFFFFF on #A0FFA500) [3] Übersicht (" + App.masterMainPage.badges["badge"] + " ", tabs);
        }
    }
}
