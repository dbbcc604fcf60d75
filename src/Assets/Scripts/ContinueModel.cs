/*
 * Decides whether and how a dead main hero can continue a stage: a free continue, or a paid one
 * whose diamond price doubles with each paid use. The continue count is read from the source
 * dictionary, drives the cost, and goes back to zero whenever the stage round changes. Two
 * reactive states feed two commands, so each command can execute only while its state is
 * Available. Executing a command restores hero health, notifies observers of ObserveHeroRestored
 * and updates the count. Everything created is added to Disposables, so disposing the model ends
 * every subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;
using UniRx.Diagnostics;
using ScottGarland;

public class ContinueModel : DisposableBase
{
    #region ctors
    public ContinueModel(Dictionary<string, object> source, HeroInventory heroInventory, DiamondWallet diamondWallet, StageProgress stageProgress, BossAttacker bossAttacker)
    {

        var reactiveRoot = source.ToReactiveDictionary();
        // Reads the persisted "continue_count" entry and converts it to int.
        this.continueCount = reactiveRoot.ValueAsReactiveProperty("continue_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);

        // Only later round changes reset the count, because the round value current at
        // subscription is skipped, so a restored count survives construction.
        stageProgress.Round.SkipLatestValueOnSubscribe().Subscribe(_ => this.ResetContinueCount()).AddTo(Disposables);

        // Price is 50 virtual diamonds times 2 to the power of the count: count 0 costs 50, 1
        // costs 100 and 2 costs 200, and it recomputes whenever the count changes.
        this.cost = continueCount.Select(count => Diamond.CreateVirtualDiamonds(50 * (int)Math.Pow(2, count))).ToReadOnlyReactiveProperty().AddTo(Disposables);

        var mainHero = heroInventory.ItemsForIds["hero_takuto"];
        // Free continue is Available only while the main hero is dead.
        this.freeActivateState = mainHero.IsAlive.Select(alive => !alive ? ContinueFreeActivateState.Available : ContinueFreeActivateState.MainHeroAlive).ToReadOnlyReactiveProperty().AddTo(Disposables);
        this.freeActivateCommand = freeActivateState.Select(x => x == ContinueFreeActivateState.Available).ToReactiveCommand().AddTo(Disposables);
        freeActivateCommand.Subscribe(_ =>
        {
            // Free continue cancels the boss, revives the main hero at 250 health and sets the
            // paid price back to 50.
            stageProgress.BossCanceled.Value = true;
            RestoreHero(mainHero, new BigInteger("250"));
            ResetContinueCount();
        }).AddTo(Disposables);

        // A living main hero gives MainHeroAlive; otherwise the state is Available if the wallet
        // can spend the current cost, else NotEnoughDiamonds. CombineLatest re-evaluates when
        // either the alive state or affordability changes.
        this.payActivateState = mainHero.IsAlive.CombineLatest(diamondWallet.CanSpendReactive(cost), (alive, spendable) => !alive ? spendable ? ContinuePayActivateState.Available : ContinuePayActivateState.NotEnoughDiamonds : ContinuePayActivateState.MainHeroAlive).ToReadOnlyReactiveProperty().AddTo(Disposables);
        this.payActivateCommand = payActivateState.Select(x => x == ContinuePayActivateState.Available).ToReactiveCommand().AddTo(Disposables);
        payActivateCommand.Subscribe(_ =>
        {
            // If spending fails, the handler returns before any hero is restored or the count
            // changes.
            var spent = diamondWallet.Spend(cost.Value);
            if (!spent)
            {
                return;
            }

            // Paid continue revives the main hero at 2000 and every other inventory hero at 1000,
            // then raises the count, which doubles the next cost, and restarts the boss attack.
            RestoreHero(mainHero, new BigInteger("2000"));
            foreach (var hero in heroInventory.Items)
            {
                if (hero.ItemType.Id != "hero_takuto")
                {
                    RestoreHero(hero, new BigInteger("1000"));
                }
            }
            this.continueCount.Value += 1;
            logger.LogFormatLazy("pay continue count={0}", continueCount.Value);
            bossAttacker.RestartAttack();
        }).AddTo(Disposables);

        // A main hero already dead at construction is revived at once through the free command; no
        // restore event is sent because ObserveHeroRestored cannot have been called yet.
        if (!mainHero.IsAlive.Value)
        {
            this.freeActivateCommand.Execute();
        }
    }
    #endregion

    private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("ContinueModel");

    /// <summary>
    /// Number of paid continues since the last reset, and the exponent in the cost formula.
    /// </summary>
    IReactiveProperty<int> continueCount;
    ReadOnlyReactiveProperty<Diamond> cost;
    ReadOnlyReactiveProperty<ContinueFreeActivateState> freeActivateState;
    ReadOnlyReactiveProperty<ContinuePayActivateState> payActivateState;
    ReactiveCommand freeActivateCommand;
    ReactiveCommand payActivateCommand;
    /// <summary>
    /// Created lazily by ObserveHeroRestored; while it is null, RestoreHero sends no events.
    /// </summary>
    Subject<HeroRestoredEvent> heroRestored;

    /// <summary>
    /// Sets current health outright rather than adding to it, then reports the old and new values
    /// to any observers.
    /// </summary>
    void RestoreHero(HeroModel hero, BigInteger newHealth)
    {
        BigInteger old = hero.Health.Current.Value;
        hero.Health.Current.Value = newHealth;
        if (heroRestored != null)
        {
            heroRestored.OnNext(new HeroRestoredEvent(hero, old, newHealth));
        }
    }

    public IReadOnlyReactiveProperty<Diamond> Cost { get { return this.cost; } }
    public IReadOnlyReactiveProperty<ContinueFreeActivateState> FreeActivateState { get { return this.freeActivateState; } }
    public IReadOnlyReactiveProperty<ContinuePayActivateState> PayActivateState { get { return this.payActivateState; } }

    public ReactiveCommand FreeActivateCommand { get { return this.freeActivateCommand; } }
    public ReactiveCommand PayActivateCommand { get { return this.payActivateCommand; } }

    /// <summary>
    /// The first call creates the subject and adds it to Disposables; later calls return the same
    /// one, and restores made before the first call are not reported.
    /// </summary>
    public IObservable<HeroRestoredEvent> ObserveHeroRestored()
    {
        return this.heroRestored ?? (this.heroRestored = new Subject<HeroRestoredEvent>().AddTo(Disposables));
    }

    public class HeroRestoredEvent
    {
        HeroModel hero;
        BigInteger oldHealth;
        BigInteger newHealth;

        public HeroRestoredEvent(HeroModel hero, BigInteger oldHealth, BigInteger newHealth)
        {
            this.hero = hero;
            this.oldHealth = oldHealth;
            this.newHealth = newHealth;
        }
        public HeroModel Hero { get { return this.hero; } }
        public BigInteger OldHealth { get { return this.oldHealth; } }
        public BigInteger NewHealth { get { return this.newHealth; } }
    }


    /// <summary>
    /// Returning the count to zero brings the paid price back to 50, since the cost is derived from
    /// it.
    /// </summary>
    private void ResetContinueCount()
    {
        logger.Log("reset continue count");
        this.continueCount.Value = 0;
    }
}
