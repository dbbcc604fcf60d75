/*
 * Shows interstitial index 0 through the AdfurikunUtility on this GameObject, and logs a warning
 * when that ad closes or fails to display.
 */
using UnityEngine;

public class AdfurikunUtilityUser : MonoBehaviour
{
    public void ShowInterstitial()
    {
        var adu = this.gameObject.GetComponent<AdfurikunUtility>();
        adu.showIntersAd(adu.gameObject, 0);
    }

    private void AdfurikunIntersAdClose(int index)
    {
        Debug.LogWarning("AdfurikunIntersAdClose: " + index);
    }

    private void AdfurikunIntersAdNotDisplayed(int index)
    {
        Debug.LogWarning("AdfurikunIntersAdNotDisplayed: " + index);
    }
}
