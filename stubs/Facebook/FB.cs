// Stand-in for the social sign-in SDK (Facebook.Unity): FB.Init, IsInitialized, ActivateApp and
// LogPurchase. There is no social network here: Init succeeds at once and calls its callback, and
// nothing is sent anywhere.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp()
        {
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }
    }
}
