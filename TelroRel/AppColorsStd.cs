/*
 * Holds the default palette that AppColors returns for any key without an override. The fields are
 * public static and not readonly, so assigning one changes the fallback seen by every later
 * AppColors read. They are initialised once, when the type is first used.
 */
using Xamarin.Forms;

namespace TelroRel
{
    public class AppColorsStd
    {
        static public Color Text = Color.FromHex("202020");
        static public Color Back = Color.White;

        static public Color TitleBack = Color.FromHex("23408F");
        static public Color TitleText = Color.White;

        static public Color BarBack = Color.FromHex("23408F");
        static public Color BarText = Color.White;
        static public Color BarTextSelected = Color.Gold;

        static public Color MenuBack = Color.White;
        static public Color MenuText = Color.FromHex("404040");
        static public Color MenuTextSelected = Color.FromHex("FFA500");

        static public Color ButtonBack = Color.LightGray;
        static public Color ButtonText = Color.FromHex("23408F");

        static public Color EntryText = Color.FromHex("202020");
        /// <summary>
        /// Chosen once at type initialisation from Common.iOS, so the value stays fixed for the
        /// life of the app unless it is reassigned.
        /// </summary>
        static public Color EntryBack = (Common.iOS) ? Color.LightGray : Color.White;

        static public Color LabelText = Color.FromHex("404040");

        static public Color BadgeColor = Color.FromHex("23408F");
        static public Color BadgeTextColor = Color.White;
        /// <summary>
        /// The only value here written with '#' and eight hex digits; Color.FromHex reads the extra
        /// leading pair as alpha.
        /// </summary>
        static public Color BadgeTabColor = Color.FromHex("#A0FFA500");

        static public Color ListViewSelected = Color.FromHex("FFA500");
        static public Color ListViewSeparatorColor = Color.Black;

        static public Color ChatDate = Color.FromHex("23408F");
        static public Color ChatNewMark = Color.Green;
        static public Color ChatMe = Color.FromHex("E1FFC7");
        static public Color ChatOther = Color.FromHex("F4F4F4");
        static public Color ChatText = Color.FromHex("404040");
        static public Color ChatLink = Color.FromHex("23408F");

        static public Color Waiting = Color.FromHex("23408F");

        static public Color PlaceholdersText = Color.LightGray;
    }
}
