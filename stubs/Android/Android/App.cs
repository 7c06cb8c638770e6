// Stand-in of Mono.Android's app model (Android, Android.App, Android.Content, Android.Content.PM,
// Android.Content.Res, Android.Runtime, Android.Util): the app's activities run on the headless main
// thread; intents to other apps are recorded; a notification tray; permissions the user grants; the
// package, version and permissions come from the app's AndroidManifest.xml (copied beside the build).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE", WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE",
                WriteSettings = "android.permission.WRITE_SETTINGS", UseBiometric = "android.permission.USE_BIOMETRIC";
        }
    }

    // The platform's own resources (android.R); the app names none of them.
    public sealed class Resource { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Renumbers library resource ids at start; here every id is final already.
        public static void UpdateIdValues() { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public static class Log
    {
        // To the debug output (there is no logcat here).
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, Theme;
        public ConfigChanges ConfigurationChanges;
        public LaunchMode LaunchMode;
        public bool Exported, MainLauncher, NoHistory;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name;
        public bool Exported;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }

    // The app process: its context, storage, running activities and what it handed to other apps.
    public class Application : Context
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static XElement manifest;

        public static Context Context { get; } = new Application();
        // The phone's storage: the app's private files under data/, external storage in sdcard/.
        public static string Storage { get; private set; } = Path.Combine(Path.GetTempPath(), "telrorel-phone-" + Guid.NewGuid().ToString("N"));
        public static string FilesDir => Path.Combine(Storage, "data", Package, "files");
        public static string ExternalStorage => Path.Combine(Storage, "sdcard");
        // The app's running activities, the one on top last.
        public static List<Activity> Activities { get; } = new List<Activity>();
        // Intents handed to other apps (dialer, viewer, browser, calendar, contacts).
        public static List<Intent> Intents { get; } = new List<Intent>();
        internal static HashSet<string> Granted = new HashSet<string>();
        // Permissions of the normal protection level: granted at install when the manifest declares them.
        static readonly string[] Normal = { "android.permission.INTERNET", Android.Manifest.Permission.UseBiometric };
        // The phone's position (latitude, longitude, altitude), null while location is switched off,
        // and its connection; the device sets both.
        public static (double, double, double?)? Position { get; set; }
        public static bool Online { get; set; } = true;

        internal static XElement Manifest => manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        internal static string Package => (string)Manifest.Attribute("package");
        internal static string Attr(XElement e, string name) => (string)e?.Attribute(A + name);
        internal static void Post(Action action) => HeadlessPlatform.Current.BeginInvokeOnMainThread(action);

        // A phone afresh with the app installed: storage at root, no activities, intents, notifications or
        // push token, only the normal permissions granted.
        public static void Reset(string root)
        {
            // The phone's locale is German, as the app's texts are.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Storage = root;
            Activities.Clear();
            Intents.Clear();
            Granted.Clear();
            Granted.UnionWith(Normal.Intersect(Manifest.Elements("uses-permission").Select(e => Attr(e, "name"))));
            NotificationManager.Current = new NotificationManager();
            Firebase.Messaging.FirebaseMessaging.Instance = new Firebase.Messaging.FirebaseMessaging();
        }

        // The user answers a permission request: yes to what the manifest declares.
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Post(() =>
        {
            Granted.UnionWith(permissions.Intersect(Manifest.Elements("uses-permission").Select(e => Attr(e, "name"))));
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
        });
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public void RunOnUiThread(Action action) => Application.Post(action);

        public void Finish()
        {
            IsFinishing = true;
            Application.Activities.Remove(this);
        }

        public void FinishAffinity() => Application.Activities.ToList().ForEach(a => a.Finish());

        // Runs an activity of the app on the main thread: a SingleTask one already running gets
        // OnNewIntent, else a new one OnCreate(null) and OnResume. NoHistory ones left behind finish.
        internal static void Launch(Intent intent) => Application.Post(() =>
        {
            var info = intent.Component.GetCustomAttribute<ActivityAttribute>() ?? throw new ActivityNotFoundException("not an activity: " + intent.Component);
            var running = Application.Activities.FirstOrDefault(a => a.GetType() == intent.Component);
            Application.Activities.Where(a => a != running && a.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory).ToList().ForEach(a => a.Finish());
            if (running != null && info.LaunchMode == LaunchMode.SingleTask)
            {
                running.OnNewIntent(intent);
                running.OnResume();
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Application.Activities.Add(activity);
            activity.OnCreate(null);
            if (!activity.IsFinishing)
                activity.OnResume();
        });
    }

    public abstract class Service : Context { }

    public enum NotificationImportance { Default = 3 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

    public class NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
    {
        public string Id { get; } = id;
        public string Name { get; internal set; } = name.ToString();
        public NotificationImportance Importance { get; } = importance;
        public string Description { get; set; }
    }

    // What NotificationCompat.Builder put together.
    public class Notification
    {
        public string ChannelId, Title, Text, Category, Group;
        public bool GroupSummary, AutoCancel;
        public int Number, Defaults, SmallIcon;
        public Android.Graphics.Bitmap LargeIcon;
        public PendingIntent ContentIntent;
    }

    public class NotificationManager
    {
        internal static NotificationManager Current = new NotificationManager();
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        // The tray: the notifications shown, by id.
        public SortedDictionary<int, Notification> Tray { get; } = new SortedDictionary<int, Notification>();
        public void Notify(int id, Notification notification) => Tray[id] = notification;

        // A channel that exists keeps its importance; only name and description change.
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (Channels.TryGetValue(channel.Id, out var known))
                (known.Name, known.Description) = (channel.Name, channel.Description);
            else
                Channels[channel.Id] = channel;
        }
    }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearWhenTaskReset = 0x80000, NewTask = 0x10000000 }

    public class ActivityNotFoundException(string message) : Exception(message) { }

    public class Context
    {
        public const string NotificationService = "notification";
        public string PackageName => Application.Package;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();
        public object GetSystemService(string name) => name == NotificationService ? NotificationManager.Current : null;

        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Application.ExternalStorage, "Android", "data", PackageName, "files", type ?? "")).FullName);

        // An intent for an app activity starts it; any other goes to the other app that handles it.
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
                Activity.Launch(intent);
            else if (PackageManager.QueryIntentActivities(intent, 0).Count > 0)
                Application.Intents.Add(intent);
            else
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW", ActionDial = "android.intent.action.DIAL", ActionInsert = "android.intent.action.INSERT",
            ActionSendto = "android.intent.action.SENDTO";
        readonly Bundle extras = new Bundle();

        public Intent(string action) => Action = action;
        public Intent(Context context, Type type) => Component = type;
        public string Action { get; }
        // The app's activity class this intent starts; null for intents to other apps.
        public Type Component { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => extras.Size == 0 ? null : extras;

        public Intent SetData(Android.Net.Uri data) => SetDataAndType(data, Type);
        public Intent SetType(string type) => SetDataAndType(Data, type);
        public Intent SetDataAndType(Android.Net.Uri data, string type) => Set(() => (Data, Type) = (data, type));
        public Intent SetFlags(ActivityFlags flags) => Set(() => Flags = flags);
        public Intent AddFlags(ActivityFlags flags) => Set(() => Flags |= flags);
        public Intent PutExtra(string name, string value) => Set(() => extras.Put(name, value));
        public Intent PutExtra(string name, int value) => Set(() => extras.Put(name, value));
        public Intent PutExtra(string name, long value) => Set(() => extras.Put(name, value));
        public Intent PutExtras(Intent src) => Set(() => src.extras.KeySet().ToList().ForEach(k => extras.Put(k, src.extras.Get(k))));
        public string GetStringExtra(string name) => extras.Get(name) as string;

        Intent Set(Action set)
        {
            set();
            return this;
        }

        public override string ToString() => "Intent {" + (Action == null ? "" : " act=" + Action) + (Data == null ? "" : " dat=" + Data) + (Type == null ? "" : " typ=" + Type)
            + (Component == null ? "" : " cmp=" + Component.Name) + (extras.Size == 0 ? "" : " (" + string.Join(", ", extras.KeySet().Select(k => k + "=" + extras.Get(k))) + ")") + " }";
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageInfo
    {
        public string PackageName, VersionName;
        public int VersionCode;
    }

    public class ResolveInfo
    {
        public string ResolvePackageName;
    }

    public class PackageManager
    {
        // The phone's other apps and the intents each handles.
        static readonly (string app, Func<Intent, bool> handles)[] Apps =
        {
            ("com.android.dialer", i => i.Action == Intent.ActionDial && i.Data?.ToString().StartsWith("tel:") == true),
            ("com.android.email", i => i.Action == Intent.ActionSendto && i.Data?.ToString().StartsWith("mailto:") == true),
            ("com.android.browser", i => i.Action == Intent.ActionView && i.Data?.ToString().StartsWith("http") == true),
            ("com.android.viewer", i => i.Action == Intent.ActionView && i.Data != null),
            ("com.android.calendar", i => i.Action == Intent.ActionInsert && i.Data?.ToString() == "content://com.android.calendar/events"),
            ("com.android.contacts", i => i.Action == Intent.ActionInsert && i.Type == Android.Provider.ContactsContract.Contacts.ContentType),
        };

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags) => Apps.Where(a => a.handles(intent)).Select(a => new ResolveInfo { ResolvePackageName = a.app }).ToList();
        // No other app offers a service.
        public IList<ResolveInfo> QueryIntentServices(Intent intent, int flags) => new List<ResolveInfo>();
        public Permission CheckPermission(string permName, string packageName) => packageName == Application.Package && Application.Granted.Contains(permName) ? Permission.Granted : Permission.Denied;

        public PackageInfo GetPackageInfo(string packageName, int flags) => packageName != Application.Package ? throw new ArgumentException("NameNotFoundException: " + packageName)
            : new PackageInfo { PackageName = packageName, VersionName = Application.Attr(Application.Manifest, "versionName"), VersionCode = int.Parse(Application.Attr(Application.Manifest, "versionCode")) };
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    // The phone is in light mode, as the headless platform's RequestedTheme.
    public class Configuration
    {
        public UiMode UiMode { get; } = UiMode.NightNo;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();

        // The name of an app drawable, from the ids of <assembly>.Resource.Drawable.
        public string GetResourceEntryName(int resid) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(a.GetName().Name + ".Resource+Drawable")).Where(t => t != null)
            .SelectMany(t => t.GetFields()).First(f => f.IsLiteral && (int)f.GetRawConstantValue() == resid).Name;
    }
}
