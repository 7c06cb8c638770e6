using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Google.Android.Material.Badge;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Tabs;
using TelroRel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TelroRel.Droid
{
    /// <summary>
    /// Shows each tab's TabBadge text in its badge colours on the tab bar (top tabs or bottom
    /// navigation), and follows their changes. MainPage sets them on the tab's page, which is the
    /// root page when the tab is a NavigationPage.
    /// </summary>
    public class BadgedTabbedPageRenderer : TabbedPageRenderer
    {
        TabLayout tabLayout;
        BottomNavigationView bottomNavigation;

        public BadgedTabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
                foreach (var page in e.OldElement.Children)
                    BadgePage(page).PropertyChanged -= OnTabPropertyChanged;

            if (e.NewElement != null)
            {
                // The tab bar sits two levels below the renderer, as CustomTabbedPageRenderer finds it.
                for (int i = 0; i < ViewGroup.ChildCount; i++)
                {
                    if (ViewGroup.GetChildAt(i) is ViewGroup group)
                    {
                        for (int j = 0; j < group.ChildCount; j++)
                        {
                            tabLayout = group.GetChildAt(j) as TabLayout ?? tabLayout;
                            bottomNavigation = group.GetChildAt(j) as BottomNavigationView ?? bottomNavigation;
                        }
                    }
                }
                for (int i = 0; i < e.NewElement.Children.Count; i++)
                {
                    BadgePage(e.NewElement.Children[i]).PropertyChanged += OnTabPropertyChanged;
                    UpdateBadge(i);
                }
            }
        }

        static Page BadgePage(Page page)
        {
            return page is NavigationPage navigationPage ? navigationPage.RootPage : page;
        }

        void OnTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TabBadge.BadgeTextProperty.PropertyName || e.PropertyName == TabBadge.BadgeColorProperty.PropertyName || e.PropertyName == TabBadge.BadgeTextColorProperty.PropertyName)
                UpdateBadge(Element.Children.IndexOf(Element.Children.First(p => BadgePage(p) == sender)));
        }

        void UpdateBadge(int index)
        {
            var page = BadgePage(Element.Children[index]);
            BadgeDrawable badge;
            if (bottomNavigation != null)
                badge = bottomNavigation.GetOrCreateBadge(index);
            else if (tabLayout != null)
                badge = tabLayout.GetTabAt(index).OrCreateBadge;
            else
                return;

            var text = TabBadge.GetBadgeText(page);
            badge.Text = text;
            badge.BackgroundColor = TabBadge.GetBadgeColor(page).ToAndroid();
            badge.BadgeTextColor = TabBadge.GetBadgeTextColor(page).ToAndroid();
            // No text, or an empty one, shows no badge.
            badge.SetVisible(!string.IsNullOrEmpty(text));
        }
    }
}
