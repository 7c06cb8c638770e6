// Stand-in of Plugin.CurrentActivity and ZXing.Net.Mobile's Android set-up.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; private set; }
        public Context AppContext => Application.Context;
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    // The scanner views need no set-up here: no line of the app scans.
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    // Hands permission answers to waiting scanner requests; the app makes none.
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
