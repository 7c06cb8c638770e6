// Stand-in of Firebase (Firebase, Firebase.Messaging, Firebase.Installations), Google Play services
// (Android.Gms.Tasks, Android.Gms.Maps, Android.Gms.Maps.Model) and Material (Google.Android.Material.Tabs,
// .BottomNavigation, .Badge): the push token the device hands out, messages it delivers to the app's
// service, a map that keeps its markers, tab bars that tell their listeners of taps and keep badges.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Views;

namespace Firebase
{
    public class FirebaseApp
    {
        static FirebaseApp app;
        public static FirebaseApp InitializeApp(Context context) => app ??= new FirebaseApp();
    }
}

namespace Firebase.Installations
{
    public class InstallationTokenResult { }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; internal set; } = new FirebaseMessaging();
        // The registration token the device handed out; null until it does.
        public string Token { get; set; }
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(Token == null ? null : new Java.Lang.String(Token));
    }

    // The device delivers new tokens and messages to the app's subclass (the MESSAGING_EVENT service).
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage(IDictionary<string, string> data, RemoteMessage.Notification notification = null)
    {
        public IDictionary<string, string> Data { get; } = data;
        public Notification GetNotification() => notification;

        public record Notification(string Title, string Body);
    }
}

namespace Android.Gms.Tasks
{
    // A finished task with its result, or, without one, a task still running.
    public class Task
    {
        readonly Java.Lang.Object result;
        internal Task(Java.Lang.Object result) => this.result = result;
        /// <summary>
        /// While the task has no result this throws InvalidOperationException, whereas a Play
        /// services Task that is not yet complete throws IllegalStateException.
        /// </summary>
        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => result ?? throw new InvalidOperationException("Task is not yet complete");
    }
}

namespace Android.Gms.Maps
{
    public class MapView(Context context) : View(context)
    {
        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class GoogleMap
    {
        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs(Marker marker) : EventArgs
        {
            public Marker Marker { get; } = marker;
        }

        public List<Marker> Markers { get; } = new List<Marker>();
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public void Clear() => Markers.Clear();
        // The user taps the info window of marker.
        public void TapInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            Markers.Add(new Marker(options.Position, options.Title, options.Snippet, options.Icon));
            return Markers.Last();
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public record LatLng(double Latitude, double Longitude);

    public record BitmapDescriptor(int ResourceId);

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public record Marker(LatLng Position, string Title, string Snippet, BitmapDescriptor Icon);

    public class MarkerOptions
    {
        public LatLng Position;
        public string Title, Snippet;
        public BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng position) => Set(() => Position = position);
        public MarkerOptions SetTitle(string title) => Set(() => Title = title);
        public MarkerOptions SetSnippet(string snippet) => Set(() => Snippet = snippet);
        public MarkerOptions SetIcon(BitmapDescriptor icon) => Set(() => Icon = icon);

        MarkerOptions Set(Action set)
        {
            set();
            return this;
        }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout(Context context) : ViewGroup(context)
    {
        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }

        public class Tab
        {
            public int Position { get; internal set; }
            public string Text { get; set; }
            public Badge.BadgeDrawable Badge { get; private set; }
            public Badge.BadgeDrawable OrCreateBadge => Badge ??= new Badge.BadgeDrawable();
            public void RemoveBadge() => Badge = null;
        }

        readonly List<IOnTabSelectedListener> listeners = new List<IOnTabSelectedListener>();
        public List<Tab> Tabs { get; } = new List<Tab>();
        public Tab SelectedTab { get; private set; }
        public Tab NewTab() => new Tab();
        public Tab GetTabAt(int index) => Tabs[index];

        /// <summary>
        /// The first tab added is not selected here, whereas Material's TabLayout selects the first
        /// tab added to an empty layout and tells the listeners of it.
        /// </summary>
        public Tab AddTab(Tab tab)
        {
            tab.Position = Tabs.Count;
            Tabs.Add(tab);
            return tab;
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => listeners.Add(listener);

        // A tap on tab: the listeners hear of the change, or of a reselect.
        public void SelectTab(Tab tab)
        {
            // Each listener hears the unselect and then the select before the next listener hears
            // either, and SelectedTab already holds the new tab during both calls. Material's
            // TabLayout tells every listener of the unselect before any listener of the select.
            var old = SelectedTab;
            SelectedTab = tab;
            foreach (var listener in listeners.ToList())
            {
                if (old == tab)
                    listener.OnTabReselected(tab);
                if (old != tab && old != null)
                    listener.OnTabUnselected(old);
                if (old != tab)
                    listener.OnTabSelected(tab);
            }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView(Context context) : ViewGroup(context)
    {
        public interface IOnNavigationItemReselectedListener
        {
            void OnNavigationItemReselected(IMenuItem item);
        }

        record Item(int ItemId) : IMenuItem;

        IOnNavigationItemReselectedListener reselected;
        public int SelectedItemId { get; set; }
        // The badges on the items, by item id.
        public Dictionary<int, Badge.BadgeDrawable> Badges { get; } = new Dictionary<int, Badge.BadgeDrawable>();
        public Badge.BadgeDrawable GetOrCreateBadge(int menuItemId) => Badges.TryGetValue(menuItemId, out var badge) ? badge : Badges[menuItemId] = new Badge.BadgeDrawable();
        public void RemoveBadge(int menuItemId) => Badges.Remove(menuItemId);
        public void SetOnNavigationItemReselectedListener(IOnNavigationItemReselectedListener listener) => reselected = listener;

        // A tap on item id: a reselect when it is the selected one already.
        public void Select(int id)
        {
            if (id == SelectedItemId)
                reselected?.OnNavigationItemReselected(new Item(id));
            SelectedItemId = id;
        }
    }
}

namespace Google.Android.Material.Badge
{
    // A badge on a tab or a navigation item: its text and colours, shown while visible.
    public class BadgeDrawable
    {
        public string Text { get; set; }
        public global::Android.Graphics.Color BackgroundColor { get; set; }
        public global::Android.Graphics.Color BadgeTextColor { get; set; }
        public bool IsVisible { get; private set; } = true;
        public void SetVisible(bool visible) => IsVisible = visible;
    }
}
