// Stand-in of the phone's own part, which no app code does: starts the server stand-in (unless a URL
// is given), launches the app's MainLauncher activity, and does what the user and the push service do:
// taps, typing, the menu, back, the app's icon, the fingerprint sensor, position and connection, push
// messages, new push tokens, the notification tray.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using AndroidX.Core.Hardware.Fingerprint;
using Firebase.Messaging;
using Plugin.Badge;
using TelroRel;
using TelroRel.Server;
using Xamarin.Forms.Platform.Android;

namespace Handset
{
    public class Phone : IDisposable
    {
        static readonly Assembly AppAssembly = typeof(TelroRel.Droid.TelroRel).Assembly;
        readonly StringWriter log = new StringWriter();
        readonly HashSet<Notification> shown = new HashSet<Notification>();
        int intentsShown;

        public PortalServer Server { get; private set; }
        public HeadlessPlatform Platform { get; private set; }
        // Intents the app handed to other apps, oldest first.
        public List<Intent> Intents => Application.Intents;
        public NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
        // The notification tray; entry n is Tray[n - 1].
        public List<Notification> Tray => Notifications.Tray.Values.ToList();
        // The app's activity on top, null when none runs.
        public Activity Top => Application.Activities.LastOrDefault();

        // Starts the server stand-in unless url or TELROREL_URL names a server; launches the app.
        public string Launch(string url = null)
        {
            url = url ?? Environment.GetEnvironmentVariable("TELROREL_URL");
            if (string.IsNullOrEmpty(url))
            {
                Server = new PortalServer();
                Server.Start();
                url = Server.Url;
            }
            Config.Url = url;
            Application.Reset(Path.Combine(Path.GetTempPath(), "telrorel-phone-" + Guid.NewGuid().ToString("N")));
            CrossBadge.Current.ClearBadge();
            App.layoutPage = null;
            Platform = HeadlessPlatform.Init(Application.FilesDir);
            Platform.Clear();
            Platform.Log = log;
            Xamarin.Forms.DependencyService.RegisterSingleton<ITelroRel>(new TelroRel.Droid.TelroRel());
            return Start();
        }

        // The app's icon on the home screen: starts the MainLauncher activity, with the storage as it is.
        // With extras, the push service's own notification of a push for the app that does not run was tapped.
        public string Start(IDictionary<string, string> extras = null)
        {
            if (Top != null)
                return "The app runs already.\n" + Output();
            var launcher = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(Application.Context, launcher);
            foreach (var extra in extras ?? new Dictionary<string, string>())
                intent.PutExtra(extra.Key, extra.Value);
            Platform.Run(() => Application.Context.StartActivity(intent));
            // The launcher activity hands over from a background task, or asks for the finger.
            for (var end = DateTime.Now.AddSeconds(10); Top?.GetType() == launcher && !FingerprintManagerCompat.Waiting && DateTime.Now < end; Platform.RunUntilIdle())
                System.Threading.Thread.Sleep(20);
            return Output();
        }

        // Runs one typed command; returns what the phone shows then.
        public string Command(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                if (Top == null && new[] { "menu", "tap", "type", "back" }.Contains(words[0]))
                    return "The app is not running; launch it or open a notification (tray, open N).\n";
                if (FingerprintManagerCompat.Waiting && new[] { "menu", "tap", "type" }.Contains(words[0]))
                    return "The fingerprint prompt waits: finger, finger wrong or back.\n";
                switch (words[0])
                {
                    case "screen": break;
                    case "launch": return Start(Pairs(arg));
                    case "finger": Platform.Run(FingerprintManagerCompat.Waiting ? () => FingerprintManagerCompat.Touch(arg != "wrong") : throw new InvalidOperationException("no fingerprint prompt waits")); break;
                    case "menu": Platform.Menu(arg == "" ? 0 : int.Parse(arg)); break;
                    case "tap": Platform.Tap(int.Parse(arg)); break;
                    case "type": Platform.Type(int.Parse(arg.Split(' ')[0]), arg.Contains(' ') ? arg.Substring(arg.IndexOf(' ') + 1) : ""); break;
                    case "back": Back(); break;
                    case "push": Push(Pairs(arg)); break;
                    case "token": NewToken(arg); break;
                    case "tray": return Tray.Count == 0 ? "(no notifications)\n" : string.Concat(Tray.Select(n => Describe(n) + "\n    " + n.ContentIntent?.Intent + "\n"));
                    case "open": Open(int.Parse(arg)); break;
                    case "wait": Platform.Wait(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))); break;
                    case "geo": Geo(arg); break;
                    case "network": Network(arg == "on" || (arg == "off" ? false : throw new ArgumentException("network on or network off"))); break;
                    case "": break;
                    default: return "commands: screen, launch [k=v ...], menu [N], tap N, type N text, back, finger [wrong], push k=v ..., token T, tray, open N, wait S, geo LAT LON [ALT], geo off, network on|off, quit\n";
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidOperationException)
            {
                return "error: " + ex.Message + "\n";
            }
            return Output();
        }

        // The screen as text, the fingerprint prompt while it waits, or the home screen when no activity of the app runs.
        public string Screen() => FingerprintManagerCompat.Waiting ? "(fingerprint prompt: touch the sensor)\n" : Top != null ? Platform.Screen() : "(home screen: the app is not running)"
            + (((CrossBadge)CrossBadge.Current).Count > 0 ? " [app badge " + ((CrossBadge)CrossBadge.Current).Count + "]" : "") + "\n";

        // Back: dismisses a waiting fingerprint prompt; else the app goes back a page or closes its
        // menu; with nothing left, the activity gets OnBackPressed.
        public void Back()
        {
            if (FingerprintManagerCompat.Waiting)
                Platform.Run(FingerprintManagerCompat.Cancel);
            else if (!Platform.Back())
                Platform.Run(() => Top?.OnBackPressed());
        }

        // A push data message, delivered on the main thread to the app's MESSAGING_EVENT service.
        public void Push(IDictionary<string, string> data) => Platform.Run(() => Service().OnMessageReceived(new RemoteMessage(data)));

        // The push service hands out a new registration token.
        public void NewToken(string token)
        {
            FirebaseMessaging.Instance.Token = token;
            Platform.Run(() => Service().OnNewToken(token));
        }

        // Taps tray entry n: an auto-cancel entry leaves the tray; its intent starts.
        public void Open(int n)
        {
            var notification = n >= 1 && n <= Tray.Count ? Tray[n - 1] : throw new ArgumentException("no notification " + n + " in the tray");
            if (notification.AutoCancel)
                Notifications.Tray.Remove(Notifications.Tray.First(e => e.Value == notification).Key);
            Platform.Run(() => Application.Context.StartActivity(notification.ContentIntent.Intent));
        }

        // "LAT LON [ALT]" (invariant numbers) becomes the phone's position; "off" switches location off.
        public void Geo(string arg)
        {
            var n = arg == "off" ? null : arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            Application.Position = n == null ? null : n.Length == 2 || n.Length == 3 ? (n[0], n[1], n.Length == 3 ? n[2] : null) : throw new ArgumentException("geo LAT LON [ALT] or geo off");
        }

        // The phone loses or gets its connection: the server it started stops or goes on answering.
        public void Network(bool online)
        {
            if (online == Application.Online)
                return;
            Application.Online = online;
            if (online)
                Server?.Start();
            else
                Server?.Stop();
        }

        // Switched off: the server stops, the app's activities end, the phone's storage is wiped,
        // location goes off and the connection back on.
        public void Dispose()
        {
            Server?.Dispose();
            (Application.Position, Application.Online) = (null, true);
            Application.Activities.Clear();
            if (Directory.Exists(Application.Storage))
                Directory.Delete(Application.Storage, true);
        }

        static FirebaseMessagingService Service() => (FirebaseMessagingService)Activator.CreateInstance(AppAssembly.GetTypes()
            .First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))));

        // "k=v k=v ...": a word without '=' belongs to the value before it, so values may hold blanks.
        static Dictionary<string, string> Pairs(string text)
        {
            var pairs = new Dictionary<string, string>();
            string key = null;
            foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Contains('='))
                    pairs[key = word.Substring(0, word.IndexOf('='))] = word.Substring(word.IndexOf('=') + 1);
                else if (key != null)
                    pairs[key] += " " + word;
            }
            return pairs;
        }

        string Describe(Notification n) => "[" + (Tray.IndexOf(n) + 1) + "] " + n.Title + ": " + n.Text + " (channel " + n.ChannelId
            + (n.Group == null ? "" : ", group " + n.Group) + (n.Number > 0 ? ", number " + n.Number : "") + ")";

        // What happened since the last output (alerts, intents to other apps, new notifications), then the screen.
        string Output()
        {
            var screen = Screen();
            var text = new StringBuilder(log.ToString());
            log.GetStringBuilder().Clear();
            foreach (var intent in Intents.Skip(intentsShown))
                text.AppendLine("INTENT to " + Application.Context.PackageManager.QueryIntentActivities(intent, 0)[0].ResolvePackageName + ": " + intent);
            intentsShown = Intents.Count;
            foreach (var n in Tray.Where(shown.Add))
                text.AppendLine("NOTIFICATION " + Describe(n));
            return text.Append(screen).ToString();
        }
    }
}
