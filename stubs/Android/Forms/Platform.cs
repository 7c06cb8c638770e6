// Stand-in of Xamarin.Forms' Android platform: Forms.Init, FormsAppCompatActivity, ToAndroid and the
// renderer bases, each keeping a native stand-in view (Android.Widget, Gms map, Material tab bars).
using System;
using System.ComponentModel;
using System.Linq;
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
    public static class Forms
    {
        static readonly Func<string> StatusBar = () => AApplication.Activities.LastOrDefault()?.Window.StatusBarColor is { A: > 0 } color ? "status " + color : "";

        // Starts the headless platform on the phone's app storage; the header shows the status bar colour.
        public static void Init(Context activity, Bundle bundle)
        {
            HeadlessPlatform.Init(AApplication.FilesDir);
            if (!HeadlessPlatform.HeaderParts.Contains(StatusBar))
                HeadlessPlatform.HeaderParts.Add(StatusBar);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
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

    public abstract class VisualElementRenderer<TElement>(Context context) : ViewGroup(context) where TElement : VisualElement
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
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }
    }

    // Makes its native control (by create) when it first gets an element.
    public abstract class ViewRenderer<TView, TNativeView>(Context context, Func<Context, TNativeView> create = null) : VisualElementRenderer<TView>(context)
        where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => AddView(Control = control);

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null && create != null)
                SetNativeControl(create(Context));
            base.OnElementChanged(e);
        }
    }

    public class ImageRenderer(Context context) : ViewRenderer<Image, ImageView>(context, c => new ImageView(c)) { }

    public class EditorRenderer(Context context) : ViewRenderer<Editor, EditText>(context, c => new EditText(c)) { }

    // The tabs in a TabLayout, or at the bottom in a BottomNavigationView, inside a bar layout.
    public class TabbedPageRenderer(Context context) : VisualElementRenderer<TabbedPage>(context), TabLayout.IOnTabSelectedListener
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || ChildCount > 0)
                return;
            var bar = new LinearLayout(Context);
            var tabs = new TabLayout(Context);
            foreach (var page in e.NewElement.Children)
                tabs.AddTab(tabs.NewTab()).Text = page.Title;
            tabs.AddOnTabSelectedListener(this);
            var bottom = PlatformConfiguration.AndroidSpecific.TabbedPage.GetToolbarPlacement(e.NewElement) == ToolbarPlacement.Bottom;
            bar.AddView(bottom ? new BottomNavigationView(Context) : tabs);
            AddView(bar);
        }

        public void OnTabSelected(TabLayout.Tab tab) => Element.CurrentPage = Element.Children[tab.Position];
        public void OnTabUnselected(TabLayout.Tab tab) { }
        public void OnTabReselected(TabLayout.Tab tab) { }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer(Context context) : ViewRenderer<Map, MapView>(context, c => new MapView(c))
    {
        protected GoogleMap NativeMap => Control?.Map;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            var first = Control == null;
            base.OnElementChanged(e);
            if (first && Control != null)
                OnMapReady(NativeMap);
        }

        // The map is ready: a marker for each pin.
        protected virtual void OnMapReady(GoogleMap map) => Element.Pins.ToList().ForEach(pin => map.AddMarker(CreateMarker(pin)));

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
