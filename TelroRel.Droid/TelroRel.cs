/*
 * Android platform services for the shared code: dialing, exiting, status-bar color, local
 * notifications, push token lookup, choosing a download folder, opening files through a
 * FileProvider URI, permission and dark-mode checks, the app version text, and handing contacts
 * and calendar events to the system insert screens. Most methods build an Intent and start it from
 * the application context or from MainActivity.Instance. Many catch exceptions and return an error
 * text or an (ok, message) pair instead of throwing. Alert draws its pending-intent and
 * notification ids from the counters App.pendingIntentId and App.messageId. The authentication
 * members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Java.IO;
using Java.Util;
using Plugin.CurrentActivity;
using TelroRel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;


[assembly: Dependency(typeof(TelroRel.Droid.TelroRel))]
namespace TelroRel.Droid {
    /// <summary>
    /// Android implementation of ITelroRel, resolved through DependencyService. Most members
    /// need MainActivity.Instance to be set.
    /// </summary>
    public class TelroRel : ITelroRel {

        #region ITelroRel implementation

        public void Dial(string number)
        {
            // ActionDial only opens the dialer with the number filled in; no call is placed, so no
            // call permission is needed.
            var callIntent = new Intent(Intent.ActionDial);
            callIntent.SetData(Android.Net.Uri.Parse("tel:" + number));
            if (IsIntentAvailable(MainActivity.Instance, callIntent))
            {
                // A service or the telephony hardware alone passes the check, but no activity may handle it.
                try { MainActivity.Instance.StartActivity(callIntent); } catch (ActivityNotFoundException) { }
            }
        }
        public void Exit()
        {
            // FinishAffinity closes this activity and every activity below it in the same task.
            MainActivity.Instance.FinishAffinity();
        }
        public void SetStatusColor(Xamarin.Forms.Color col)
        {
            MainActivity.Instance.Window.SetStatusBarColor(col.ToAndroid());
        }
        #endregion

        #region internal members

        /// <summary>
        /// True as soon as any service or activity resolves the intent. Otherwise the answer
        /// depends on whether the device has a phone radio, so a device without telephony and
        /// without a dialer app gives false.
        /// </summary>
        static bool IsIntentAvailable(Context context, Intent intent)
        {
            var packageManager = context.PackageManager;

            var list = packageManager.QueryIntentServices(intent, 0)
                .Union(packageManager.QueryIntentActivities(intent, 0));

            if (list.Any())
                return true;

            var manager = TelephonyManager.FromContext(context);
            return manager.PhoneType != PhoneType.None;
        }
        /// <summary>
        /// Posts a local notification. A "channel" key serves as both channel id and name;
        /// otherwise the id is "default" and the name "Standard". Other keys become intent extras
        /// and notification options.
        /// </summary>
        public void Alert(string titel,string text,int badge,IDictionary<string,string> keys=null) {
            NotificationManager notificationManager=(NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            string channelName = (keys != null &&keys.ContainsKey("channel")?keys["channel"]:"Standard");

            string channelId = (keys != null && keys.ContainsKey("channel") ? keys["channel"] : "default");

            // Notification channels exist from Android 8 (API 26) on. Creating a channel whose id
            // already exists only updates its name and description, so repeating this on every
            // call is harmless.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                Java.Lang.String channelNameJava = new Java.Lang.String(channelName);

                NotificationChannel channel = new NotificationChannel(channelId, channelNameJava, NotificationImportance.Default)
                {
                    Description = channelName
                };
                notificationManager.CreateNotificationChannel(channel);
            }
            // The tap intent targets MainActivity with title, message, every key and the badge as
            // string extras, a badge of 0 becoming "". A running activity receives it in
            // OnNewIntent, otherwise it arrives in OnCreate; both act only when a "command" extra
            // is present.
            var intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra("title", titel);
            intent.PutExtra("message", text);
            if (keys!=null) foreach (var key in keys) {
                    intent.PutExtra(key.Key, key.Value);
                }
            intent.PutExtra("badge", (badge==0?"":badge.ToString()));
            PendingIntent pendingIntent;
            // From Android 12 (API 31) a pending intent must state its mutability, so Immutable is
            // added there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Extras are not part of a pending intent's identity. Without a new request code
                // each time, UpdateCurrent would overwrite the extras of notifications already
                // posted.
                pendingIntent = PendingIntent.GetActivity(Application.Context, App.pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(Application.Context, App.pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent);
            }
            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(Application.Context, channelId);
            notificationBuilder.SetContentIntent(pendingIntent);
            notificationBuilder.SetContentTitle(titel);
            notificationBuilder.SetContentText(text);
            notificationBuilder.SetAutoCancel(true);

                notificationBuilder.SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon));
                notificationBuilder.SetSmallIcon(Resource.Drawable.icon);
                notificationBuilder.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate|(int)NotificationDefaults.Lights);
            if (keys != null && keys.ContainsKey("category")) notificationBuilder.SetCategory(keys["category"]);
            if (keys != null && keys.ContainsKey("group")) notificationBuilder.SetGroup(keys["group"]);
            // The mere presence of a "groupsummary" key, with any value, marks this notification
            // as the group summary.
            if (keys != null && keys.ContainsKey("groupsummary")) notificationBuilder.SetGroupSummary(true);
            // A badge of 0 or below leaves the notification count unset.
            if (badge > 0) notificationBuilder.SetNumber(badge);
            Notification notification = notificationBuilder.Build();
            // A new id on every call stops each notification from replacing the previous one.
            notificationManager.Notify(App.messageId++, notification);
        }
        /// <summary>
        /// Asks Firebase for the token synchronously; any exception leaves the token empty. An
        /// empty result falls back to the copy in pushtoken.txt, while a fresh token is saved there
        /// first.
        /// </summary>
        public string InitToken()
        {
            var token="";
            try
            {

                token = Firebase.Messaging.FirebaseMessaging.Instance.GetToken().GetResult(Java.Lang.Class.FromType(typeof(Firebase.Installations.InstallationTokenResult))).ToString();
            } catch (Exception) { }
            if (string.IsNullOrEmpty(token)) {
                return Common.Read("pushtoken.txt");
            } else {
                Common.Write("pushtoken.txt", token);
                return token;
            }
        }
        /// <summary>
        /// Three stages: public Downloads/verz on mounted external storage (nr 0 or 1), then
        /// app-specific external files/Download/verz (nr 0 or 2), then Common.ConfigPath/verz. An
        /// exception in a stage moves on to the next. For nr 1 with storage not mounted the result
        /// is "-". Example: nr 2 and verz "docs" gives the app's external files folder plus
        /// /Download/docs.
        /// </summary>
        [Obsolete]
        public string GetDownloadPath(string verz, int nr = 0)
        {
            string downloadsDirectoryPath;
            //nr=1 exakt den angegebenen Pfad, 0: den Pfad abhängig von EXTERNAL_STORAGE (wie bisher genutzt), 2: nur App-spezifischen Pfad
            try {
                if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted && nr <= 1) {
                    // Create download folder if it doesn't exist
                    downloadsDirectoryPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    downloadsDirectoryPath = downloadsDirectoryPath + "/" + Android.OS.Environment.DirectoryDownloads;
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    downloadsDirectoryPath = downloadsDirectoryPath + "/" + verz;
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    // Directory creation can fail without throwing, which is why existence is
                    // checked again; nr 1 returns the path even then.
                    if (System.IO.Directory.Exists(downloadsDirectoryPath) || nr == 1) {
                        return downloadsDirectoryPath;
                    }
                } else {
                    if (nr == 1) { return "-"; }
                }
            } catch (Exception) {; }
            try {
                if (nr == 0 || nr == 2) {
                    downloadsDirectoryPath = Application.Context.GetExternalFilesDir(null).AbsolutePath;
                    // Create download folder if it doesn't exist
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    downloadsDirectoryPath = downloadsDirectoryPath + "/" + Android.OS.Environment.DirectoryDownloads;
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    downloadsDirectoryPath += "/" + verz;
                    if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                        System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
                    }
                    if (System.IO.Directory.Exists(downloadsDirectoryPath) || nr == 2) {
                        return downloadsDirectoryPath;
                    }
                }
            } catch (Exception) {; }
            // Reached for any nr other than 0, 1 or 2, and whenever the earlier stages did not
            // return.
            downloadsDirectoryPath = Common.ConfigPath + "/" + verz;
            if (!System.IO.Directory.Exists(downloadsDirectoryPath)) {
                System.IO.Directory.CreateDirectory(downloadsDirectoryPath);
            }
            return downloadsDirectoryPath;
        }

        /// <summary>
        /// Returns "" on success, a short message when the file is missing or there is no package
        /// name, or the exception text when starting the viewer fails.
        /// </summary>
        public string OpenFile(string filename, string mimetype,string tmpfile) {
            if (!System.IO.File.Exists(tmpfile)) return "Datei existiert nicht!";
            var path = new Java.IO.File(tmpfile);
            path.SetReadable(true);
            var packageName = Application.Context.PackageName;
            try {
                if (packageName == null || packageName == "" || path == null) {
                    return "keine Daten";
                }
                Android.Net.Uri uri;
                // Below Android 7 a plain file URI is used. From Android 7 on, passing a file URI
                // to another app throws, so a content URI is obtained from the provider registered
                // under packageName + ".fileprovider".
                if (Build.VERSION.SdkInt < BuildVersionCodes.N) {
                    uri = Android.Net.Uri.FromFile(path);
                } else {
                    uri = FileProvider.GetUriForFile(MainActivity.Instance, packageName + ".fileprovider", path);
                }
                Intent target = new Intent(Intent.ActionView);
                target.SetDataAndType(uri, mimetype);
                // SetFlags replaces every flag before the read grant is added. NewTask is required
                // because the start comes from the application context rather than an activity.
                target.SetFlags(ActivityFlags.ClearWhenTaskReset|ActivityFlags.NewTask);
                target.AddFlags(ActivityFlags.GrantReadUriPermission);
                target.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(target);
                return "";
            } catch (Exception e2) {
                return e2.ToString();
            }
        }

        /// <summary>
        /// Downloads synchronously and returns null for an empty response; DecodeByteArray also
        /// gives null for bytes it cannot decode.
        /// </summary>
        private Android.Graphics.Bitmap GetImageBitmapFromUrl(string url) {
            Android.Graphics.Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }
        /// <summary>
        /// True only when both external-storage permissions are granted; below API 23 they are
        /// granted at install.
        /// </summary>
        public bool HasPermissionFilesystem() {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M) {
                return true;
            } else {
                return MainActivity.Instance.PackageManager.CheckPermission("android.permission.READ_EXTERNAL_STORAGE",MainActivity.Instance.PackageName)==Permission.Granted
                    && MainActivity.Instance.PackageManager.CheckPermission("android.permission.WRITE_EXTERNAL_STORAGE", MainActivity.Instance.PackageName) == Permission.Granted;
            }
        }

        /// <summary>
        /// Returns "VersionName/VersionCode". If the lookup throws, "/" and the exception message
        /// are appended to whatever had been collected, for example just the name or an empty
        /// string.
        /// </summary>
        [Obsolete]
        public string GetAppVersion()
        {
            string version="";
            try
            {
                var context = Application.Context;
                var info = context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
                version = info.VersionName;
                version = version + "/" + info.VersionCode.ToString();
            }
            catch(Exception ee)
            {
                version = version + "/" + ee.Message;
            }
            return version;
        }
        /// <summary>
        /// Reads only the night bits of the current UI mode; Froyo is API 8.
        /// </summary>
        public bool IsDarkMode() {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Froyo) {
                return false;
            } else {
                return (Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & Android.Content.Res.UiMode.NightMask)== Android.Content.Res.UiMode.NightYes;
            }
        }

        /// <summary>
        /// Opens the system's new-contact screen with the fields filled in. Nothing here is
        /// awaited, so the task is complete on return, and ok only means the screen was started,
        /// not that the contact was saved.
        /// </summary>
        public async Task<(bool, string)> AddContact(string firma, string name,string telefon,string telefon2,string email,string email2)
        {
            bool ok = true;
            string fehler = string.Empty;
            try
            {
                Intent intent = new Intent(Intent.ActionInsert);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetType(Android.Provider.ContactsContract.Contacts.ContentType);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.Company, firma);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.Name, name);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.Phone, telefon);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.SecondaryPhone, telefon2);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.Email, email);
                intent.PutExtra(Android.Provider.ContactsContract.Intents.Insert.SecondaryEmail, email2);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ee)
            {
                ok = false;
                fehler = ee.Message;
            }
            return (ok, fehler);
        }
        /// <summary>
        /// Opens the system's new-event screen in calendar 2 with start, end and both time zones
        /// set to Europe/Berlin; ok again only means the screen was started.
        /// </summary>
        public async Task<(bool, string)> AddEventToCalendar(DateTime startDate, DateTime endDate, string title, string description, string location)
        {
            bool ok = true;
            string fehler = string.Empty;
            try
            {
                Intent intent = new Intent(Intent.ActionInsert);
                intent.SetData(CalendarContract.Events.ContentUri);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.PutExtra("calendar_id", 2);
                intent.PutExtra(CalendarContract.EventsColumns.Title, title);
                intent.PutExtra(CalendarContract.EventsColumns.Description, description);
                intent.PutExtra(CalendarContract.ExtraEventBeginTime, GetDateTimeMS(startDate));
                intent.PutExtra(CalendarContract.ExtraEventEndTime, GetDateTimeMS(endDate));
                intent.PutExtra(CalendarContract.EventsColumns.EventTimezone,"Europe/Berlin");
                intent.PutExtra(CalendarContract.EventsColumns.EventEndTimezone, "Europe/Berlin");
                intent.PutExtra(CalendarContract.EventsColumns.EventLocation, location);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch(Exception ee)
            {
                ok = false;
                fehler = ee.Message;
            }
            return (ok, fehler);
        }

        /// <summary>
        /// Reads the DateTime's wall-clock fields as Berlin local time. Java months are zero-based,
        /// so March (Month 3) is stored as 2.
        /// </summary>
        static long GetDateTimeMS(DateTime date)
        {
            // The calendar starts at the current moment and every field that matters is then
            // overwritten.
            Java.Util.Calendar c = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.GetTimeZone("Europe/Berlin"));
            // Calendar fields are only recomputed when TimeInMillis is read. Setting the day
            // before the month therefore does not clamp a day such as 31 against the current
            // month.
            c.Set(Java.Util.CalendarField.DayOfMonth, date.Day);
            c.Set(Java.Util.CalendarField.HourOfDay, date.Hour);
            c.Set(Java.Util.CalendarField.Minute, date.Minute);
            c.Set(Java.Util.CalendarField.Month, date.Month-1);
            c.Set(Java.Util.CalendarField.Year, date.Year);
            c.Set(Java.Util.CalendarField.Second, date.Second);
            c.Set(Java.Util.CalendarField.Millisecond, date.Millisecond);
            // DateTime.Kind is ignored, so a UTC value is still read as Berlin wall-clock time.
            return c.TimeInMillis;
        }

        public string GetAuthenticationType()
        {
            // An empty string reports that no authentication type is available.
            return "";
        }

        /// <summary>
        /// Completes at once with "?" whatever the arguments are.
        /// </summary>
        public Task<string> AuthenticateUser(string authtype,bool forcePass=false) {
            var tcs = new TaskCompletionSource<string>();
            tcs.SetResult("?");
            return tcs.Task;
        }
        #endregion
    }
}
