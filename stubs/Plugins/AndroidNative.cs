// Stand-in for Stan's Assets Android Native / Google Play plugin: never signed in to Google Play; notifications are kept in a list.
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>The one instance of T, made on first use on a hidden GameObject that survives scene loads.</summary>
public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;
    public static T Instance
    {
        get
        {
            if (!instance)
            {
                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                instance = go.AddComponent<T>();
            }
            return instance;
        }
    }
}

public static class SA_IdFactory
{
    static int last;
    public static int NextId { get { return Interlocked.Increment(ref last); } }
}

public enum GP_GamesStatusCodes { STATUS_OK = 0, STATUS_CLIENT_RECONNECT_REQUIRED = 2 }
public enum GPAchievementState { STATE_UNLOCKED }

public class GooglePlayResult
{
    public GooglePlayResult(GP_GamesStatusCodes response, string message) { Response = response; Message = message; }
    public GP_GamesStatusCodes Response { get; private set; }
    public string Message { get; private set; }
    public bool IsSucceeded { get { return Response == GP_GamesStatusCodes.STATUS_OK; } }
}

public class GPAchievement
{
    public GPAchievementState State { get; private set; }
}

/// <summary>Sign-in is not available here: Connect never connects, so ActionPlayerConnected never fires.</summary>
public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    public static Action ActionPlayerConnected = delegate { };
    public void Connect() { }
}

/// <summary>Not signed in: loading achievements reports a failure, there are none, and the UI is not shown.</summary>
public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    public static Action<GooglePlayResult> ActionAchievementsLoaded = delegate { };
    public void LoadAchievements() { ActionAchievementsLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, "not signed in")); }
    public GPAchievement GetAchievement(string id) { return null; }
    public void UnlockAchievementById(string id) { }
    public void ShowAchievementsUI() { }
}

public enum AndroidDialogResult { RATED, REMIND, DECLINED }

/// <summary>No native dialog is shown, so nobody answers it and ActionComplete never fires.</summary>
public class AndroidRateUsPopUp
{
    public Action<AndroidDialogResult> ActionComplete = delegate { };
    public static AndroidRateUsPopUp Create(string title, string message, string url, string yes, string later, string no) { return new AndroidRateUsPopUp(); }
}

public class AndroidNotificationBuilder
{
    public AndroidNotificationBuilder(int id, string title, string message, int time) { Id = id; Title = title; Message = message; Time = time; }
    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    /// <summary>Seconds from scheduling until the notification shows.</summary>
    public int Time { get; private set; }
}

/// <summary>Keeps the scheduled notifications and the cancelled ones, and logs both (nothing is posted to a device).</summary>
public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
    readonly List<AndroidNotificationBuilder> scheduled = new List<AndroidNotificationBuilder>();
    readonly List<AndroidNotificationBuilder> cancelled = new List<AndroidNotificationBuilder>();
    public IList<AndroidNotificationBuilder> Scheduled { get { return scheduled.AsReadOnly(); } }
    public IList<AndroidNotificationBuilder> Cancelled { get { return cancelled.AsReadOnly(); } }
    public int ScheduleLocalNotification(AndroidNotificationBuilder notification)
    {
        scheduled.Add(notification);
        Debug.Log("[notification] scheduled #" + notification.Id + " in " + notification.Time + " s: " + notification.Message);
        return notification.Id;
    }
    public void CancelAllLocalNotifications()
    {
        Debug.Log("[notification] cancelled " + scheduled.Count);
        cancelled.AddRange(scheduled);
        scheduled.Clear();
    }
}
