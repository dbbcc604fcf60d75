/*
 * Outside the editor, sends one app-view hit named "Initialize" through GoogleAnalyticsForApps,
 * tagged with the app name "tapmon" and a version string.
 */
using UniRx;
using UnityEngine;

public class GoogleAnalyticsPresenter : PresenterBase
{
    const string IOS_ID = "YOUR_IOS_TRACKING_ID";
    const string ANDROID_ID = "YOUR_ANDROID_TRACKING_ID";

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize()
    {
    }

    protected override void Initialize()
    {
        if (Application.isEditor)
            return;

        var version = GetVersionString();
        if (version == null)
            return;

        var tracker = new GoogleAnalyticsForApps(ANDROID_ID, "tapmon", version, this);
        if (tracker != null)
        {
            tracker.TrackAppview("Initialize");
        }
    }

    /// <summary>
    /// Builds the string from the Android version name and code. For example, name "1.2" and code
    /// 12 give "1.2 (12)".
    /// </summary>
    static string GetVersionString()
    {
        string name;
        int code;
        AndroidVersion.GetVersion(out name, out code);

        return string.Format("{0} ({1})", name, code);
    }
}
