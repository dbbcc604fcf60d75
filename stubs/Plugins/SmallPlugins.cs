// Stand-in for small single-file plugins: UniClipboard, GoogleAnalyticsForApps, Bezier and AndroidVersion.
using UnityEngine;

/// <summary>The system clipboard: nothing reads it here.</summary>
public static class UniClipboard
{
    public static void SetText(string value) { }
}

/// <summary>No network: hits are not sent anywhere.</summary>
public class GoogleAnalyticsForApps
{
    public GoogleAnalyticsForApps(string trackingId, string appName, string appVersion, MonoBehaviour host) { }
    public void TrackAppview(string screen) { }
}

/// <summary>A cubic Bezier curve through p0 and p3 with control points p1 and p2.</summary>
public class Bezier
{
    readonly Vector3 p0, p1, p2, p3;
    public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) { this.p0 = p0; this.p1 = p1; this.p2 = p2; this.p3 = p3; }

    /// <summary>The point at t (0 = p0, 1 = p3); t is clamped to [0, 1].</summary>
    public Vector3 GetPointAtTime(float t)
    {
        t = t < 0 ? 0 : t > 1 ? 1 : t;
        float u = 1 - t;
        return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
    }
}

/// <summary>The app's package version; there is no Android package here, so it is version "1.0", code 1.</summary>
public static class AndroidVersion
{
    public static void GetVersion(out string versionName, out int versionCode) { versionName = "1.0"; versionCode = GetVersionCode(); }
    public static int GetVersionCode() { return 1; }
}
