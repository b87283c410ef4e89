// Stand-in for Unity's AI, Analytics and CrashReportHandler types: navigation parts keep their values; analytics and crash reports send nothing.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour { }
    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving;
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    public enum StoreType { Soft, Premium }

    public static class AnalyticsEvent
    {
        /// <summary>
        /// Each of these always returns AnalyticsDisabled and ignores its arguments, while Unity's
        /// AnalyticsEvent reports whether the event was accepted.
        /// </summary>
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
        public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        public static void SetUserMetadata(string key, string value) { }
    }
}
