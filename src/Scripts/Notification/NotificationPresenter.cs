/*
 * Schedules Android local notifications while the app is paused and cancels them all when it
 * resumes. Initialize keeps the game model and listens on the message broker for
 * EventNotificationRequest, storing its event list until the next pause. On pause,
 * ScheduleNotifications clears existing notifications, then queues enemy-kill notifications from
 * the offline simulator, one per dead hero's respawn and one per upcoming event.
 * ScheduleNotification builds each of these with a localized title and a delay in whole seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class NotificationPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    readonly static Logger logger = new Logger("NotificationPresenter");

    /// <summary>
    /// Static switch read at each pause; when false nothing is scheduled, though resuming still
    /// cancels all notifications.
    /// </summary>
    public static bool AllowNotifications = true;

    protected override IPresenter[] Children => EmptyChildren;

    IReadOnlyReactiveProperty<GameModel> gameModel;

    /// <summary>
    /// Latest event list from the broker; it is cleared after one scheduling pass, so events are
    /// scheduled only on the first pause after each request.
    /// </summary>
    List<ApiExtensions.EventResult> eventResults;

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {

    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        this.gameModel = gameModel;

        MessageBroker.Default.Receive<EventNotificationRequest>()
            .Subscribe(req =>
            {
                // Each request replaces the previous list rather than adding to it.
                this.eventResults = req.EventResults;
            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// Unity calls this with true when the app goes to the background and false when it returns, so
    /// notifications exist only while the app is not in the foreground.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            ScheduleNotifications();
        }
        else
        {
            CancelAllNotifications();
        }
    }

    void ScheduleNotifications()
    {
        // A pause before the model is loaded schedules nothing.
        if (this.gameModel == null || gameModel.Value == null)
        {
            return;
        }

        if (!AllowNotifications)
        {
            return;
        }

        // Cleared first so that repeated pauses do not stack duplicate notifications.
        CancelAllNotifications();

        ScheduleNotificationsEnemyCount();
        ScheduleNotificationsHeroRespawn();

        if (eventResults != null)
        {
            var now = DateTimeOffset.Now;
            foreach (var info in eventResults)
            {
                // Events already started or without a start time are skipped. Example: a start
                // 90.2 seconds ahead gives a delay of ceil(90.2) = 91 seconds.
                if (info.StartTime != null && info.StartTime.Value > now)
                {
                    var time = info.StartTime.Value - now;
                    var message = string.Format(Localization.Get("notification_event_format"), info.EventName);
                    ScheduleNotification(message, (int)Math.Ceiling(time.TotalSeconds));
                }
            }

            eventResults = null;
        }
    }

    void CancelAllNotifications()
    {
        logger.Log("cancel all notifications");
        AndroidNotificationManager.Instance.CancelAllLocalNotifications();
    }

    /// <summary>
    /// One notification per horizon (2 hours, then 1, 2, 7 and 21 days), each showing the kill
    /// count the offline simulator reports for that span.
    /// </summary>
    void ScheduleNotificationsEnemyCount()
    {
        ScheduleNotificationEnemyKillCount(TimeSpan.FromHours(2));
        ScheduleNotificationEnemyKillCount(TimeSpan.FromDays(1));
        ScheduleNotificationEnemyKillCount(TimeSpan.FromDays(2));
        ScheduleNotificationEnemyKillCount(TimeSpan.FromDays(7));
        ScheduleNotificationEnemyKillCount(TimeSpan.FromDays(21));
    }

    void ScheduleNotificationsHeroRespawn()
    {
        var model = gameModel.Value;
        var heroItems = model.HeroInventory.Items;

        foreach (var hero in heroItems)
        {
            // Only dead heroes get a notification, timed for when their remaining cooldown ends;
            // 12.3 seconds left becomes 13.
            if (!hero.IsAlive.Value)
            {
                var seconds = (int)Math.Ceiling(hero.RespawnCooldownRemaining.Value.TotalSeconds);
                var format = Localization.Get("notification_respawn_format");
                var message = string.Format(format, hero.Name.Value);
                ScheduleNotification(message, seconds);
            }
        }
    }

    void ScheduleNotificationEnemyKillCount(TimeSpan time)
    {
        var enemyKillCount = this.gameModel.Value.OfflineSimulator.GetEnemyKillCount(time);
        // Zero or negative counts produce no notification.
        if (enemyKillCount <= 0)
        {
            return;
        }

        var format = Localization.Get("notification_kill_format");
        var message = string.Format(format, enemyKillCount);
        ScheduleNotification(message, (int)Math.Ceiling(time.TotalSeconds));
    }

    /// <summary>
    /// Each notification gets a fresh id from SA_IdFactory.NextId, so several can be pending at
    /// once; seconds is the delay from now.
    /// </summary>
    void ScheduleNotification(string message, int seconds)
    {
        logger.LogFormatLazy("schedule notification, message=\"{0}\", seconds={1}", message, seconds);

        var title = Localization.Get("notification_title_android");

        var notification = new AndroidNotificationBuilder(
            id: SA_IdFactory.NextId,
            title: title,
            message: message,
            time: seconds);

        AndroidNotificationManager.Instance.ScheduleLocalNotification(notification);
    }
}

/// <summary>
/// Message sent through MessageBroker.Default to hand NotificationPresenter the events it should
/// announce.
/// </summary>
public class EventNotificationRequest
{
    List<ApiExtensions.EventResult> eventResults;

    public EventNotificationRequest(List<ApiExtensions.EventResult> eventResults)
    {
        this.eventResults = eventResults;
    }

    public List<ApiExtensions.EventResult> EventResults => this.eventResults;
}
