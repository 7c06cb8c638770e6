/*
 * Android map renderer for CustomMap. It draws each CustomPin with a marker icon chosen by the
 * pin's farbe value and builds its own info-window content. OnElementChanged takes the pin list
 * from the forms map. Once Google Maps reports the native map ready, OnMapReady registers this
 * renderer as the info window adapter and subscribes to info window taps. A tap is matched back to
 * a pin by exact coordinates, and that pin's InvokeInfoWindow runs.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Widget;
using TelroRel;
using TelroRel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace TelroRel.Droid
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Pin list copied from the forms map each time a new element is attached.
        /// </summary>
        List<CustomPin> customPins;
        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var formsMap = (CustomMap)e.NewElement;
                customPins = formsMap.CustomPins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            // With the adapter set, Google Maps asks GetInfoWindow first and falls back to
            // GetInfoContents when that returns null.
            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.InfoWindowClick += OnInfoWindowClick;
        }

        /// <summary>
        /// A tap on a marker's info window runs the action of the pin at its position.
        /// </summary>
        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // Latitude and longitude must be exactly equal as doubles. When several pins share a
            // position, the first in the list wins. A null list or no match leaves pin null, and
            // nothing is invoked.
            var pin = ((CustomMap)Element).CustomPins?.FirstOrDefault(p => p.Position.Latitude == e.Marker.Position.Latitude && p.Position.Longitude == e.Marker.Position.Longitude);
            pin?.InvokeInfoWindow();
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            // The cast result is used without a null check, so every pin passed in is expected to
            // be a CustomPin.
            CustomPin c = pin as CustomPin;
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            // Icon choice: "rot" gives pinrot, "pink" gives pinpink, and any other value,
            // including null, gives pingruen.
            if (c.farbe=="rot") {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pinrot));
            }
            else if (c.farbe=="pink") {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pinpink));
            }
            else {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pingruen));
            }
            return marker;
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            // Builds a vertical layout with the marker title in bold above the snippet, which
            // holds the pin address set in CreateMarker.
            var infoWindow = new LinearLayout(Android.App.Application.Context) { Orientation = Orientation.Vertical };
            var infoTitle = new TextView(Android.App.Application.Context);
            infoTitle.SetText(marker.Title, TextView.BufferType.Normal);

            infoTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);

            infoWindow.AddView(infoTitle);
            var infotxt = new TextView(Android.App.Application.Context);
            infotxt.SetText(marker.Snippet, TextView.BufferType.Normal);
            infoWindow.AddView(infotxt);

            return infoWindow;
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            // Null keeps the default info window frame and lets GetInfoContents supply only the
            // inner views.
            return null;
        }
    }
}
