/*
 * Gives timed gifts: while no agreed FairyDisableVote exists, every 180 seconds it puts one
 * randomly chosen reward into the RewardInbox and publishes FairyGiftEvent, but only when the
 * inbox is empty. Disabling cancels the pending timer and empties the inbox. A reward still in the
 * inbox 30 seconds after being added is reported on the stream from ObserveExpired.
 * GetRandomReward chooses from weighted buckets that depend on prestige count and on how long the
 * current round's mob lasts, and each reward builder pulls its wallets and progress from the
 * service provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Rewards;
using static Talents;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class Fairy : DisposableBase
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("Fairy");

    RewardInbox inbox;
    HeroInventory heroInventory;
    DropInbox dropInbox;
    IServiceProvider services;

    /// <summary>
    /// True while no agreed FairyDisableVote is in effect. It starts true before any vote arrives,
    /// so the gift timer runs from construction.
    /// </summary>
    ReadOnlyReactiveProperty<bool> enabled;

    /// <summary>
    /// Created only when ObserveExpired is first called. Expirations that fall due while it is
    /// still null are dropped.
    /// </summary>
    Subject<IReward> expired;

    public Fairy(
        RewardInbox inbox,
        HeroInventory heroInventory,
        DropInbox dropInbox,
        IScheduler scheduler,
        IServiceProvider services)
    {
        this.inbox = inbox;
        this.heroInventory = heroInventory;
        this.dropInbox = dropInbox;
        this.services = services;

        inbox.Clear(); // クリーンビルドするとゴミ箱の中に妖精が残るので

        enabled = MessageBroker.Default.ObserveAgreedVotes<FairyDisableVote>()
            .Select(disableVotes => !disableVotes.Any()).ToReadOnlyReactiveProperty(true).AddTo(Disposables);

        // Each time enabled turns true, a fresh timer chain starts: Defer recomputes the interval
        // per cycle, and RepeatSafe restarts the timer after every tick. When enabled turns false,
        // Never replaces the chain, and Switch unsubscribes the pending timer, so no tick fires
        // while disabled.
        enabled.Select(x => x ? Observable.RepeatSafe(Observable.Defer(() =>
        {
            var interval = GetFairyInterval();
            logger.LogFormatLazy("fairy timer={0} sec", interval.TotalSeconds);

            return Observable.Timer(interval, scheduler).AsUnitObservable();
        })) : Observable.Never<Unit>())
            .Switch()
            .Subscribe(_ =>
        {
            // At most one gift waits at a time. A tick that finds a reward still in the inbox does
            // nothing, and the next try comes a full interval later.
            if (inbox.Rewards.Count >= 1)
            {
                logger.Log("fairy skipped");
                return;
            }

            // Null happens when the roll lands in the skill bucket and none of the listed heroes
            // is owned; that tick adds nothing.
            var reward = GetRandomReward();
            if (reward != null)
            {
                logger.LogFormatLazy("fairy gift={0}", reward);
                inbox.Add(reward);
            
                MessageBroker.Default.Publish(FairyGiftEvent.Default); // ビューぽんお知らせ
            }
        }).AddTo(Disposables);

        // Clearing on disable also removes the gifts before their 30-second check, so no expiry is
        // reported for them.
        enabled.Subscribe(x =>
        {
            if (!x)
            {
                inbox.Clear();
            }
        }).AddTo(Disposables);

        // 30秒経っても捕まえていない場合は期限切れ報酬を発行
        inbox.ObserveAdd().Delay(TimeSpan.FromSeconds(30), scheduler).Subscribe(reward =>
        {
            // The Contains check skips rewards that were taken or cleared within the 30 seconds.
            // The Delay runs on the same injected scheduler as the gift timer.
            if (expired != null && inbox.Rewards.Contains(reward))
            {
                expired.OnNext(reward);
            }
        }).AddTo(Disposables);
    }

    /// <summary>どこかにいる妖精が持っているギフト達。images/gift/</summary>
    public RewardInbox Inbox
    {
        get { return inbox; }
    }

    /// <summary>
    /// Every caller gets the same Subject, which is disposed together with the Fairy.
    /// </summary>
    public IObservable<IReward> ObserveExpired()
    {
        return (expired ?? (expired = new Subject<IReward>().AddTo(Disposables)));
    }

    static TimeSpan GetFairyInterval()
    {
        // Fixed at 180 seconds; it is read again on every cycle through Defer.
        return TimeSpan.FromSeconds(180);
    }

    IReward GetRandomReward()
    {
        // A "fairy_gift" PlayerPrefs value matching one of these keys forces that reward. Any
        // other value, including the empty default, falls through to the weighted roll.
        var chosen = PlayerPrefs.GetString("fairy_gift") switch // DebugMenu.fairyGiftTypes
        {
            "gold" => GoldReward(), "gold_with_video" => GoldRewardWithVideo(), "diamonds" => DiamondReward(), "diamonds_with_video" => DiamondRewardWithVideo(),
            "mana_with_video" => ManaRewardWithVideo(), "runes_with_video" => RuneRewardWithVideo(), "skill_glare_bloom" => GlareBloom(), "skill_deadly_chop" => DeadlyChop(),
            "skill_song_of_spirits" => SongOfSpirits(), "skill_cure_etoile" => CureEtoile(), "skill_raging_power" => RagingPower(), "skill_gold_steel" => GoldSteel(), _ => null
        };
        if (chosen != null) return chosen;
        int goldRange, videoToGoldRange, diamondRange, videoToDiamondRange, videoToManaRange, videoToRuneRange, skillRange;
        var statistics = (Statistics)services.GetService(typeof(Statistics));
        var stageProgress = (StageProgress)services.GetService(typeof(StageProgress));
        // Each of the three weight tables sums to 100, matching the 0 to 99 roll below, and in all
        // of them the skill bucket gets the last 20.
        if (statistics.PrestigeCount.Value == 0)
        {
            // 初転生前
            goldRange = 10;
            videoToGoldRange = 35;
            diamondRange = 10;
            videoToDiamondRange = 15;
            videoToManaRange = 0;
            videoToRuneRange = 10;
            skillRange = 20;
        }
        else
        {
            // The ratio of mob HP at the current round to party DPS. Under 5, the table moves all
            // 30 points of video gold to video diamonds.
            var stageHp = StageProgress.GetZakoHP(stageProgress.Round.Value);
            var mobLifeTurnCount = stageHp / heroInventory.PartyDps.Value;
            if (mobLifeTurnCount < 5)
            {
                goldRange = 10;
                videoToGoldRange = 0;
                diamondRange = 10;
                videoToDiamondRange = 40;
                videoToManaRange = 10;
                videoToRuneRange = 10;
                skillRange = 20;
            }
            else
            {
                goldRange = 10;
                videoToGoldRange = 30;
                diamondRange = 10;
                videoToDiamondRange = 10;
                videoToManaRange = 10;
                videoToRuneRange = 10;
                skillRange = 20;
            }
        }
        // The int overload of Range excludes 100, so the roll is 0 to 99. Buckets are taken in
        // order by subtracting each weight until the remainder goes negative. Before the first
        // prestige, a roll of 47 leaves 37 after gold, 2 after video gold and -8 after diamonds,
        // giving DiamondReward.
        var rand = UnityEngine.Random.Range(0, 100);
        logger.LogFormatLazy("fairy rand={0}", rand);
        if ((rand -= goldRange) < 0)
        {
            return this.GoldReward();
        }
        if ((rand -= videoToGoldRange) < 0)
        {
            return this.GoldRewardWithVideo();
        }
        if ((rand -= diamondRange) < 0)
        {
            return this.DiamondReward();
        }
        if ((rand -= videoToDiamondRange) < 0)
        {
            return this.DiamondRewardWithVideo();
        }
        if ((rand -= videoToManaRange) < 0)
        {
            return this.ManaRewardWithVideo();
        }
        if ((rand -= videoToRuneRange) < 0)
        {
            return this.RuneRewardWithVideo();
        }

        // Only rolls of 80 and above get here, since the first six weights add up to 80 in each
        // table. One skill is then picked uniformly among those whose hero is in the inventory.
        var skillFuncs = new List<Func<IReward>>();
        if (heroInventory.ItemsForIds.ContainsKey("hero_mary"))
        {
            skillFuncs.Add(() => GlareBloom());
        }
        if (heroInventory.ItemsForIds.ContainsKey("hero_josef"))
        {
            skillFuncs.Add(() => DeadlyChop());
        }
        if (heroInventory.ItemsForIds.ContainsKey("hero_phynn"))
        {
            skillFuncs.Add(() => SongOfSpirits());
        }
        if (heroInventory.ItemsForIds.ContainsKey("hero_sylvia"))
        {
            skillFuncs.Add(() => CureEtoile());
        }
        if (heroInventory.ItemsForIds.ContainsKey("hero_ken"))
        {
            skillFuncs.Add(() => RagingPower());
        }
        if (heroInventory.ItemsForIds.ContainsKey("hero_yaito"))
        {
            skillFuncs.Add(() => GoldSteel());
        }
        if (skillFuncs.Count >= 1)
        {
            return skillFuncs[UnityEngine.Random.Range(0, skillFuncs.Count)]();
        }

        return null;
    }

    FairyGift GoldReward()
    {
        var stageProgress = (StageProgress)services.GetService(typeof(StageProgress));
        var globalTalentOwner = (IGlobalTalentOwner)services.GetService(typeof(IGlobalTalentOwner));
        // Ten times the stage base gold, raised by IncreaseFairyGold talents as a percentage. This
        // builder passes false as FairyGift's flag, whereas the WithVideo builders pass true.
        var gold = new Gold((stageProgress.BaseGold.Value * 10)
            .AddTalentsAsPercent<IncreaseFairyGold>(globalTalentOwner));
        var goldWallet = (GoldWallet)services.GetService(typeof(GoldWallet));
        return new FairyGift(new Rewards.DropGold(gold, 20, "FAIRY", goldWallet, dropInbox), false);
    }

    FairyGift GoldRewardWithVideo()
    {
        var stageProgress = (StageProgress)services.GetService(typeof(StageProgress));
        var globalTalentOwner = (IGlobalTalentOwner)services.GetService(typeof(IGlobalTalentOwner));
        var stageBaseGold50 = stageProgress.BaseGold.Value * 50;
        var mobGold20 = stageProgress.GetZakoGold(globalTalentOwner) * 20;
        var bossGold3 = StageProgress.GetBossGold(
            stageProgress.Round.Value, globalTalentOwner) * 3;
        // Takes the largest of 50 times base gold, 20 times mob gold and 3 times boss gold for the
        // current round. The talent bonus is then applied to that maximum only.
        var max = new[] { stageBaseGold50, mobGold20, bossGold3 }.Max();
        logger.LogLazy(() =>
        {
            return string.Format(
                "stageBaseGold50={0}, mobGold20={1}, bossGold3={2}, max={3}",
                NumberFormatter.ToString(stageBaseGold50),
                NumberFormatter.ToString(mobGold20),
                NumberFormatter.ToString(bossGold3),
                NumberFormatter.ToString(max));
        });
        var gold = new Gold(max.AddTalentsAsPercent<IncreaseFairyGold>(globalTalentOwner));
        var goldWallet = (GoldWallet)services.GetService(typeof(GoldWallet));
        return new FairyGift(new Rewards.DropGold(gold, 40, "FAIRY_VIDEO", goldWallet, dropInbox), true);
    }

    FairyGift ManaRewardWithVideo()
    {
        var statistics = (Statistics)services.GetService(typeof(Statistics));
        int manaAmount;
        // Tiers by the highest round reached: below 300 gives 1, 300 to 499 gives 2, and 500 and
        // up gives 3. For example, MaxRound 450 gives 2.
        if (statistics.MaxRound.Value < 300)
        {
            manaAmount = 1;
        }
        else if (statistics.MaxRound.Value < 500)
        {
            manaAmount = 2;
        }
        else
        {
            manaAmount = 3;
        }
        var mana = new Mana(manaAmount);
        var manaWallet = (ManaWallet)services.GetService(typeof(ManaWallet));
        return new FairyGift(new Rewards.Mana(mana, manaWallet, "FAIRY"), true);
    }

    FairyGift RuneRewardWithVideo()
    {
        var rune = new TapMonster.Rune(1);
        var runeWallet = (TapMonster.RuneWallet)services.GetService(typeof(TapMonster.RuneWallet));
        return new FairyGift(new Rewards.Rune(rune, runeWallet, "FAIRY"), true);
    }

    FairyGift DiamondReward()
    {
        var diamondWallet = (DiamondWallet)services.GetService(typeof(DiamondWallet));
        // One free diamond; the video variant below gives five.
        return new FairyGift(new DropDiamonds(Diamond.CreateFreeDiamonds(1), "FAIRY", diamondWallet, dropInbox), false);
    }

    FairyGift DiamondRewardWithVideo()
    {
        var diamondWallet = (DiamondWallet)services.GetService(typeof(DiamondWallet));
        return new FairyGift(new DropDiamonds(
            Diamond.CreateFreeDiamonds(5), "FAIRY", diamondWallet, dropInbox), true);
    }

    FairyGift GlareBloom()
    {
        var duration = TimeSpan.FromSeconds(10);
        var interval = TimeSpan.FromSeconds(0.1);
        var tapAttacker = (ITapAttacker)services.GetService(typeof(ITapAttacker));
        // Tap damage is read once, when the gift is built, and passed with the 10 s duration and
        // the 0.1 s interval.
        return new FairyGift(new FairySkill(new SkillTypes.GlareBloom(duration, tapAttacker.Damage.Value, interval), services), false);
    }

    FairyGift DeadlyChop()
    {
        var skillDuration = TimeSpan.FromSeconds(10);
        var chance = 5;
        return new FairyGift(new FairySkill(new SkillTypes.DeadlyChop(skillDuration, chance), services), false);
    }

    FairyGift SongOfSpirits()
    {
        var skillDuration = TimeSpan.FromSeconds(10);
        var increase = 100;
        return new FairyGift(new FairySkill(new SkillTypes.SongOfSpirits(skillDuration, increase), services), false);
    }

    FairyGift CureEtoile()
    {
        var percentOfHP = 20;
        return new FairyGift(new FairySkill(new SkillTypes.CureEtoile(percentOfHP), services), false);
    }

    FairyGift RagingPower()
    {
        var skillDuration = TimeSpan.FromSeconds(10);
        var increase = 40;
        return new FairyGift(new FairySkill(new SkillTypes.RagingPower(skillDuration, increase), services), false);
    }

    FairyGift GoldSteel()
    {
        var skillDuration = TimeSpan.FromSeconds(10);
        var goldRate = 0.1;
        return new FairyGift(new FairySkill(new SkillTypes.GoldSteel(skillDuration, goldRate), services), false);
    }
}

/// <summary>
/// 妖精からギフト
/// </summary>
public class FairyGiftEvent
{
    /// <summary>
    /// One shared, data-free instance is published for every gift.
    /// </summary>
    public static readonly FairyGiftEvent Default = new FairyGiftEvent();
}

/// <summary>
/// 妖精を無効にする
/// </summary>
public class FairyDisableVote : Vote
{
    /// <summary>
    /// Agreed votes of this type are what the Fairy's enabled property watches; any single agreed
    /// vote disables gifts.
    /// </summary>
    public FairyDisableVote(object voter, bool agreed) : base(voter, agreed)
    {
    }
}
