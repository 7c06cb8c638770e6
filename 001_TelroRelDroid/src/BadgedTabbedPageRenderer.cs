using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace TelroRel.Droid
{
    /// <summary>
    /// The tabbed page renderer that shows each tab's TabBadge (issue 7 completes it); for now the
    /// plain tabbed page renderer that CustomTabbedPageRenderer builds on.
    /// </summary>
    public class BadgedTabbedPageRenderer : TabbedPageRenderer
    {
        public BadgedTabbedPageRenderer(Context context) : base(context)
        {
        }
    }
}
