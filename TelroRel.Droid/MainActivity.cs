/*
 * Single-task main activity. OnCreate sets the toolbar and tab layouts, publishes itself as
 * Instance and, unless Config.Url contains the given host string, asks for storage and settings
 * permissions. It then initialises Essentials, ZXing, Forms, the tinted-image renderer and
 * CurrentActivity, and colors the status bar. Next it builds the shared App, passing push data
 * taken from the launch intent, loads it and starts Firebase. A notification intent that reaches
 * the running activity goes through OnNewIntent to App.masterMainPage.ShowStart instead.
 * Permission results are passed on to the permission handlers.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using Android.Runtime;
using ZXing.Net.Mobile.Android;
using Xamarin.Essentials;
using Firebase;
using Android.Util;
using System.Collections.Generic;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Android.Resource;
using AndroidX.Core.App;
using Plugin.Badge;

namespace TelroRel.Droid
{
    /// <summary>
    /// SingleTask means a notification tap reuses the running instance and arrives through
    /// OnNewIntent. The listed configuration changes keep the activity from being recreated on
    /// rotation.
    /// </summary>
    [Activity(Label = "TelroRel", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = true, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : FormsAppCompatActivity
    {
        internal static MainActivity Instance { get; private set; }

        public static readonly int PickImageId = 1000;

        public TaskCompletionSource<FileSelection> PickImageTaskCompletionSource { set; get; }

        protected override void OnCreate(Bundle bundle)
        {
            // Both layout resources must be assigned before base.OnCreate, which uses them when
            // setting up the Forms activity.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            // Set before anything else runs, because TelroRel uses Instance for dialing, the
            // status bar and file URIs.
            Instance = this;
            // Storage and settings permissions are requested at start only when Config.Url does
            // not contain this host string.
            if (!Config.Url.Contains("members-portal.example")) CheckAppPermissions();

            Xamarin.Essentials.Platform.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            // The badge extra is only logged here; "N" stands for a missing extra.
            var badge=Intent.GetStringExtra("badge");
            Android.Util.Log.Debug("viewoption", "viewoption "+(badge==null?"N":badge));

            Forms.Init(this, bundle);
            try
            {
                TintedImageRenderer.Init();

                CrossCurrentActivity.Current.Init(this, bundle);
                this.Window.SetStatusBarColor(AppColors.BarBack.ToAndroid());

                PushData pushdata = null;
                // Extras carrying a "command" key mark a launch from a notification built by
                // TelroRel.Alert. Every extra is copied as a string into PushData, which the new
                // App receives. A null extra value would throw in ToString, and the outer catch
                // would then skip LoadApplication.
                if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey("command"))
                {
                    Dictionary<string, string> keys = new Dictionary<string, string>();
                    foreach (var key in this.Intent.Extras.KeySet())
                    {
                        keys.Add(key, this.Intent.Extras.Get(key).ToString());
                    }
                    pushdata = new PushData(keys);
                }
                // App.app is stored statically before loading, so other code can reach the running
                // App instance.
                App.app = new App(pushdata);

                LoadApplication(App.app);
                try
                {
                    // Firebase start-up has its own try, so a failure there is only logged and the
                    // already loaded App keeps running.
                    var app = FirebaseApp.InitializeApp(this);
                    Log.Debug("FIREBASE", "app OK " + (app == null ? "N" : "NN"));
                }
                catch (System.Exception ex)
                {
                    Log.Debug("FIREBASE", "ERROR: "+ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                Log.Debug("FIREBASE", "ERROR: " + ex.Message);

            }
        }

        private void CheckAppPermissions()
        {
            // Below API 23 permissions are granted at install time, so there is nothing to
            // request.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }
            else
            {
                // Each permission is checked and requested on its own, all with request code 0.
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteSettings) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteSettings }, 0);
                }
            }
        }
        /// <summary>
        /// Results go first to PermissionsHandler, then to Xamarin.Essentials, then to the base
        /// activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Builds PushData in the same way as OnCreate, but shows it on the existing main page
            // instead of creating a new App.
            if (intent.Extras != null && intent.Extras.ContainsKey("command"))
            {
                Dictionary<string, string> keys = new Dictionary<string, string>();
                foreach (var key in intent.Extras.KeySet())
                {
                    keys.Add(key, intent.Extras.Get(key).ToString());
                }
                PushData pushdata = new PushData(keys);
                App.masterMainPage.ShowStart(pushdata);
            }
        }
    }
}
