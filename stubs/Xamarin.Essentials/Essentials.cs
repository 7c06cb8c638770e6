// Stand-in of Xamarin.Essentials' Android build (the phone's own services), with the members the app
// calls: Browser, Email and PhoneDialer start their intents through the Android stand-in; Geolocation
// gives the phone's position and Connectivity its connection, as the device sets them.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AUri = Android.Net.Uri;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
        // Hands permission answers to waiting Essentials requests; the calls here make none.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal static Task Start(Intent intent)
        {
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Platform.Start(new Intent(Intent.ActionView).SetData(AUri.Parse(uri.AbsoluteUri)));
    }

    public static class Email
    {
        // The app's only call passes an empty subject and body: the recipients alone go into the intent.
        public static Task ComposeAsync(string subject, string body, params string[] to) => Platform.Start(new Intent(Intent.ActionSendto).SetData(AUri.Parse("mailto:" + string.Join(",", to))));
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Platform.Start(new Intent(Intent.ActionDial).SetData(AUri.Parse("tel:" + number)));
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    public static class Geolocation
    {
        // The phone's position at once; while location is switched off, FeatureNotEnabledException.
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Application.Position is var (latitude, longitude, altitude)
            ? Task.FromResult(new Location { Latitude = latitude, Longitude = longitude, Altitude = altitude })
            : Task.FromException<Location>(new FeatureNotEnabledException("Location services are not enabled on device."));
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Application.Online ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class FeatureNotEnabledException(string message) : InvalidOperationException(message) { }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class PermissionException : UnauthorizedAccessException { }
}
