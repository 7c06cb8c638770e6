/*
 * Declares the platform services the shared code needs: dialing, alerts, status bar color, file
 * access, app version, calendar and contact entries, and user authentication. Callers obtain it
 * with DependencyService.Get and check for null before use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroRel
{
		public interface ITelroRel
		{
		void Dial(String number);
		void Exit();
		void SetStatusColor (Xamarin.Forms.Color col);

		void Alert (string titel, string text, int badge = 0, IDictionary<string, string> keys = null);

		string InitToken ();
		string OpenFile (string filename, string application, string tmpfile);
		string GetDownloadPath (string verz, int fallbackConfig = 0);
		bool HasPermissionFilesystem ();

		string GetAppVersion ();
		/// <summary>
		/// Results pair a success flag with a text.
		/// </summary>
		Task<(bool success, string text)> AddEventToCalendar (DateTime startDate, DateTime endDate, string title, string description, string location);
		Task<(bool success, string text)> AddContact (string firma, string name, string telefon, string telefon2, string email, string email2);

		string GetAuthenticationType ();
		Task<string> AuthenticateUser (string authtype, bool forcePass = false);
		}
}
