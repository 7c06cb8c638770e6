/*
 * Creates a tabbed page whose tabs sit at the bottom on Android when bottom is true; swipe paging
 * between tabs is always turned off there.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace TelroRel
{
    public class CustomTabbedPage : Xamarin.Forms.TabbedPage
    {
        public CustomTabbedPage(bool bottom)
        {
            if (bottom)
            {
                On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            }

            On<Android>().SetIsSwipePagingEnabled(false);
        }
    }
}
