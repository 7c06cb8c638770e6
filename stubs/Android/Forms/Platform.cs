// Stand-in of Xamarin.Forms' Android platform: Forms.Init, FormsAppCompatActivity, ToAndroid and the
// renderer bases, each keeping a native stand-in view (Android.Widget, Gms map, Material tab bars).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Tabs;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AApplication = Android.App.Application;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    /// <summary>
    /// Stands in for Xamarin.Forms' Android start-up, activity, colour conversion and renderer
    /// bases on top of the headless platform. A renderer is made only for an element whose type has
    /// an ExportRenderer, and only once the platform reports it shown. Xamarin.Forms instead builds
    /// a renderer for every element in the view tree.
    /// </summary>
    public static class Forms
    {
        static readonly Func<string> StatusBar = () => AApplication.Activities.LastOrDefault()?.Window.StatusBarColor is { A: > 0 } color ? "status " + color : "";

        static readonly ConditionalWeakTable<VisualElement, object> Renderers = new ConditionalWeakTable<VisualElement, object>();

        // Starts the headless platform on the phone's app storage and registers the app's renderers;
        // the header shows the status bar colour.
        public static void Init(Context activity, Bundle bundle)
        {
            HeadlessPlatform.Init(AApplication.FilesDir);
            Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!HeadlessPlatform.HeaderParts.Contains(StatusBar))
            {
                HeadlessPlatform.HeaderParts.Add(StatusBar);
                HeadlessPlatform.Current.Shown += Render;
            }
        }

        // An element on screen whose type has a renderer (ExportRenderer) gets one, made with the activity.
        static void Render(VisualElement element)
        {
            if (Renderers.TryGetValue(element, out _) || Internals.Registrar.Registered.GetHandlerTypeForObject(element) is not Type type)
                return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, AApplication.Activities.LastOrDefault() ?? AApplication.Context);
            Renderers.Add(element, renderer);
            renderer.SetElement(element);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        /// <summary>
        /// These are only stored and nothing reads them, unlike Xamarin.Forms, which inflates these
        /// layouts for the tabs and the toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
        /// <summary>
        /// Only hands the application to the headless platform, which starts it. Xamarin.Forms also
        /// builds the views of the main page here.
        /// </summary>
        protected void LoadApplication(Application application) => HeadlessPlatform.Current.Load(application);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) => new((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public class ElementChangedEventArgs<TElement>(TElement oldElement, TElement newElement) : EventArgs where TElement : Element
    {
        public TElement OldElement { get; } = oldElement;
        public TElement NewElement { get; } = newElement;
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement>(Context context) : ViewGroup(context), IVisualElementRenderer where TElement : VisualElement
    {
        public TElement Element { get; private set; }
        public ViewGroup ViewGroup => this;
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        // Renders element: OnElementChanged now, OnElementPropertyChanged on its changes.
        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            if ((Element = (TElement)element) != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
                HeadlessPlatform.RendererLines.AddOrUpdate(Element, Describe);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        // What the native view shows, for the screen.
        protected virtual string Describe() => "";
    }

    // Makes its native control (by create) when it first gets an element.
    public abstract class ViewRenderer<TView, TNativeView>(Context context, Func<Context, TNativeView> create = null) : VisualElementRenderer<TView>(context)
        where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => AddView(Control = control);

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // The control comes from the create factory given to the constructor, unlike
            // Xamarin.Forms, where each renderer sets its own native control in OnElementChanged.
            if (Control == null && e.NewElement != null && create != null)
                SetNativeControl(create(Context));
            base.OnElementChanged(e);
        }
    }

    public class ImageRenderer(Context context) : ViewRenderer<Image, ImageView>(context, c => new ImageView(c))
    {
        protected override string Describe() => Control?.ColorFilter is PorterDuffColorFilter tint ? "tinted " + tint.Color : "";
    }

    public class EditorRenderer(Context context) : ViewRenderer<Editor, EditText>(context, c => new EditText(c))
    {
        protected override string Describe() => Control == null ? "" : "min lines " + Control.MinLines
            + (Control.Background is GradientDrawable border ? ", border " + border.Stroke.Width + "px " + border.Stroke.Color + " radius " + border.CornerRadius : "")
            + (Control.Hint == null ? "" : ", hint \"" + Control.Hint + "\" in " + Control.HintTextColor);
    }

    // The tabs in a TabLayout, or at the bottom in a BottomNavigationView, inside a bar layout. A tap on
    // a tab selects it there; the screen shows the tab's badge.
    public class TabbedPageRenderer(Context context) : VisualElementRenderer<TabbedPage>(context), TabLayout.IOnTabSelectedListener
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || ChildCount > 0)
                return;
            var bar = new LinearLayout(Context);
            var tabs = new TabLayout(Context);
            var bottom = PlatformConfiguration.AndroidSpecific.TabbedPage.GetToolbarPlacement(e.NewElement) == ToolbarPlacement.Bottom ? new BottomNavigationView(Context) : null;
            for (int i = 0; i < e.NewElement.Children.Count; i++)
            {
                var tab = tabs.AddTab(tabs.NewTab());
                int id = tab.Position;
                tab.Text = e.NewElement.Children[i].Title;
                HeadlessPlatform.RendererTaps.AddOrUpdate(e.NewElement.Children[i], bottom == null ? () => tabs.SelectTab(tab) : () => { bottom.Select(id); Element.CurrentPage = Element.Children[id]; });
                HeadlessPlatform.RendererLines.AddOrUpdate(e.NewElement.Children[i], () => Describe(bottom == null ? tab.Badge : bottom.Badges.GetValueOrDefault(id)));
            }
            tabs.AddOnTabSelectedListener(this);
            var current = Math.Max(0, e.NewElement.Children.IndexOf(e.NewElement.CurrentPage));
            if (bottom == null)
                tabs.SelectTab(tabs.GetTabAt(current));
            else
                bottom.SelectedItemId = current;
            bar.AddView(bottom ?? (AView)tabs);
            AddView(bar);
        }

        static string Describe(Google.Android.Material.Badge.BadgeDrawable badge) => badge?.IsVisible == true ? " (" + badge.Text + " " + badge.BadgeTextColor + " on " + badge.BackgroundColor + ")" : "";

        public void OnTabSelected(TabLayout.Tab tab) => Element.CurrentPage = Element.Children[tab.Position];
        public void OnTabUnselected(TabLayout.Tab tab) { }
        public void OnTabReselected(TabLayout.Tab tab) { }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    // A marker for each pin, made anew when the pins change; a tap on a pin taps its marker's info window.
    public class MapRenderer(Context context) : ViewRenderer<Map, MapView>(context, c => new MapView(c))
    {
        protected GoogleMap NativeMap => Control?.Map;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            var first = Control == null;
            base.OnElementChanged(e);
            if (first && Control != null)
            {
                // OnMapReady runs at once, together with the control, whereas Xamarin.Forms.Maps
                // calls it only after the map has loaded asynchronously.
                OnMapReady(NativeMap);
                Element.Pins.CollectionChanged += (sender, args) => AddMarkers();
                AddMarkers();
            }
        }

        void AddMarkers()
        {
            // Every change to the pins clears the map and adds all markers again, unlike
            // Xamarin.Forms.Maps, which adds and removes only the changed pins.
            NativeMap.Clear();
            foreach (var pin in Element.Pins)
            {
                var marker = NativeMap.AddMarker(CreateMarker(pin));
                HeadlessPlatform.RendererTaps.AddOrUpdate(pin, () => NativeMap.TapInfoWindow(marker));
            }
        }

        protected override string Describe() => string.Join("\n", NativeMap.Markers.Select(m => "marker \"" + m.Title + "\" " + AApplication.Context.Resources.GetResourceEntryName(m.Icon.ResourceId)
            + ", info: " + (NativeMap.InfoWindowAdapter?.GetInfoContents(m) is ViewGroup info ? string.Join(" / ", Enumerable.Range(0, info.ChildCount).Select(i => (info.GetChildAt(i) as TextView)?.Text)) : m.Title + " / " + m.Snippet)));

        protected virtual void OnMapReady(GoogleMap map) { }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
