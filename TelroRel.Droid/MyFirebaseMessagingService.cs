/*
 * Firebase messaging service. On a new token it sends the token to the web service through
 * settoken and stores it in pushtoken.txt, the file InitToken falls back to. On a message it sets
 * the launcher badge from a "badge" data value and shows a local notification through
 * TelroRel.Alert. The title and body come from the data payload, or else from the notification
 * payload. Afterwards it refreshes the layout page's list if that page exists.
 */
using Android.App;
using Firebase.Messaging;
using Plugin.CurrentActivity;
using System;

namespace TelroRel.Droid 
{
    [Android.App.Service(Name = "TelroRel.Droid.MyFirebaseMessagingService", Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Common.CallWebservice("settoken&pushtoken=" + token);
            Common.Write("pushtoken.txt",token);
        }
        public override void OnMessageReceived(RemoteMessage message)
        {
            int badge = 0;
            if (message.Data.ContainsKey("badge"))
            {
                // Convert.ToInt32 throws on a non-numeric value; any value of zero or below clears
                // the badge to 0.
                badge = Convert.ToInt32(message.Data["badge"]);
                if (badge > 0)
                {
                    Plugin.Badge.CrossBadge.Current.SetBadge(badge);
                }
                else
                {
                    Plugin.Badge.CrossBadge.Current.SetBadge(0);
                }
            }
            // The data payload comes first. Its whole dictionary is passed on, so channel,
            // category, group, groupsummary and command reach the notification and its tap intent.
            if (message.Data.ContainsKey("title") && message.Data.ContainsKey("body") && !string.IsNullOrEmpty(message.Data["body"]))
            {
                new TelroRel().Alert(message.Data["title"], message.Data["body"], badge, message.Data);
            }
            else if (message.GetNotification() != null)
            {
                RemoteMessage.Notification notification = message.GetNotification();
            
                if (!string.IsNullOrEmpty(notification.Body))
                {
                    // Notification-payload messages carry no extra keys, so their tap intent has
                    // no "command" and is not routed as push data.
                    new TelroRel().Alert(notification.Title, notification.Body,badge);
                }
            }
            // RefreshListView runs whether or not a notification was shown.
            if (App.layoutPage != null) App.layoutPage.RefreshListView(true,false);
        }
    }
}
