// Stand-in for Unity Analytics (Unity.Services.Analytics and the legacy UnityEngine.Analytics): custom events recorded in memory and logged.
using System.Collections.Generic;
using Unity.Services.Core;

namespace Unity.Services.Analytics {
    public interface IAnalyticsService {
        void CustomData(string eventName, IDictionary<string, object> eventParams);
    }

    public static class AnalyticsService {
        public static IAnalyticsService Instance { get; } = new Service();

        class Service : IAnalyticsService {
            public void CustomData(string eventName, IDictionary<string, object> eventParams) => ServicesTest.Record(eventName, eventParams, false);
        }
    }
}

namespace UnityEngine.Analytics {
    public enum AnalyticsResult { Ok }

    public static class Analytics {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            // Always Ok. Unity's legacy call can return other results, such as when analytics is
            // disabled or not initialised.
            ServicesTest.Record(customEventName, eventData, true);
            return AnalyticsResult.Ok;
        }
    }
}
