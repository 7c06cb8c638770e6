/*
 * Holds app-wide static settings: a dark-mode switch flag, a URL and a font name.
 */
using Xamarin.Forms;

namespace TelroRel
{
    public class Config
    {
        public static bool SwitchDarkMode = true;
        public static string Url = "https://club-portal.example/app/";
        public static string Font = "";
    }
}
