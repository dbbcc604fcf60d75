/*
 * Adapts a rewarded-movie component to IVideo, so a caller gets one observable result for each
 * play. PlayAsync is deferred, so each subscription starts its own play. A play first aborts any
 * caller still waiting by sending it VideoAbortException, then creates a new subject and asks the
 * component to play. MovieRewardCallback receives the component's status codes. Finished emits
 * true and failed emits false, then the subject completes and is cleared. In the editor no ad
 * runs, and success is reported after three seconds.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using UniRx.Triggers;

public class AdfurikunMovieRewardUtilityUser : MonoBehaviour, IVideo
{
    [SerializeField]
    private AdfurikunMovieRewardUtility adfurikun;

    public bool IsValid
    {
        get { return this.adfurikun.isPreparedMovieReward(); }
    }

    private void Start()
    {
        // Registers this GameObject with the movie component as the object that its status
        // callbacks are delivered to.
        this.adfurikun.setMovieRewardSrcObject(this.gameObject);
    }

    public IObservable<bool> PlayAsync()
    {
        if (Application.isEditor)
        {
            return Observable.Timer(System.TimeSpan.FromSeconds(3)).Select(_ => true);
        }

        return Observable.Defer(() =>
        {
            if (this.subject != null)
            {
                this.subject.OnError(new VideoAbortException());
                this.subject = null;
            }

            this.subject = new Subject<bool>();

            this.Play();
            // Play clears the subject when no movie is prepared, so the caller gets false at once
            // instead of waiting forever.
            return this.subject ?? Observable.Return(false);
        });
    }

    /// <summary>
    /// Holds the result for the single pending play, and is null whenever no caller is waiting.
    /// </summary>
    private Subject<bool> subject;

    private void Play()
    {
        if (this.IsValid)
        {
            this.adfurikun.playMovieReward();
        }
        else
        {
            Debug.LogWarning("AdfurikunMovieRewardUtility: not prepared movie");
            this.subject = null;
        }
    }

    private void MovieRewardCallback(ArrayList arr)
    {
        // The status code is the first element of the list; only the finished and failed codes
        // affect the pending caller.
        int num = (int)arr[0];
        switch (num)
        {
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_NOT_PREPARED:
            Debug.LogWarning ("AdfurikunMovieRewardUtility: NotPrepared");
            break;
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_PREPR_SUCCESS:
            Debug.LogWarning("AdfurikunMovieRewardUtility: PrepareSuccess");
            break;
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_START_PLAYING:
            Debug.LogWarning("AdfurikunMovieRewardUtility: StartPlaying");
            break;
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_FINISHED_PLAYING:
            Debug.LogWarning("AdfurikunMovieRewardUtility: FinishedPlaying");

            if (this.subject != null)
            {
                this.subject.OnNext(true);
                this.subject.OnCompleted();
                // Clearing the subject after completion keeps later callbacks from reaching a
                // subject that has already completed.
                this.subject = null;
            }
            break;
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_FAILED_PLAYING:
            Debug.LogWarning("AdfurikunMovieRewardUtility: FailedPlaying");

            if (this.subject != null)
            {
                this.subject.OnNext(false);
                this.subject.OnCompleted();
                this.subject = null;
            }
            break;
        case (int)AdfurikunMovieRewardUtility.ADF_MovieStatus.ADF_AD_CLOSE:
            Debug.LogWarning("AdfurikunMovieRewardUtility: AdClose");
            break;
        default:
            break;
        }
    }
}
