/*
 * Receives fingerprint results for the splash screen: StartAuthentication stores the activity and
 * starts a scan bound to the cipher, a verified cipher lets the app continue through Start, and an
 * error or unusable cipher closes the app.
 */
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.OS;
using Android.OS;
using Javax.Crypto;
using TelroRel.Droid;


namespace TelroRel.Droid
{
    class FingerprintHandler : FingerprintManagerCompat.AuthenticationCallback
    {
        private SplashActivity splashActivity;

        internal void StartAuthentication(SplashActivity splashActivity, FingerprintManagerCompat fingerprintManager, FingerprintManagerCompat.CryptoObject cryptoObject)
        {
            this.splashActivity = splashActivity;
            // Passes this handler as the callback, so the overrides below receive the outcome.
            fingerprintManager.Authenticate(cryptoObject, 0, new AndroidX.Core.OS.CancellationSignal(), this, null);
        }
        public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
        {
            // Closes the splash screen and the activities beneath it in the task, ending startup.
            splashActivity.FinishAffinity();
        }
        /// <summary>
        /// A rejected finger is not final, because the scan stays active for another try.
        /// </summary>
        public override void OnAuthenticationFailed()

        {
        }
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            // The key can only be used after a real authentication, so run the cipher once
            try
            {
                // Encrypts one 16-byte AES block and discards the output, so only a thrown
                // exception matters.
                result.CryptoObject.Cipher.DoFinal(new byte[16]);
            }
            catch (System.Exception)
            {
                splashActivity.FinishAffinity();
                return;
            }
            splashActivity.Start();
        }
    }
}
