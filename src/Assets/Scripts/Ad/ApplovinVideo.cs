/*
 * Implements IVideo over an AppLovin rewarded video. After init, and after each finish, it loads
 * the next video, retrying after five seconds on failure. Each finished result is passed to the
 * pending PlayAsync caller. PlayAsync aborts any older waiting caller with VideoAbortException and
 * returns false at once when no video is ready. In the editor, success is faked after three
 * seconds.
 */
using UnityEngine;
using UniRx;

public class ApplovinVideo : MonoBehaviour, IVideo {
    [SerializeField]
    private ApplovinCommon common;

    static UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("ApplovinVideo");

    private bool initialized;

    public bool IsValid
    {
        get 
        {
            if (!this.initialized)
            {
                return false;
            }

			return AppLovin.IsIncentInterstitialReady();
		}
    }

    private void Start()
    {
		this.common.InitializedAsObservable()
			.Subscribe(_ =>
			{
				logger.Log ("initialized");
					AppLovin.LoadRewardedInterstitial();
				this.initialized = true;
			})
			.AddTo(this);

		this.common.VideoFinishedAsObservable()
			.Subscribe(result =>
				{
					logger.Log("finished " + result);
					if (result)
					{
						AppLovin.LoadRewardedInterstitial();
					}
					else
					{
						Observable.Timer(System.TimeSpan.FromSeconds(5))
							.Subscribe(_ => AppLovin.LoadRewardedInterstitial())
							.AddTo(this);
					}

					// The reload is requested first, then the result goes to the waiting caller. A
					// true result comes from the hidden event.
					this.OnFinished(result);
				})
			.AddTo(this);
    }

    public IObservable<bool> PlayAsync()
    {
        if (Application.isEditor)
        {
            return Observable.Timer(System.TimeSpan.FromSeconds(3)).Select(_ => true);
        }
        
        return Observable.Defer(() =>
        {
            if (this.finished != null)
            {
                this.finished.OnError(new VideoAbortException());
                this.finished = null;
            }

            this.finished = new Subject<bool>();

            this.Play();
            // Play clears finished when nothing is ready, which turns this into an immediate
            // false.
            return this.finished ?? Observable.Return(false);
        });
    }

    private Subject<bool> finished;

    private void Play()
    {
        if (this.IsValid)
        {
            AppLovin.ShowRewardedInterstitial();
        }
        else
        {
            logger.Warning("not prepared");
            this.finished = null;
        }
    }

    /// <summary>
    /// Does nothing when no caller is waiting. Clearing the subject after completion lets the next
    /// PlayAsync start fresh.
    /// </summary>
    private void OnFinished(bool result)
    {
        if (this.finished == null)
        {
            return;
        }
        this.finished.OnNext(result);
        this.finished.OnCompleted();
        this.finished = null;
    }
}
