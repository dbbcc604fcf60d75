/*
 * Shows tap damage, party DPS and a combined DPS figure. The view check guards setup, and
 * OnLoaded's subscriptions are tied to the game object once a non-null model arrives.
 */
using System;
using System.Linq;
using ScottGarland;
using UniRx;
using UnityEngine;

public class DpsViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    public DpsView view;

    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DpsViewPresenter");

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        if (!view)
        {
            logger.Warning("view is null", this);
            return;
        }

        gameModel.TakeNotNullOne()
            .Subscribe(x => OnLoaded(x).AddTo(gameObject))
            .AddTo(gameObject);
    }

    private IDisposable OnLoaded(GameModel model)
    {
        var disposable = new CompositeDisposable();

        // Counts taps in each one-second window on the ticker scheduler and multiplies by the
        // current tap damage, so 4 taps at damage 250 give 1000; the value is zero before the
        // first window closes.
        var allDps = model.TapAttacker.ObserveAttack()
            .Buffer(TimeSpan.FromSeconds(1), model.TickerScheduler)
            .Select(xs => model.TapAttacker.Damage.Value * xs.Count)
            .ToReadOnlyReactiveProperty(BigIntegerConstants.Zero)
            .AddTo(disposable);

        // The total refreshes only when a window closes, so a party DPS change alone does not
        // update it.
        allDps
            .Subscribe(dps => view.SetAllDps(NumberFormatter.ToString(dps + model.HeroInventory.PartyDps.Value)))
            .AddTo(disposable);

        model.TapAttacker.Damage
            .Subscribe(x => view.SetTapDamage(NumberFormatter.ToString(x)))
            .AddTo(disposable);

        model.HeroInventory.PartyDps
            .Subscribe(x => view.SetPartyDps(NumberFormatter.ToString(x)))
            .AddTo(disposable);

        return disposable;
    }
}
