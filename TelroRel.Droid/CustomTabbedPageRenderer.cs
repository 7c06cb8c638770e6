/*
 * Tabbed-page renderer for CustomTabbedPage. A tap on the tab that is already selected becomes a
 * call to App.masterMainPage.RefreshTab for the current child page. On first attachment it
 * searches its view tree for the bottom navigation bar and registers itself as that bar's reselect
 * listener. The top tab layout's reselect callback leads to the same refresh.
 */
using Android.Content;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Plugin.CurrentActivity;
using TelroRel;
using TelroRel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomTabbedPage), typeof(CustomTabbedPageRenderer))]
namespace TelroRel.Droid {
    public class CustomTabbedPageRenderer : BadgedTabbedPageRenderer, Google.Android.Material.Tabs.TabLayout.IOnTabSelectedListener, Google.Android.Material.BottomNavigation.BottomNavigationView.IOnNavigationItemReselectedListener {
        /// <summary>
        /// The forms page whose current child is refreshed; while the renderer is being detached it
        /// falls back to the old element.
        /// </summary>
        CustomTabbedPage page;

        public CustomTabbedPageRenderer(Context context)
          : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null) page = e.NewElement as CustomTabbedPage;
            else page = e.OldElement as CustomTabbedPage;
            // Runs only on first attachment, when there is no old element. The search goes two
            // levels deep, through direct child view groups and their children, and registers with
            // each BottomNavigationView it finds there.
            if (e.OldElement == null && e.NewElement != null)
            {
                for (int i = 0; i <= ViewGroup.ChildCount - 1; i++)
                {
                    if (ViewGroup.GetChildAt(i) is ViewGroup group)
                    {
                        for (int j = 0; j <= group.ChildCount - 1; j++)
                        {
                            if (group.GetChildAt(j) is BottomNavigationView nv)
                            {
                                nv.SetOnNavigationItemReselectedListener(this);
                            }
                        }
                    }
                }
            }
        }
        void Google.Android.Material.Tabs.TabLayout.IOnTabSelectedListener.OnTabReselected(Google.Android.Material.Tabs.TabLayout.Tab tab) {
            // The index is the position of CurrentPage in Children, or -1 if it is not among them.
            App.masterMainPage.RefreshTab(page, page.Children.IndexOf(page.CurrentPage));
        }

        void Google.Android.Material.BottomNavigation.BottomNavigationView.IOnNavigationItemReselectedListener.OnNavigationItemReselected(IMenuItem item) {
            App.masterMainPage.RefreshTab(page, page.Children.IndexOf(page.CurrentPage));
        }
    }
}
