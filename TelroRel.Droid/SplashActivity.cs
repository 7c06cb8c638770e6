/*
 * Gates app launch behind an optional fingerprint check. Each time the splash screen resumes, a
 * background task reads the stored auth setting. When the setting demands a check and the device
 * supports one, a fresh key-store cipher is handed to FingerprintHandler, which later calls Start
 * or closes the app. Otherwise Start opens MainActivity directly and forwards the launch extras.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using TelroRel.Droid;
using System.Threading.Tasks;
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.Content;
using Javax.Crypto;
using Java.Security;
using AndroidX.Core.OS;
using Android.Security.Keystore;

namespace TelroRel.Droid
{
    /// <summary>
    /// NoHistory keeps the splash screen off the back stack, and SingleTask keeps one instance in
    /// its task.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, LaunchMode = LaunchMode.SingleTask)]
    public class SplashActivity : AppCompatActivity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            
            var mainIntent = new Intent(Application.Context, typeof(MainActivity));
            // Copies the launch intent's extras so MainActivity receives them.
            mainIntent.PutExtras(this.Intent);
            StartActivity(mainIntent);
                
            this.Finish();
        }

        // Launches the startup task
        protected override void OnResume()
        {
            base.OnResume();
            Task startupWork = new Task(() =>
            {
                Startup();
            });
                
            // Startup runs on a thread-pool thread, so UI work there goes through RunOnUiThread.
            startupWork.Start();
        }

        /// <summary>
        /// Ignores the back button so the user cannot leave the splash screen while the check is
        /// pending.
        /// </summary>
        public override void OnBackPressed() { }
            
        // Asks for fingerprint authentication when the stored settings require it, otherwise opens the main screen
        private void Startup()
        {
            var authType = Common.Read("auth.txt");
            // Because && binds tighter than ||, a check is needed for "all", or for "login" only
            // when a non-empty token is stored.
            if (authType == "all" || authType == "login" && Common.Read("token.txt") != "") {

                FingerprintManagerCompat fingerprintManager = FingerprintManagerCompat.From(this);
                // If the hardware, enrolled fingerprints or the biometric permission are missing,
                // the check is skipped and Start runs.
                if (fingerprintManager.IsHardwareDetected && fingerprintManager.HasEnrolledFingerprints && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.UseBiometric) == Permission.Granted) {

                    // Create a cipher backed by a new key in the Android key store
                    var cipher = GetCipher ();
                    if (cipher != null) {
                        var cryptoObject = new FingerprintManagerCompat.CryptoObject (cipher);

                        // Let a FingerprintHandler handle the authentication events
                        var authenticationCallback = new FingerprintHandler ();
                        authenticationCallback.StartAuthentication (this, fingerprintManager, cryptoObject);
                        return;
                    }
                    // A null cipher means key setup failed, so the app closes instead of skipping
                    // the check.
                    RunOnUiThread(() => FinishAffinity());
                    return;
                }
            }
            Start();
            return;
        }

        public void Start()
        {
            // The launch intent's extras (a push opened from the tray) go on to the main screen.
            StartActivity(new Intent(Application.Context, typeof(MainActivity)).PutExtras(this.Intent));
        }

        private Cipher GetCipher ()
        {
            try
            {
                // Create the cipher
                KeyStore keyStore = KeyStore.GetInstance ("AndroidKeyStore");
                var keyGenerator = KeyGenerator.GetInstance (KeyProperties.KeyAlgorithmAes, "AndroidKeyStore");
                keyStore.Load (null);
                // The AES/CBC/PKCS7 key can only be used after the user authenticates, which ties
                // the cipher to the fingerprint result.
                keyGenerator.Init (new KeyGenParameterSpec.Builder ("Taylor", KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                    .SetBlockModes(KeyProperties.BlockModeCbc)
                    .SetUserAuthenticationRequired(true)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                    .Build ());
                // Generates a fresh key under the fixed alias on every call.
                keyGenerator.GenerateKey ();
                Cipher cipher = Cipher.GetInstance (KeyProperties.KeyAlgorithmAes + "/" + KeyProperties.BlockModeCbc + "/" + KeyProperties.EncryptionPaddingPkcs7);
                keyStore.Load(null);
                IKey key = keyStore.GetKey("Taylor", null);
                // When initialised for encryption, the cipher gets its IV from the key store. A
                // later DoFinal succeeds only once authentication unlocks the key.
                cipher.Init(CipherMode.EncryptMode, key);
                return cipher;
            }
            catch (System.Exception ex)
            {
                // Any key store or cipher failure is logged and reported as null.
                Android.Util.Log.Debug("FINGERPRINT", "ERROR: " + ex.Message);
                return null;
            }
        }
    }
}
