/*
 * Decides when to show a full-screen ad, counting footer tab clicks and enemy kills in PlayerPrefs
 * so the counts survive restarts. Each tab click may attempt an ad. Twenty clicks take priority
 * over fifty kills, and no attempt is made during a boss. ShowInterstitial enforces a two-minute
 * gap between shows using a stored UTC timestamp. The presenter also polls every frame for another
 * ad popup and publishes a ceasefire vote whenever that state changes.
 */
using System;
using ScottGarland;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using NguiTriggers;
using ObjectPrefabLists;
using UniRx.Toolkit;
using UniRx.Diagnostics;
using DG.Tweening;
using System.Text;
using System.Linq;

public class InterstitialAdPresenter : GameModelPresenterBase
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger(nameof(InterstitialAdPresenter));

    static int TabCount
    {
        set
        {
            PlayerPrefs.SetInt("ad_tab_count", value);
        }
        get
        {
            return PlayerPrefs.GetInt("ad_tab_count", 0);
        }
    }

    static int KillCount
    {
        set
        {
            PlayerPrefs.SetInt("ad_kill_count", value);
        }
        get
        {
            return PlayerPrefs.GetInt("ad_kill_count", 0);
        }
    }

    /// <summary>
    /// Stored as the DateTime.ToBinary value in text, with the literal "null" meaning no ad has
    /// been shown; the getter parses it back with long.Parse.
    /// </summary>
    static DateTime? Timestamp
    {
        set
        {
            if (value.HasValue)
            {
                PlayerPrefs.SetString("ad_timestamp", value.Value.ToBinary().ToString());
            }
            else
            {
                PlayerPrefs.SetString("ad_timestamp", "null");
            }
        }
        get
        {
            var s = PlayerPrefs.GetString("ad_timestamp", "null");

            if (s == "null")
            {
                return null;
            }

            return DateTime.FromBinary(long.Parse(s));
        }
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var group = new CompositeDisposable();

        // タブが切り替わった時にタブカウントを上げておく
        MessageBroker.Default.Receive<FooterButtonClickMessage>()
        .Subscribe(_ => 
        {
            // The count is read and written back through PlayerPrefs, so it keeps growing across
            // sessions until a successful show resets it.
            TabCount ++;

            logger.LogFormatLazy("tab count={0}", TabCount);

            // ボス中なら広告は表示しない
            if (model.StageProgress.IsBoss.Value)
                return;

            // タブカウントが 20 を超えた場合
            if (20 <= TabCount)
            {
                // 広告を表示しようとして、表示が成功したかどうか
                var shown = ShowInterstitial();

                // 広告表示を試みて、成功した場合、タブカウントを初期化
                if (shown) TabCount = 0;
            }
            else
            {
                // キルカウントが 50 を超えた場合
                if (50 <= KillCount)
                {
                    // 広告を表示しようとして、表示が成功したかどうか
                    var shown = ShowInterstitial();

                    // 広告表示を試みて、成功した場合、キルカウントを初期化
                    if (shown) KillCount = 0;
                }
            }
        })
        .AddTo(group);

        // キルカウントが上がった時
        MessageBroker.Default.Receive<EnemyDeathEvent>()
        .Subscribe(e => 
        {
            KillCount ++;

            logger.LogFormatLazy("kill count={0}", KillCount);
        })
        .AddTo(group);

        // 別の popup が表示された場合
        this.UpdateAsObservable()
        .Select(_ => AdfurikunExtensions.AdfurikunPopupExists())
        .DistinctUntilChanged()
        .Subscribe(x =>
        {
            // DistinctUntilChanged means a vote is published only when the popup appears or
            // disappears, not every frame; both votes use the same key, with true or false.
            if (x)
            {
                MessageBroker.Default.Publish(new CeasefireVote("ADFURIKUN_POPUP", true));
            }
            else
            {
                MessageBroker.Default.Publish(new CeasefireVote("ADFURIKUN_POPUP", false));
            }
        })
        .AddTo(group);

        return group;
    }

    /// <summary>
    /// 広告を表示
    /// </summary>
    /// <returns>表示に成功したかどうか</returns>
    bool ShowInterstitial()
    {
        var currentTime = DateTime.UtcNow;

        // Null when no ad has been shown yet, which counts as enough time having passed.
        var elapsedTime = Timestamp == null ? null : (TimeSpan?)(currentTime - Timestamp.Value);

        // For example, a last show 90 seconds ago fails this check and returns false, leaving the
        // counter untouched so the next tab click tries again.
        if (elapsedTime == null || elapsedTime >= TimeSpan.FromMinutes(2))
        {
            logger.Log("show");

            var applovin = GameObject.FindWithTag("Applovin").GetComponentInChildren<ApplovinInterstitial>();

            // AppLovin is used when IsValid, otherwise Adfurikun, and either path counts as shown.
            if (applovin.IsValid)
            {
                applovin.Show();
            }
            else
            {
                var adfurikun = GameObject.FindWithTag("AdfurikunUtility").GetComponent<AdfurikunUtilityUser>();

                adfurikun.ShowInterstitial();
            }

            // Stamped whichever network was used, starting a new two-minute window.
            Timestamp = DateTime.UtcNow;

            return true;
        }
        else
        {
            logger.LogFormatLazy("show failed because elapsed time ({0}) < 2 min", elapsedTime);

            return false;
        }
    }
}
