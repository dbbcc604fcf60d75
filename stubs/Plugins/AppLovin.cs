// Stand-in for the AppLovin SDK's static AppLovin class: no ad network, so no ad is ever loaded or shown.
public static class AppLovin
{
    public static void SetSdkKey(string key) { }
    public static void InitializeSdk() { }
    /// <summary>
    /// No message is ever sent to it.
    /// </summary>
    public static void SetUnityAdListener(string gameObjectName) { }
    public static void PreloadInterstitial() { }
    public static bool HasPreloadedInterstitial() { return false; }
    public static void ShowInterstitial() { }
    public static void LoadRewardedInterstitial() { }
    public static bool IsIncentInterstitialReady() { return false; }
    public static void ShowRewardedInterstitial() { }
}
