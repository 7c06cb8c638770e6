// Stand-in of the AndroidX libraries (AndroidX.AppCompat.App, AndroidX.Core.App, AndroidX.Core.Content,
// AndroidX.Core.Hardware.Fingerprint, AndroidX.Core.OS): notifications for the tray, permission checks
// and requests, content URIs by the manifest's FileProvider, and the phone's fingerprint sensor.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.OS;
using Javax.Crypto;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Application.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) => n.ChannelId = channelId;
            public Builder SetContentIntent(PendingIntent intent) => Set(() => n.ContentIntent = intent);
            public Builder SetContentTitle(string title) => Set(() => n.Title = title);
            public Builder SetContentText(string text) => Set(() => n.Text = text);
            public Builder SetAutoCancel(bool autoCancel) => Set(() => n.AutoCancel = autoCancel);
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => Set(() => n.LargeIcon = icon);
            public Builder SetSmallIcon(int icon) => Set(() => n.SmallIcon = icon);
            public Builder SetDefaults(int defaults) => Set(() => n.Defaults = defaults);
            public Builder SetCategory(string category) => Set(() => n.Category = category);
            public Builder SetGroup(string group) => Set(() => n.Group = group);
            public Builder SetGroupSummary(bool summary) => Set(() => n.GroupSummary = summary);
            public Builder SetNumber(int number) => Set(() => n.Number = number);
            public Notification Build() => n;

            Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.PackageManager.CheckPermission(permission, context.PackageName);
    }

    public static class FileProvider
    {
        // content://authority/name/path for the manifest's provider of that authority, where name is
        // the root of its paths resource (xml/file_paths) that holds the file.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Application.Manifest.Descendants("provider").FirstOrDefault(p => Application.Attr(p, "authorities") == authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var paths = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", Application.Attr(provider.Element("meta-data"), "resource").Substring(1) + ".xml"));
            foreach (var root in paths.Elements())
            {
                var dir = root.Name.LocalName == "external-path" ? Application.ExternalStorage : root.Name.LocalName == "external-files-path" ? context.GetExternalFilesDir(null).Path
                    : root.Name.LocalName == "files-path" ? Application.FilesDir : null;
                dir = dir == null ? null : Path.GetFullPath(Path.Combine(dir, (string)root.Attribute("path"))) + "/";
                if (dir != null && file.AbsolutePath.StartsWith(dir))
                    return Android.Net.Uri.Parse("content://" + authority + "/" + (string)root.Attribute("name") + "/" + file.AbsolutePath.Substring(dir.Length));
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    // The phone's fingerprint sensor, with one enrolled finger. Authenticate waits for a touch, which
    // the device gives (Touch) or dismisses (Cancel) while it waits; callbacks run on the main thread.
    public class FingerprintManagerCompat
    {
        static (CryptoObject crypto, AuthenticationCallback callback)? waiting;

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();
        public bool IsHardwareDetected => true;
        public bool HasEnrolledFingerprints => true;

        public void Authenticate(CryptoObject crypto, int flags, CancellationSignal cancel, AuthenticationCallback callback, Handler handler) => waiting = (crypto, callback);

        // An authentication waits for a touch (the screen shows the prompt).
        public static bool Waiting => waiting != null;

        // A touch: the enrolled finger authenticates the waiting request (its cipher may then be
        // used) and ends it; another finger fails, and the sensor waits on.
        public static void Touch(bool enrolled)
        {
            var (crypto, callback) = waiting.Value;
            if (!enrolled)
            {
                callback.OnAuthenticationFailed();
                return;
            }
            waiting = null;
            crypto.Cipher.Authenticated = true;
            callback.OnAuthenticationSucceeded(new AuthenticationResult { CryptoObject = crypto });
        }

        // The prompt is dismissed: FINGERPRINT_ERROR_CANCELED (5).
        public static void Cancel()
        {
            var (_, callback) = waiting.Value;
            waiting = null;
            callback.OnAuthenticationError(5, new Java.Lang.String("Fingerprint operation canceled."));
        }

        public class CryptoObject(Cipher cipher)
        {
            public Cipher Cipher { get; } = cipher;
        }

        public class AuthenticationResult
        {
            public CryptoObject CryptoObject { get; internal set; }
        }

        public abstract class AuthenticationCallback
        {
            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
        }
    }
}

namespace AndroidX.Core.OS
{
    public class CancellationSignal { }
}
