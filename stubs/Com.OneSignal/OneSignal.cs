/*
 * Stand-in for Com.OneSignal (a push service, so a plain stand-in). It keeps what the app sends
 * (tags, registration, location prompt) so it can be read back, and hands the app the
 * notification that opened it, when the host gives one.
 */
using System;
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public class OSNotificationPayload
    {
        /// <summary>Null for a notification sent without data.</summary>
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload = new OSNotificationPayload();
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification = new OSNotification();
    }
}

namespace Com.OneSignal
{
    using Com.OneSignal.Abstractions;

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        /// <summary>The additional data of the notification the user tapped to open the app, if any.</summary>
        public static Dictionary<string, object> OpenedWith;

        public string AppId { get; private set; }
        public bool Registered { get; private set; }
        public bool LocationPrompted { get; private set; }
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public Builder StartInit(string appId)
        {
            AppId = appId;
            return new Builder();
        }

        public void PromptLocation() => LocationPrompted = true;

        public void RegisterForPushNotifications() => Registered = true;

        public void SendTag(string key, string value)
        {
            Tags[key] = value;
            Console.WriteLine("ONESIGNAL TAG " + key + " = " + value);
        }

        public class Builder
        {
            NotificationOpened opened;

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                opened = handler;
                return this;
            }

            public void EndInit()
            {
                if (OpenedWith == null || opened == null) return;
                var result = new OSNotificationOpenedResult();
                if (OpenedWith.Count > 0) result.notification.payload.additionalData = new Dictionary<string, object>(OpenedWith);
                opened(result);
            }
        }
    }
}
