/*
 * Sets up the application shell: the constructor installs MainPage, and on iOS both startup (after
 * a one-second delay) and every resume run a device authentication check that logs the user out
 * when it fails. The start and resume handlers clear the app badge, and on iOS resume also reloads
 * the layout when the system theme changed since it was last seen. The static fields are shared
 * state that Common and the pages read and write, such as the session token, the online status and
 * the cancellation source for web calls.
 */
using System;
using Xamarin.Forms;
using System.Threading;
using Xamarin.Essentials;
using Plugin.Badge;

namespace TelroRel
{
    public partial class App : Application
    {
        public static string token = "";
        public static string status = "";
        /// <summary>
        /// Sent as the "v" query parameter in every URL built by Common.GetUri.
        /// </summary>
        public static string version = "38";
        public static Layout layout;
        public static MainPage masterMainPage;
        public static LayoutPage layoutPage = null;
        public static App app;
        public static bool isDark = false;

        /// <summary>
        /// Passed to the web calls in Common; once cancelled, those calls end without invoking
        /// their callbacks and only set status to offline.
        /// </summary>
        public static CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Ticks of the latest authentication attempt; CheckFaceID ignores a new call that comes
        /// within two seconds of it.
        /// </summary>
        public static long lastTick = 0;

        public static long lastaccountid = 0;

        public static Int32 pendingIntentId = 0;
        public static Int32 messageId = 0;


        public App(PushData push = null)
        {
            MainPage = new MainPage(push);
            InitializeComponent();

            if (Common.iOS)
            {
                // Returning false from the callback makes the timer fire exactly once.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    CheckFaceID();
                    return false;
                });
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            CrossBadge.Current.ClearBadge();

            if (Common.iOS)
            {
                // Stored so that OnResume can tell whether the theme changed while the app was
                // away.
                isDark = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark;
            }
     }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            CrossBadge.Current.ClearBadge();

            if (Common.iOS)
            {
                bool d = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark;
                if (d != isDark)
                {
                    isDark = d;
                    Common.SetStdColors();
                    // Needs masterMainPage to be set by the time the app resumes.
                    masterMainPage.LoadLayout(null, true);
                }
            }

            if (Common.iOS)
            {
                CheckFaceID();
            }
        }

        /// <summary>
        /// Skips the check when the "auth" property is empty, or is "login" with no stored token.
        /// Otherwise it asks the platform service for the authentication type: "None" logs out at
        /// once. A first result of "OK" ends the loop; a first result starting with "Fehler"
        /// retries once with forcePass true; any other result, or a failed retry, logs out.
        /// </summary>
        private async void CheckFaceID()
        {
            string auth = Common.GetProperty("auth");
            if (auth == "")
            {
                return;
            }
            if (auth == "login" && Common.Read("token.txt") == "")
            {
                return;
            }
            if (lastTick > 0)
            {
                // Two seconds is 20,000,000 ticks; a call within that window returns without
                // prompting.
                if (DateTime.Now.Ticks - lastTick < TimeSpan.TicksPerSecond * 2)
                {
                    return;
                }
            }

            try
            {
                ITelroRel service = DependencyService.Get<ITelroRel>();
                bool forcePass = false;
                while (true)
                {
                    lastTick = DateTime.Now.Ticks;
                    string authtype = service.GetAuthenticationType();
                    if (authtype == "None")
                    {
                        (MainPage as MainPage).Logout();
                        break;
                    }
                    string result = await service.AuthenticateUser(authtype, forcePass);
                    if (result == "OK")
                    {
                        break;
                    }
                    if (result != null && result.StartsWith("Fehler") && !forcePass)
                    {
                        forcePass = true;
                    }
                    else
                    {
                        (MainPage as MainPage).Logout();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is shown to the user with its message and stack trace rather than
                // logging out.
                await (MainPage as MainPage).DisplayAlert("Fehler", e.Message + "/" + e.StackTrace, "OK");
            }
        }
    }
}
