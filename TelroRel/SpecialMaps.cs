/*
 * Wraps a map that keeps its own list of custom pins next to the map's Pins, and parses "lat/long"
 * strings into positions. Init must run before AddPin, since Init creates CustomPins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelroRel
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public List<CustomPin> CustomPins { get; set; }

        public void Init(Xamarin.Forms.Maps.Position mitte, int km)
        {
            CustomPins = new List<CustomPin>();
            MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(mitte, Xamarin.Forms.Maps.Distance.FromKilometers(km)));
        }

        public void AddPin(CustomPin pin)
        {
            if (pin != null)
            {
                CustomPins.Add(pin);
            }
            if (pin != null)
            {
                Pins.Add(pin);
            }
        }

        public static Xamarin.Forms.Maps.Position GetLocation(string geopos)
        {
            // Commas become dots before splitting on '/', so "48,1/11,5" gives latitude 48.1 and
            // longitude 11.5. A value without '/' throws when dat[1] is read.
            var dat = geopos.Replace(",",".").Split('/');
            var latitude = double.Parse(dat[0], CultureInfo.InvariantCulture.NumberFormat);
            var longitude = double.Parse(dat[1], CultureInfo.InvariantCulture.NumberFormat);

            return new Xamarin.Forms.Maps.Position(latitude, longitude);
        }
    }

    public class CustomPin : Xamarin.Forms.Maps.Pin
    {
        public string farbe { get; set; }


        public event Action<object> CustomInfoWindowClicked;
        /// <summary>
        /// Raises CustomInfoWindowClicked with this pin; does nothing when there are no
        /// subscribers.
        /// </summary>
        public void InvokeInfoWindow()
        {
            CustomInfoWindowClicked?.Invoke(this);
        }
    }
}
