/*
 * Checks how App.masterMainPage builds its tabs and tab badges from server answers. These are
 * passed to Start through the answers dictionary, keyed by call name ("refreshbadges",
 * "getaccounts"). Badge reads the badge text of a tab's root page. Accounts is a one-page layout
 * of type "autotab", which makes one tab per account returned by "getaccounts".
 */
using System.Collections.Generic;
using System.Linq;
using TelroRel;
using Xamarin.Forms;
using Xunit;
using static TelroRel.Tests.Phone;

namespace TelroRel.Tests
{
    public class MainPageTests
    {
        static readonly object[] Accounts = { Page("start", "autotab", Ctl("label", caption: "Konto")) };

        /// <summary>
        /// Reads the TabBadge text of the root page inside tab i's NavigationPage; null when that
        /// tab has no badge.
        /// </summary>
        static string Badge(TabbedPage tabs, int i) => TabBadge.GetBadgeText(((NavigationPage)tabs.Children[i]).RootPage);

        [Fact]
        public void TabBadgesUseThePageNameAndTheGlobalBadgeForTabsThatOpenedABadgePage()
        {
            var answers = new Dictionary<string, string> { { "refreshbadges", "{\"badge\":\"5\",\"news\":\"2\",\"termine\":\"1\"}" } };
            var phone = Start(new[]
            {
                Page("start", "tab", Ctl("tab", caption: "News", action: "news"), Ctl("tab", caption: "Termine", action: "termine")),
                Page("news", "", Ctl("button", caption: "Info", action: "badgeinfo")), Page("termine", ""), Page("badgeinfo", "badgeinfo")
            }, answers: answers);
            var tabs = (TabbedPage)App.masterMainPage.Detail;
            // Each tab badge uses the count stored under its page name: "news" gives 2 and
            // "termine" gives 1.
            Assert.Equal("2", Badge(tabs, 0));
            Assert.Equal("1", Badge(tabs, 1));

            phone.Tap(phone.Find("button \"Info\""));
            phone.Run(() => App.masterMainPage.RefreshBadges(true));
            // Once the News tab has opened a page of type "badgeinfo", the refresh gives it the
            // global "badge" count 5, while Termine keeps its own 1.
            Assert.Equal("5", Badge(tabs, 0));
            Assert.Equal("1", Badge(tabs, 1));
        }

        [Fact]
        public void AccountTabsShowTheirIconAndTheirOwnBadge()
        {
            var answers = new Dictionary<string, string>
            {
                { "getaccounts", "[{\"id\":\"1\",\"caption\":\"Nord\",\"icon\":\"nord.png\"},{\"id\":\"2\",\"caption\":\"Süd\"}]" },
                { "refreshbadges", "{\"start1\":\"3\",\"start\":\"9\"}" }
            };
            var phone = Start(Accounts, answers: answers);
            phone.Run(() => App.masterMainPage.RefreshBadges(true));
            var tabs = (TabbedPage)App.masterMainPage.Detail;
            // An account without an icon gets "home-25.png".
            Assert.Equal(new[] { "nord.png", "home-25.png" }, tabs.Children.Select(c => ((FileImageSource)c.IconImageSource).File));
            // Account badges use "start" plus the account id: "start1" gives 3 for Nord, and with
            // no "start2" the Süd tab has no badge. The plain "start" value 9 goes to neither tab.
            Assert.Equal("3", Badge(tabs, 0));
            Assert.Null(Badge(tabs, 1));
        }

        [Fact]
        public void AutotabKeepsAccountsByModules()
        {
            var answers = new Dictionary<string, string> { { "getaccounts", "[{\"id\":\"1\",\"caption\":\"Nord\",\"modules\":\"NE\"},{\"id\":\"2\",\"caption\":\"Süd\",\"modules\":\"NT\"},{\"id\":\"3\",\"caption\":\"Ost\"}]" } };
            var phone = Start(Accounts, answers: answers);
            // With "autotab", Nord ("NE") is dropped, while Süd ("NT") and Ost (no modules) are
            // kept.
            Assert.Equal(new[] { "Süd", "Ost" }, ((TabbedPage)App.masterMainPage.Detail).Children.Select(c => c.Title));

            App.layout.pages[0].type = "autotabE";
            // Re-running the start command rebuilds the tabs after the page type changes to
            // "autotabE", which keeps Nord and Ost and drops Süd.
            phone.Run(() => App.masterMainPage.ExecuteCommand("", "start"));
            Assert.Equal(new[] { "Nord", "Ost" }, ((TabbedPage)App.masterMainPage.Detail).Children.Select(c => c.Title));
        }
    }
}
