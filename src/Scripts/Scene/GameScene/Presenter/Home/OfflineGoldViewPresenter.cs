/*
 * Shows a button for gold earned offline; a click turns that gold into coins that the view
 * animates and the player collects. Initialize drives the view from a visible flag and, once a
 * game model arrives, runs OnLoaded, whose subscriptions share one CompositeDisposable. The flag
 * follows two conditions together: offline gold is at least 1 and no coins are outstanding. Each
 * received coin moves its share of gold from OfflineGold to the gold wallet.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class OfflineGoldViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    readonly static Logger logger = new Logger("OfflineGoldViewPresenter");

    public OfflineGoldView view;

    ReactiveProperty<bool> visible;

    protected override IPresenter[] Children => EmptyChildren;

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without a view nothing is subscribed, so the presenter does nothing.
        if (!view)
        {
            logger.Warning("view is null");
            return;
        }

        this.visible = new ReactiveProperty<bool>(false).AddTo(gameObject);
        this.visible.Subscribe(x =>
        {
            if (x)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }
        })
        .AddTo(gameObject);

        gameModel
            .TakeNotNullOne()
            .Subscribe(x =>
            {
                OnLoaded(x)
                    .AddTo(gameObject);
            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// Reference type used as the view coin's key, so a received coin can be matched back and still
    /// carry its gold amount.
    /// </summary>
    class Coin
    {
        public ScottGarland.BigInteger GoldAmount;
    }

    IDisposable OnLoaded(GameModel model)
    {
        var disposable = new CompositeDisposable();

        // Count of coins created but not yet received; a nonzero value hides the button and blocks
        // new clicks.
        var coinCount = new ReactiveProperty<int>(0)
            .AddTo(disposable);

        var collectDisposable = new SerialDisposable()
            .AddTo(disposable);

        model.OfflineGold
            .Select(x => x >= 1)
            .DistinctUntilChanged()
            .CombineLatestAllTrue(
                coinCount.Select(x => x <= 0)
            )
            .Subscribe(x =>
            {
                if (x)
                {
                    this.visible.Value = true;
                }
                else
                {
                    this.visible.Value = false;
                }
            })
            .AddTo(disposable);

        view
            .ObserveClick()
            .Subscribe(_ =>
            {
                // Ignores clicks while an earlier batch is still in flight.
                if (coinCount.Value >= 1)
                {
                    return;
                }

                var queue = new Queue<Coin>();

                var gold = model.OfflineGold.Value;
                // Gold is split by GoldHelper.Split with arguments 10 and 0.1; each piece becomes
                // one queued coin and raises coinCount.
                foreach (var splitGold in GoldHelper.Split(gold, 10, 0.1f))
                {
                    var coin = new Coin
                    {
                        GoldAmount = splitGold
                    };
                    queue.Enqueue(coin);
                    coinCount.Value++;
                }

                // Any earlier drip is stopped before a new one starts; the interval adds one coin
                // to the view every 0.1 seconds until the queue is empty, so ten coins take about
                // a second.
                collectDisposable.Disposable = null;
                collectDisposable.Disposable = Observable.Interval(TimeSpan.FromSeconds(0.1))
                    .TakeWhile(__ => queue.Count >= 1)
                    .Subscribe(__ =>
                    {
                        view.Add(new OfflineGoldView.Coin
                        {
                            key = queue.Dequeue()
                        });
                    });
            })
            .AddTo(disposable);

        view
            .ObserveReceived()
            .Subscribe(x =>
            {
                var coin = x.key as Coin;
                // Keys that are not Coin are ignored. Gold leaves OfflineGold only as coins are
                // received, so the balance shrinks coin by coin and the button can return once
                // coinCount is back to 0 and gold remains.
                if (coin != null)
                {
                    model.OfflineGold.Value -= coin.GoldAmount;
                    model.MoneyInventory.GoldWallet.Add(new Gold(coin.GoldAmount));
                    coinCount.Value--;
                }
            })
            .AddTo(disposable);

        return disposable;
    }
}
