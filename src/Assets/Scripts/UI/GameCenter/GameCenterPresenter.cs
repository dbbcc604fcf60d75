/*
 * Once a Google Play player connects, requests the achievement list. It then pairs the first
 * non-null model with the first load result and unlocks each Google Play achievement whose game
 * achievement becomes Available or Completed. Connect is called at the end of Initialize, after
 * the connected handler is subscribed, so that event is not missed.
 */
using System;
using UniRx;
using UnityEngine;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class GameCenterPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    private static readonly Logger logger = new Logger("GameCenterPresenter");

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Each connection replaces the achievement subscriptions of the previous one; the
        // SerialDisposable disposes the old set on assignment.
        var achievements = new SerialDisposable().AddTo(gameObject);
        GooglePlayPlayerConnected().Subscribe(_ =>
        {
            logger.Log("on player connected");

            GooglePlayManager.Instance.LoadAchievements();

            // Zip waits for both sides. Only the first load result after this connection is used,
            // and later loads are ignored.
            gameModel.TakeNotNullOne()
                .Zip(GooglePlayAchievementsLoad().TakeOne(), (model, result) => new
                {
                    model,
                    result
                })
                .Subscribe(args =>
                {
                    if (args.result.IsSucceeded)
                    {
                        logger.Log("loading succeeded");
                        
                        // The lambda returns a disposable for each achievement item, and that
                        // disposable holds its pending unlock subscription.
                        achievements.Disposable = args.model.AchievementInventory.Items
                            .ForEachReactive(b =>
                            {
                                // Items without a "google_play_achievement_id" in their user info
                                // have no Google Play counterpart and are skipped.
                                var achievementId = (string)b.ItemType.UserInfo.GetValueOrDefault("google_play_achievement_id", null);
                                if (achievementId == null)
                                    return Disposable.Empty;

                                var achievement = GooglePlayManager.Instance.GetAchievement(achievementId);
                                if (achievement != null)
                                {
                                    // Achievements already unlocked on Google Play are left alone.
                                    if (achievement.State == GPAchievementState.STATE_UNLOCKED)
                                        return Disposable.Empty;

                                    // Unlocks on the first Available or Completed state and then
                                    // completes, so each achievement is unlocked at most once per
                                    // connection.
                                    return b.CompleteState
                                        .TakeOne(x =>
                                            x == AchievementCompleteState.Available ||
                                            x == AchievementCompleteState.Completed)
                                        .Subscribe(__ =>
                                        {
                                            GooglePlayManager.Instance.UnlockAchievementById(achievementId);
                                        });
                                }
                                else
                                {
                                    logger.LogFormatLazy("achievement not found, id={0}", new object[] { achievementId });
                                    return Disposable.Empty;
                                }
                            });
                    }
                    else
                    {
                        // On failure, the response and message are logged, and no retry is made
                        // within this connection.
                        logger.LogFormatLazy("loading failed, code={0}, message={1}",
                            new object[] { args.result.Response, args.result.Message });
                    }
                });
        }).AddTo(gameObject);

        logger.Log("google play connect");
        GooglePlayConnection.Instance.Connect();
    }

    private static IObservable<Unit> GooglePlayPlayerConnected()
    {
        // Wraps the static connection event as an observable. The handler is removed when the
        // subscription is disposed.
        return Observable.FromEvent(
            h => GooglePlayConnection.ActionPlayerConnected += h,
            h => GooglePlayConnection.ActionPlayerConnected -= h
        );
    }

    private static IObservable<GooglePlayResult> GooglePlayAchievementsLoad()
    {
        // Wraps the static achievements-loaded event and passes the GooglePlayResult along as the
        // value.
        return Observable.FromEvent<Action<GooglePlayResult>, GooglePlayResult>(
            h => new Action<GooglePlayResult>(h),
            h => GooglePlayManager.ActionAchievementsLoaded += h,
            h => GooglePlayManager.ActionAchievementsLoaded -= h
        );
    }
}
