/*
 * Implements ITelroRel for tests that run without the Android head. Dial, Exit, SetStatusColor and
 * Alert each append one text line to Calls, such as "dial 0302" or "exit", which tests then
 * search. InitToken, GetAppVersion and GetAuthenticationType return fixed values. The remaining
 * members throw NotImplementedException, so a test that reaches them fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroRel;

namespace TelroRel.Tests
{
    /// <summary>
    /// Records what the app asks of the phone, for the tests that run without the Android head.
    /// </summary>
    public class FakeDevice : ITelroRel
    {
        /// <summary>
        /// Public and in call order; tests read it through Phone.Device.
        /// </summary>
        public List<string> Calls = new List<string>();

        public void Dial(string number) => Calls.Add("dial " + number);
        public void Exit() => Calls.Add("exit");
        /// <summary>
        /// Logs the colour in ToHex form after "status ".
        /// </summary>
        public void SetStatusColor(Xamarin.Forms.Color col) => Calls.Add("status " + col.ToHex());
        /// <summary>
        /// Only the title and text are logged; the badge and keys are dropped.
        /// </summary>
        public void Alert(string titel, string text, int badge = 0, IDictionary<string, string> keys = null) => Calls.Add("alert " + titel + ": " + text);
        public string InitToken() => "push1";
        public string OpenFile(string filename, string application, string tmpfile) => throw new NotImplementedException();
        public string GetDownloadPath(string verz, int fallbackConfig = 0) => throw new NotImplementedException();
        public bool HasPermissionFilesystem() => throw new NotImplementedException();
        public string GetAppVersion() => "1.0";
        public Task<(bool success, string text)> AddEventToCalendar(DateTime startDate, DateTime endDate, string title, string description, string location) => throw new NotImplementedException();
        public Task<(bool success, string text)> AddContact(string firma, string name, string telefon, string telefon2, string email, string email2) => throw new NotImplementedException();
        public string GetAuthenticationType() => "";
        public Task<string> AuthenticateUser(string authtype, bool forcePass = false) => throw new NotImplementedException();
    }
}
