/*
 * Keeps one AppLovin interstitial loaded. It preloads after the shared init signal, preloads again
 * after each one is hidden, and retries five seconds after a failed load. Show displays an ad only
 * when one is ready and logs a warning otherwise.
 */
using UnityEngine;
using UniRx;

public class ApplovinInterstitial : MonoBehaviour {
    [SerializeField]
    private ApplovinCommon common;

    static UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("ApplovinInterstitial");

    /// <summary>
    /// Set only after the init signal arrives, so IsValid does not query the SDK before then.
    /// </summary>
    private bool initialized;

    public bool IsValid
    {
        get {
            if (!this.initialized)
            {
                return false;
            }

            return AppLovin.HasPreloadedInterstitial();
        }
    }

    private void Start() {
        this.common.InitializedAsObservable()
            .Subscribe(_ =>
            {
				logger.Log("initialized");
                AppLovin.PreloadInterstitial();
                this.initialized = true;
      		})
            .AddTo(this);

        this.common.InterstitialFinishedAsObservable()
            .Subscribe(result =>
                {
					logger.Log("finish " + result);
                    // A true result comes from the hidden event and false from a load failure, as
                    // mapped by ApplovinCommon.
                    if (result)
                    {
                        AppLovin.PreloadInterstitial();
                    }
                    else
                    {
                        // AddTo ties the delayed retry to this component, so it is dropped if the
                        // component is destroyed first.
                        Observable.Timer(System.TimeSpan.FromSeconds(5))
                            .Subscribe(_ => AppLovin.PreloadInterstitial())
                            .AddTo(this);
                    }
                })
            .AddTo(this);
    }

    public void Show()
    {
        if (this.IsValid)
        {
            AppLovin.ShowInterstitial();
        }
        else
        {
            logger.Warning("not prepared");
        }
    }
}
