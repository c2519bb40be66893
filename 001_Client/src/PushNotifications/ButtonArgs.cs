/*
 * Label text and user data for one notification button.
 */
using System.Collections.Generic;
// ReSharper disable once CheckNamespace

namespace Client.PushNotifications {
    public struct ButtonArgs {
        public string text;
        public Dictionary<string, string> userData;
    }
}
