// Stand-in for Unity Services Core: initialisation recorded in memory (state and environment) and logged.
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core {
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class InitializationOptions {
        internal string EnvironmentName;
    }

    public static class UnityServices {
        public static ServicesInitializationState State => ServicesTest.State;

        /// <summary>
        /// Finishes synchronously and goes straight to Initialized. The real call runs
        /// asynchronously, passes through Initializing and can fail.
        /// </summary>
        public static Task InitializeAsync(InitializationOptions options = null) {
            ServicesTest.State = ServicesInitializationState.Initialized;
            ServicesTest.EnvironmentName = options?.EnvironmentName;
            Debug.Log("Unity Services initialised (environment: " + (ServicesTest.EnvironmentName ?? "default") + ")");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments {
    public static class EnvironmentsOptionsExtensions {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName) {
            self.EnvironmentName = environmentName;
            return self;
        }
    }
}
