/*
 * Runs the event list screen. It shows and hides the view from footer and close clicks, and
 * fetches the server's event list each time the view opens. It then filters and classifies those
 * events against the local event inventory to build list rows. A row click leads to the tap sprint
 * start view or to reward claiming. Initialize creates the visibility state before calling
 * base.Initialize. OnLoaded wires every per-load subscription into one disposable and shares a
 * single fetch stream among the list, notification and click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ApiExtensions;
using BackEnd;
using UniRx;
using UnityEngine;
using Tuple = System.Tuple;

public class EventViewPresenter : GameModelPresenterBase
{
    const string HEADER_TITLE = "イベント";

    public EventView view;
    /// <summary>
    /// Created in Initialize before base.Initialize runs; the OnLoaded subscriptions read and write
    /// it, so it stays null when the view is unset.
    /// </summary>
    ReactiveProperty<bool> visible;

    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("EventViewPresenter");

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without a view, base.Initialize is skipped as well as the visibility setup.
        if (!view)
        {
            logger.Warning("view is null", this);
            return;
        }

        // Bound to the gameObject rather than to the per-load disposables, so visibility outlives
        // each OnLoaded subscription set.
        visible = new ReactiveProperty<bool>(false).AddTo(gameObject);

        visible.Subscribe(x =>
        {
            if (x) view.Show();
            else view.Hide();
        }).AddTo(gameObject);

        // The amount slot is blank until the diamond wallet emits in OnLoaded.
        view.SetHeader(string.Empty, HEADER_TITLE);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var disposables = new CompositeDisposable();

        model.MoneyInventory.DiamondWallet.Subscribe(amount =>
        {
            view.SetHeader(
                NumberFormatter.ToString(amount.Value),
                HEADER_TITLE);
        }).AddTo(disposables);

        // The Events footer button toggles the panel; any other footer button closes it, so it
        // never stays open behind another footer screen.
        MessageBroker.Default.Receive<FooterButtonClickMessage>().Subscribe(msg =>
        {
            if (msg.ButtonType == FooterButtonType.Events)
            {
                visible.Value = !visible.Value;
            }
            else
            {
                visible.Value = false;
            }
        }).AddTo(disposables);

        view.ObserveCloseClick().Subscribe(_ =>
        {
            visible.Value = false;
        }).AddTo(disposables);

        // Registered before the first subscriber of apiEventsStream, so on each opening the list
        // is cleared and shows the loading text before the fetch starts.
        visible.Subscribe(x =>
        {
            if (x)
            {
                logger.LogFormatLazy("clear events");

                view.SetList();
                view.SetListMessage(Localization.Get("event_view_loading"));
            }
        }).AddTo(disposables);

        // Each true fetches a token and then the events, and false maps to Never. Switch drops a
        // fetch still in flight from an earlier opening, so closing discards late results. Errors
        // are logged and swallowed, so a failed fetch emits nothing and the loading text stays.
        // Share lets the four subscribers below reuse one fetch.
        var apiEventsStream = visible
            .Select(x => x ? 
                model.User.FetchUserToken(false).ContinueWith(userToken =>
                    model
                        .EventApi
                        .FindAsyncParsed(userToken.UserId, userToken.Token)
                        .CatchIgnore((Exception e) =>
                        {
                            logger.ErrorFormatLazy("find events failure, exception={0}", e);
                        })) :
                Observable.Never<List<EventResult>>())
            .Switch()
            .Share();

        // 開催中のイベントがあるかを判定し、フッターのアイコンを更新する
        apiEventsStream
            .Subscribe(apiEvents =>
            {
                // Publishes every fetched list, including an empty one.
                MessageBroker.Default.Publish(new EventNotificationRequest(apiEvents));
            })
            .AddTo(disposables);

        // TapMonster.EventModel の IsSubmitted or IsCompleted のいずれかが変わったらリストも更新する
        var listUpdateTrigger = new BehaviorSubject<Unit>(Unit.Default).AddTo(disposables);
        // The BehaviorSubject starts with a value, so a new fetch renders at once. For each
        // inventory event model, IsSubmitted and IsCompleted changes are merged and pushed into
        // the trigger through Multicast and Connect, which causes a re-render.
        model.EventInventory.Items.ForEachReactive((eventModel) =>
        {
            var isSubmittedNotify = eventModel.IsSubmitted.AsUnitObservable();
            var isCompleteNotify = eventModel.IsCompleted.AsUnitObservable();
            return Observable.Merge(isSubmittedNotify, isCompleteNotify)
                .Multicast(listUpdateTrigger)
                .Connect();
        }).AddTo(disposables);

        // Re-renders the fetched list every time the trigger fires, so local submit or complete
        // changes update rows without refetching.
        apiEventsStream
            .SelectMany(apiEvents => listUpdateTrigger.Select(_ => apiEvents))
            .Subscribe(apiEvents =>
            {
                logger.LogFormatLazy("show events");

                var listModels = ToListModels(apiEvents, model.EventInventory);
                // An empty filter result shows the empty message with a cleared list instead of
                // leaving the old rows.
                if (listModels.Any())
                {
                    view.SetListMessage(string.Empty);
                    view.SetList(listModels.ToArray());
                }
                else
                {
                    view.SetListMessage(Localization.Get("event_view_empty"));
                    view.SetList();
                }
            }).AddTo(disposables);

        // One mutable instance is shared with the countdown subscription below, which rewrites
        // button_title and pushes it through ChangeStartModel.
        var startModel = new EventStartModel()
        {
            time = "time",
            info = Localization.Get("tap_dash_description"),
            button_title = Localization.Get("tap_dash_button")
        };

        // Pairs each row click with the most recent fetched list; Switch drops click subscriptions
        // tied to an older list.
        apiEventsStream
            .Select(apiEvents => view.ObserveClick().Select(listModel => Tuple.Create(apiEvents, listModel)))
            .Switch()
            .Subscribe(tuple =>
            {
                var listModel = tuple.Item2;
                // GetOrAddEvent creates local state for unseen ids. Unsubmitted events open the
                // start view, and submitted ones go to reward claiming.
                var eventModel = model.EventInventory.GetOrAddEvent(listModel.id);
                if (!eventModel.IsSubmitted.Value)
                {
                    view.ShowStartView(startModel);
                }
                else
                {
                    var apiEvents = tuple.Item1;
                    var apiEv = apiEvents.FirstOrDefault(x => x.EventId.ToString() == listModel.id);
                    // Added to the per-load disposables so that unloading cancels a pending or
                    // retrying reward request.
                    ApplyRewards(model, apiEv, eventModel).AddTo(disposables);
                }
            })
            .AddTo(disposables);

        view.ObserveReturnClick().Subscribe(_ =>
        {
            view.ReturnList();
        }).AddTo(disposables);

        // イベント開始/終了を通知するストリーム
        var eventStartTrigger = new Subject<Unit>().AddTo(disposables);
        var eventEndTrigger = new Subject<Unit>().AddTo(disposables);

        // タップ送客タップリプレイ挑戦用のイベント通知
        apiEventsStream
            .Select(apiEvents => view.ObserveClick()
                .Select(listModel => view.ObserveStartClick().Select(_ => Tuple.Create(apiEvents, listModel)))
                .Switch())
            .Switch()
            .Subscribe(tuple =>
            {
                var apiEvents = tuple.Item1;
                var listModel = tuple.Item2;
                var apiEv = apiEvents.FirstOrDefault(x => x.EventId.ToString() == listModel.id);
                // Starts only when no sprint is running, the row's event is in the fetched list
                // and it has a TapReceptionTime. Every other case falls through to the error log.
                if (!model.TapSprint.IsRunning && apiEv != null)
                {
                    if (apiEv.TapReceptionTime != null)
                    {
                        // The enemy comes from the first monster's id matched through
                        // event_monster_id. It falls back to enemy_slime when there are no
                        // monsters, no id or no match.
                        EnemyType enemyType = null;
                        if (apiEv.Monsters != null)
                        {
                            var monster = apiEv.Monsters.FirstOrDefault();
                            if (monster != null && monster.MonsterId != null)
                            {
                                var monsterId = monster.MonsterId.Value;
                                enemyType = GetEnemyTypeByEventMonsterId(monsterId, model.EnemyTypeContainer);
                            }
                        }
                        if (enemyType == null)
                        {
                            enemyType = model.EnemyTypeContainer.ItemsForIds["enemy_slime"];
                        }
                        logger.Log("tap sprint start");
                        // The countdown is triggered before TapSprint.Start, so it is already
                        // subscribed to TimeRemaining when the sprint begins. The sprint duration
                        // is TapReceptionTime in seconds.
                        view.LockToStartView(true);
                        eventStartTrigger.OnNext(Unit.Default);
                        model.TapSprint.Start(listModel.id, enemyType.Id, TimeSpan.FromSeconds(apiEv.TapReceptionTime.Value));
                        return;
                    }
                }
                // Also reached when the sprint is idle and the event exists but TapReceptionTime
                // is null.
                logger.ErrorFormatLazy(
                    "assertion error, isRunning={0}, apiEvent not null={1}",
                    model.TapSprint.IsRunning,
                    apiEv != null);
            })
            .AddTo(disposables);

        // タップ送客タップリプレイ挑戦終了イベントを受け、一覧に戻す
        MessageBroker.Default.Receive<TapSprintResultCompleteEvent>().Subscribe(_ =>
        {
            // Stops the countdown and unlocks the start view. SetValueAndForceNotify re-emits true
            // even when already visible, which clears the list and triggers a fresh fetch. The
            // view then returns to the list and a false vote under TAP_SPRINT_SUBMIT is published.
            eventEndTrigger.OnNext(Unit.Default);
            view.LockToStartView(false);
            visible.SetValueAndForceNotify(true);
            view.ReturnList();
            MessageBroker.Default.Publish(new CeasefireVote("TAP_SPRINT_SUBMIT", false));
        }).AddTo(disposables);

        MessageBroker.Default.Receive<TapSprintCompleteEvent>().Subscribe(_ =>
        {
            // Votes true when the sprint itself completes; the result-complete handler above later
            // votes false under the same key.
            MessageBroker.Default.Publish(new CeasefireVote("TAP_SPRINT_SUBMIT", true));
        }).AddTo(disposables);

        // 挑戦ボタンの残り時間
        Observable.Switch(eventStartTrigger.Select(_ =>
            model.TapSprint.TimeRemaining.Select(t => Tuple.Create(true, t))
        )).Merge(new[] {
            eventEndTrigger.Select(_ => Tuple.Create(false, TimeSpan.Zero))
        }).Subscribe(tuple =>
        {
            // Each start switches to that sprint's TimeRemaining, and each end emits (false, Zero)
            // to restore the localized title. For example, 12.4 s shows 残り12秒 and 12.6 s shows
            // 残り13秒, because F0 rounds.
            var started = tuple.Item1;
            var timeRemaining = tuple.Item2;
            if (started)
            {
                // Clamps to zero so the label never counts into negative seconds.
                if (timeRemaining < TimeSpan.Zero)
                {
                    timeRemaining = TimeSpan.Zero;
                }
                startModel.button_title = $"残り{timeRemaining.TotalSeconds:F0}秒";
                view.ChangeStartModel(startModel);
            }
            else
            {
                startModel.button_title = Localization.Get("tap_dash_button");
                view.ChangeStartModel(startModel);
            }
        }).AddTo(disposables);

        // リワード詳細表示
        view.ObserveClick().Select(listModel =>
        {
            // The reward info button refers to the last clicked row; each row click replaces the
            // inner subscription.
            return view.ObserveRewordInfoClick().Select(_ => listModel);
        }).Switch().Subscribe(listModel =>
        {
            // The row id must be numeric, because int.Parse throws on anything else.
            MessageBroker.Default.Publish(new EventRewardListDialogRequest(int.Parse(listModel.id)));
        }).AddTo(disposables);

        return StableCompositeDisposableReverse.Create(disposables);
    }

    /// <summary>
    /// イベントモデホから解決している<see cref="EnemyType"/>を取得
    /// </summary>
    /// <param name="monsterId">イベントモデホ内の<see cref="EnemyType"/>指定<see cref="int"/></param>
    /// <param name="enemyTypeContainer">取得先の<see cref="EnemyTypeContainer"/></param>
    /// <returns>該当する<see cref="EnemyType"/></returns>
    private static EnemyType GetEnemyTypeByEventMonsterId(int monsterId, EnemyTypeContainer enemyTypeContainer)
    {
        // Scans every enemy type and returns the first whose UserInfo event_monster_id equals
        // monsterId, or null when none match.
        foreach (var value in enemyTypeContainer.ItemsForIds.Values)
        {
            if (value.UserInfo.GetInt("event_monster_id") == monsterId)
            {
                return value;
            }
        }
        return null;
    }

    static List<EventListModel> ToListModels(List<EventResult> apiEvents, TapMonster.EventInventory eventInventory)
    {
        // As a side effect, creates local event state for every fetched event that has none yet.
        var tuples = apiEvents
            .Select(apiEv =>
            {
                var eventModel = eventInventory.GetOrAddEvent(apiEv.EventId.ToString());
                return Tuple.Create(apiEv, eventModel);
            })
            .Where(tuple =>
            {
                var apiEv = tuple.Item1;
                var eventModel = tuple.Item2;
                // Keeps only uncompleted TapMonster.EventModel entries. Submitted events stay
                // listed until RewardDeadlineTime, and unsubmitted ones until EndTime.
                if (eventModel.IsSubmitted.Value)
                {
                    // 結果待ち期間内
                    return
                        eventModel is TapMonster.EventModel &&
                        !eventModel.IsCompleted.Value &&
                        apiEv.CurrentTime < apiEv.RewardDeadlineTime;
                }
                else
                {
                    // 開催期間内
                    return
                        eventModel is TapMonster.EventModel &&
                        !eventModel.IsCompleted.Value &&
                        apiEv.CurrentTime < apiEv.EndTime;
                }
            });

        return tuples
            .Select(tuple =>
            {
                var apiEv = tuple.Item1;
                var eventModel = tuple.Item2;
                // The row id is the local ItemType.Id, which the click handlers match against
                // EventId.ToString().
                var listModel = new EventListModel
                {
                    id = eventModel.ItemType.Id,
                    name = apiEv.EventName,
                    info = GetInfoString(apiEv)
                };
                // Row state follows the timeline: disabled before StartTime, and enabled until
                // ScoreDeadlineTime only if not yet submitted. The next 10 minutes wait for
                // results if a score exists. After that, rewards can be claimed until
                // RewardDeadlineTime. For example, with a score deadline of 12:00, 12:05 is
                // waiting and 12:15 is the reward phase.
                if (apiEv.CurrentTime < apiEv.StartTime)
                {
                    // 開催前
                    listModel.Disable();
                }
                else if (apiEv.CurrentTime >= apiEv.StartTime)
                {
                    if (apiEv.CurrentTime < apiEv.ScoreDeadlineTime)
                    {
                        // 開催中
                        if (!eventModel.IsSubmitted.Value)
                        {
                            listModel.Enable();
                        }
                        else
                        {
                            listModel.Disable();
                        }
                    }
                    else if (apiEv.CurrentTime < apiEv.ScoreDeadlineTime + TimeSpan.FromMinutes(10))
                    {
                        if (eventModel.HasScore.Value)
                        {
                            // タップ送客タップリプレイではスコア送信締め切り後10分間結果発表のため集計期間がある
                            listModel.DisableWaitingForResult();
                        }
                        else
                        {
                            // スコアを出してないものは結果待ちが必要無いので無効
                            listModel.Disable();
                        }
                    }
                    else if (apiEv.CurrentTime < apiEv.RewardDeadlineTime)
                    {
                        // 報酬受取期間中
                        if (!eventModel.IsCompleted.Value && eventModel.HasScore.Value)
                        {
                            listModel.EnableCanReceiveRewards();
                        }
                        else
                        {
                            listModel.Disable();
                        }
                    }
                    else
                    {
                        // 終了済（開催中の一覧に表示させないため、ここはありえない処理だが）
                        listModel.Disable();
                    }
                }
                return listModel;
            })
            .ToList();
    }

    static string GetInfoString(EventResult apiEvent)
    {
        // Without both times there is nothing to format, so the info line is empty.
        if (apiEvent.StartTime == null || apiEvent.EndTime == null)
        {
            return string.Empty;
        }
        // Events that start and end on the same calendar day omit the end date. An event from 9:05
        // to 18:30 renders as month/day followed by 09:05〜18:30; otherwise the end's month/day
        // comes before its time. D02 pads hours and minutes to two digits.
        if (
            apiEvent.StartTime.Value.Year == apiEvent.EndTime.Value.Year &&
            apiEvent.StartTime.Value.Month == apiEvent.EndTime.Value.Month &&
            apiEvent.StartTime.Value.Day == apiEvent.EndTime.Value.Day)
        {
            return string.Format(
                "{0}/{1} {2:D02}:{3:D02}〜{4:D02}:{5:D02}",
                apiEvent.StartTime.Value.Month, apiEvent.StartTime.Value.Day,
                apiEvent.StartTime.Value.Hour, apiEvent.StartTime.Value.Minute,
                apiEvent.EndTime.Value.Hour, apiEvent.EndTime.Value.Minute);
        }
        return string.Format(
            "{0}/{1} {2:D02}:{3:D02}〜{4}/{5} {6:D02}:{7:D02}",
            apiEvent.StartTime.Value.Month, apiEvent.StartTime.Value.Day,
            apiEvent.StartTime.Value.Hour, apiEvent.StartTime.Value.Minute,
            apiEvent.EndTime.Value.Month, apiEvent.EndTime.Value.Day,
            apiEvent.EndTime.Value.Hour, apiEvent.EndTime.Value.Minute);
    }

    IDisposable ApplyRewards(GameModel model, EventResult apiEv, TapMonster.EventModel eventModel)
    {
        // Nothing is requested after the reward deadline or once the rewards have been taken.
        if (apiEv.CurrentTime >= apiEv.RewardDeadlineTime || eventModel.IsCompleted.Value)
        {
            return Disposable.Empty;
        }

        // Claiming needs the ranking rate to pick a reward tier, so a missing score or rate yields
        // an inert disposable.
        if (apiEv.EventId == null || apiEv.Score == null || apiEv.Score.RankingRate == null)
        {
            return Disposable.Empty;
        }

        // Fetches the reward table by the local event id and retries every 3 seconds after each
        // failure, with no retry limit.
        return model
            .EventApi.GetRewardsAsyncParsed(int.Parse(eventModel.ItemType.Id))
            .OnErrorRetry(
                (Exception e) =>
                {
                    logger.ErrorFormatLazy("get rewards failure (retry after 3 sec), exception={0}", e);
                },
                TimeSpan.FromSeconds(3))
            .Subscribe(rewardsForRanks =>
            {
                // Checked again because the event may have been completed while the request was
                // pending, for example after a second click; this prevents granting rewards twice.
                if (eventModel.IsCompleted.Value) return;
                // Picks the tier for the ranking rate and drops items that ToReward cannot turn
                // into a reward.
                var rewardsForRank = EventHelper.ForRank(rewardsForRanks, apiEv.Score.RankingRate.Value);
                var rewards = rewardsForRank.RewardItems
                    .Select(x => EventHelper.ToReward(x, model.GameServices))
                    .Where(x => x != null)
                    .ToList();
                foreach (var reward in rewards)
                {
                    reward.Apply();
                }
                // Marks the event completed and saves right after applying, so the grant persists.
                // The IsCompleted change also fires listUpdateTrigger, which drops the row from
                // the list.
                eventModel.IsCompleted.Value = true;
                model.SaveImmediate();

                var request = CreateRewardDialogRequest(apiEv, rewards);
                MessageBroker.Default.Publish(request);
            });
    }

    EventRewardDialogRequest CreateRewardDialogRequest(EventResult apiEvent, List<IReward> rewards)
    {
        int receivedDiamond;
        int receivedMana;
        string receivedEggSpriteName;
        int receivedEggCount;

        // Sums the applied rewards into diamond, mana and egg totals for the dialog.
        EventHelper.ParseRewards(
            rewards,
            out receivedDiamond,
            out receivedMana,
            out receivedEggSpriteName,
            out receivedEggCount);

        // Rank is -1 when the score has no ranking.
        return new EventRewardDialogRequest()
        {
            Rank = apiEvent.Score.Ranking ?? -1,
            Diamonds = receivedDiamond,
            Mana = receivedMana,
            EggSpriteName = receivedEggSpriteName,
            EggCount = receivedEggCount,
        };
    }
}
