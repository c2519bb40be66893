/*
 * Runs Firebase's asynchronous dependency check and records in a static flag whether Firebase can
 * be used.
 */
using Firebase.Analytics;
using Firebase;

namespace Firebase
{
    public static class FirebaseInitializer
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            if (Initialized)
                return;

            FirebaseApp
                .CheckAndFixDependenciesAsync().ContinueWith(task =>
                {
                    // Stays false until the check completes, and afterwards unless the
                    // dependencies report Available.
                    Initialized = task.Result == DependencyStatus.Available;
                });
        }
    }
}
