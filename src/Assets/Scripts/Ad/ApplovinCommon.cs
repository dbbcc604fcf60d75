/*
 * Starts the AppLovin SDK once the network is reachable (this is skipped in the editor) and turns
 * the SDK's event strings into observable streams that other ad components subscribe to.
 * Initialization is replayed to late subscribers. The interstitial and video result streams are
 * created only when first requested, so results that arrive before anyone asked for them are
 * dropped.
 */
using UnityEngine;
using System.Collections;
using UniRx;

public class ApplovinCommon : MonoBehaviour {
    /// <summary>
    /// A buffer size of one means a component that subscribes after initialization still receives
    /// the signal.
    /// </summary>
    private ReplaySubject<Unit> initialized = new ReplaySubject<Unit>(1);
    private Subject<bool> insterstitialFinished;
    private Subject<bool> videoFinished;

    static UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("ApplovinCommon");

    IEnumerator Start() {
        if (Application.isEditor) {
            yield break;
        }

		// Polls once per frame until some network is reachable.
		while (Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		logger.Log ("Reachability: " + Application.internetReachability);

        try {
            AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
			AppLovin.InitializeSdk();
			// The listener is identified by this GameObject's name, so that name must identify the
			// object that receives the events.
			AppLovin.SetUnityAdListener(this.gameObject.name);

			this.OnInitialized();
		} catch {
			logger.Error ("Initialize Failed");
		}
    }

    private void onAppLovinEventReceived(string ev) {
		// Events are matched by substring. Both this chain and the rewarded chain below are
		// checked for every event, and at most one branch fires in each chain.
		if (ev.Contains ("DISPLAYEDINTER")) {
			logger.Log ("DISPLAYEDINTER");
		} else if (ev.Contains ("HIDDENINTER")) {
			logger.Log ("HIDDENINTER");
			this.OnInterstitialFinished(true);
		} else if (ev.Contains ("LOADINTERFAILED")) {
			logger.Log ("LOADINTERFAILED");
			this.OnInterstitialFinished(false);
		} else if (ev.Contains ("VIDEOBEGAN")) {
			logger.Log ("VIDEOBEGAN");
		} else if (ev.Contains ("VIDEOSTOPPED")) {
			logger.Log ("VIDEOSTOPPED");
		}
		
		// Incentivized Ad Events (doesn't check video watched)
		if (ev.Contains ("REWARDAPPROVEDINFO")) {
			// The event carries pipe-separated fields. For example, "REWARDAPPROVEDINFO|10|coins"
			// yields amount 10 and currency "coins"; a non-numeric amount makes double.Parse
			// throw.
			string[] splitString = ev.Split ('|');
			double amount = double.Parse (splitString [1]);
			string currencyName = splitString [2];
			logger.LogFormat ("REWARDAPPROVEDINFO amount:{0} currencyName:{1}", amount, currencyName);
		} else if (ev.Contains ("LOADEDREWARDED")) {
			logger.Log ("LOADEDREWARDED");
		} else if (ev.Contains ("LOADREWARDEDFAILED")) {
			logger.Log ("LOADREWARDEDFAILED");
			this.OnVideoFinished(false);
		} else if (ev.Contains ("HIDDENREWARDED")) {
			logger.Log ("HIDDENREWARDED");
			this.OnVideoFinished(true);
		}
    }

    private void OnInitialized()
    {
        if (this.initialized != null)
        {
            this.initialized.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Results are emitted only if InterstitialFinishedAsObservable has already created the
    /// subject.
    /// </summary>
    private void OnInterstitialFinished(bool result)
    {
        if (this.insterstitialFinished != null)
        {
            this.insterstitialFinished.OnNext(result);
        }
    }

    private void OnVideoFinished(bool result)
    {
        if (this.videoFinished != null)
        {
            this.videoFinished.OnNext(result);
        }
    }

    public IObservable<Unit> InitializedAsObservable()
    {
        return this.initialized;
    }

    public IObservable<bool> InterstitialFinishedAsObservable()
    {
        return this.insterstitialFinished ?? (this.insterstitialFinished = new Subject<bool>());
    }

    public IObservable<bool> VideoFinishedAsObservable()
    {
        return this.videoFinished ?? (this.videoFinished = new Subject<bool>());
    }
}
