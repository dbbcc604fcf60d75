// Stand-in for the Adfurikun ad SDK (AdfurikunMovieRewardUtility, AdfurikunUtility): no ad network, so no ad is ever ready.
using UnityEngine;

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
    /// <summary>The status codes that the SDK sends to the source object's MovieRewardCallback.</summary>
    public enum ADF_MovieStatus { ADF_NOT_PREPARED, ADF_PREPR_SUCCESS, ADF_START_PLAYING, ADF_FINISHED_PLAYING, ADF_FAILED_PLAYING, ADF_AD_CLOSE }

    /// <summary>
    /// The object is ignored, so it never gets a MovieRewardCallback.
    /// </summary>
    public void setMovieRewardSrcObject(GameObject obj) { }
    public bool isPreparedMovieReward() { return false; }
    /// <summary>Nothing is prepared, so nothing plays.</summary>
    public void playMovieReward() { }
}

public class AdfurikunUtility : MonoBehaviour
{
    /// <summary>No interstitial is loaded, so nothing is shown.</summary>
    public void showIntersAd(GameObject source, int index) { }
}

public static class AdfurikunExtensions
{
    /// <summary>Whether an Adfurikun ad popup is on screen: the stand-in never shows one.</summary>
    public static bool AdfurikunPopupExists() { return false; }
}
