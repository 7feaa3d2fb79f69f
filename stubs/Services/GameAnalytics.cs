// Stand-in for the analytics SDK (GameAnalyticsSDK): every event is written to the log and kept in GameAnalytics.Events.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Source }
    public enum GAErrorSeverity { Info, Warning, Error }

    public static class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();
        public static string CustomId { get; private set; }

        static void Add(string e)
        {
            // Events only go to this list and the log, and the list grows for the whole run; the
            // real SDK sends them to its service.
            Events.Add(e);
            Debug.Log("GameAnalytics [" + CustomId + "]: " + e);
        }

        static string N(float v) => v.ToString(CultureInfo.InvariantCulture);

        public static void SetCustomId(string customId) { CustomId = customId; Debug.Log("GameAnalytics: custom id " + customId); }
        public static void NewDesignEvent(string eventName) => Add("design " + eventName);
        public static void NewDesignEvent(string eventName, float eventValue) => Add("design " + eventName + " " + N(eventValue));
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Add("resource " + flowType + " " + currency + " " + N(amount) + " " + itemType + " " + itemId);
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) =>
            Add("business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType + (string.IsNullOrEmpty(receipt) || string.IsNullOrEmpty(signature) ? " unsigned" : " signed"));
        public static void NewErrorEvent(GAErrorSeverity severity, string message) => Add("error " + severity + " " + message);
    }
}
