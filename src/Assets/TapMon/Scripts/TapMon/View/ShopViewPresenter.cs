/*
 * Drives the shop screen. A visible flag shows and hides the view, and footer and close clicks
 * change that flag. Clicking a list item either buys a store product after fetching a user token,
 * or buys and at once consumes an in-game perk. Initialize builds the flag, a fetch trigger and a
 * slot for purchase requests before handing over to the base class, and OnLoaded wires them to the
 * loaded GameModel. InitializeList fills the list once from the perk types found in the inventory,
 * and ViewItem redraws a row whenever GetChanges signals, at most once a frame and only while the
 * shop is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using UnityEngine.Purchasing;
using Logger = UniRx.Diagnostics.Logger;

public class ShopViewPresenter : GameModelPresenterBase
{
	const string HEADER_TITLE = "ショップ";

    public ShopView view;
    /// <summary>
    /// Starts false; GetChanges drops every row update while it is false.
    /// </summary>
    ReactiveProperty<bool> visible;
    /// <summary>
    /// Replays the latest show signal, so a store row that subscribes after the shop was first
    /// opened still asks for its product data at once.
    /// </summary>
    ReplaySubject<Unit> fetchTrigger;
    /// <summary>
    /// Holds at most one pending token fetch and purchase; assigning a new one disposes the
    /// previous one.
    /// </summary>
    SerialDisposable fetchDisposable;

    static readonly Logger logger = new Logger("ShopViewPresenter");

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        if (!view)
        {
            logger.Warning("view is null", this);
            return;
        }

        var disposables = new CompositeDisposable();

        visible = new ReactiveProperty<bool>(false).AddTo(disposables);
        // A ReactiveProperty pushes its current value on subscribe, so the view is hidden right
        // away.
        visible
        .Subscribe(x => {
            if (x) {
                view.Show();
            } else {
                view.Hide();
            }
        })
        .AddTo(disposables);

        MyStore.Current.Initialize();

        fetchTrigger = new ReplaySubject<Unit>(1).AddTo(disposables);
        // Each time the shop opens, store rows whose product data is still missing get another
        // chance to load it.
        visible
            .Where(x => x)
            .AsUnitObservable()
            .Subscribe(_ => fetchTrigger.OnNext(Unit.Default))
            .AddTo(disposables);
        fetchDisposable = new SerialDisposable().AddTo(disposables);

        // Everything made here is disposed together with the game object.
        StableCompositeDisposableReverse.Create(disposables).AddTo(gameObject);
		view.SetHeader(string.Empty, HEADER_TITLE);

        // OnLoaded uses visible, fetchTrigger and fetchDisposable, so they are made before this
        // call; when the view is missing the method returns earlier and never reaches it.
        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var disposables = new CompositeDisposable();

        model.MoneyInventory.DiamondWallet
        .Subscribe(amount =>
        {
            view.SetHeader(NumberFormatter.ToString(amount.Value), HEADER_TITLE);
        })
        .AddTo(disposables);

        // The Perks footer button toggles the shop and any other footer button closes it: shown
        // plus Perks gives hidden, and hidden plus another tab stays hidden.
        MessageBroker.Default.Receive<FooterButtonClickMessage>()
        .Subscribe(msg =>
        {
            if (msg.ButtonType == FooterButtonType.Perks){
                visible.Value = !visible.Value;
            } else {
                visible.Value = false;
            }
        })
        .AddTo(disposables);

        view.ObserveCloseClick()
        .Subscribe(_ => visible.Value = false)
        .AddTo(disposables);

        view.ObserveClick()
        .Subscribe(item =>
        {
            var itemType = model.PerkTypeProvider.Get(item.id);
            // A ProductId marks a store product bought through MyStore; without one the item is an
            // in-game perk.
            if (itemType.ProductId != null) {
                // Disposes an earlier fetch before starting a new one, so an earlier click whose
                // token has not arrived yet never reaches Buy.
                fetchDisposable.Disposable = null;
                fetchDisposable.Disposable = model.User.FetchUserToken(true)
                .Subscribe(_ =>
                {
                    var product = MyStore.Current.GetProduct(itemType.ProductId);

                    product.Buy();
                });
            } else {
                var perk = model.PerkInventory.ItemsForIds[itemType.Id];

                // The perk is bought and then consumed at once, with a context that carries no
                // receipt.
                perk.BuyCommand.Execute();

                perk.ConsumeCommand.Execute(new ConsumeContext(null));

            }
        })
        .AddTo(disposables);

        InitializeList(model)
        .AddTo(disposables);

        return StableCompositeDisposableReverse.Create(disposables);
    }

    /// <summary>
    /// Context handed to ConsumeCommand: it supplies the receipt given to the constructor and
    /// ignores every result, error and completion.
    /// </summary>
    class ConsumeContext : IObserver<Unit>, IPerkConsumeContext
    {
        public ConsumeContext(string receipt)
        {
            this.receipt = receipt;
        }
        string receipt;
        public string Receipt {
            get { return receipt; }
        }

        public void OnNext(Unit _) { }
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    /// <summary>
    /// Builds the rows and their update subscriptions; disposing the returned group ends them all.
    /// </summary>
    IDisposable InitializeList(GameModel model)
    {
        var group = new CompositeDisposable();

        var list = new List<ShopListModel>();
        // Fires once, after SetList, so no row subscription can fetch or call ChangeModel before
        // the list exists in the view.
        var listReady = new Subject<Unit>();
        var dict = new Dictionary<string, SerialDisposable>();
        model.PerkTypeProvider.AllObjects().ForEachWithIndex((perkType, index) =>
        {
            // Every perk type gets a slot, but only types found in the inventory get a row and
            // subscriptions.
            dict[perkType.Id] = new SerialDisposable().AddTo(group);
            PerkModel perk;
            if (model.PerkInventory.ItemsForIds.TryGetValue(perkType.Id, out perk)) {
                list.Add(ViewItem(perk));
                IDisposable sub;
                if (perkType.ProductId != null) {
                    var product = MyStore.Current.GetProduct(perkType.ProductId);

                    // Once the list is ready, each show signal asks the store for this product's
                    // data until InnerProduct is set; the first trigger after loading ends the
                    // subscription.
                    sub = listReady
                    .ContinueWith(_ => fetchTrigger)
                    .TakeWhile(_ => product.InnerProduct.Value == null)
                    .Subscribe(_ =>
                    {
                        product.FetchInnerProduct();
                    });
                } else {
                    sub = Disposable.Empty;
                }
                var sub2 = listReady
                .ContinueWith(_ => GetChanges(perk))
                .Subscribe(_ =>
                {
                    // index is the perk type's position in AllObjects, passed to ChangeModel as
                    // the row position.
                    view.ChangeModel(index, ViewItem(perk));
                });

                dict[perkType.Id].Disposable = StableCompositeDisposable.Create(sub, sub2);
            }
        });
        view.SetList(list.ToArray());
        listReady.OnNext(Unit.Default);
        listReady.OnCompleted();

        // The list is built once, so any later add, replace, remove or reset in the inventory
        // throws NotSupportedException.
        model.PerkInventory.Items.ObserveAdd()
        .Subscribe(_ => { throw new NotSupportedException(); })
        .AddTo(group);
        model.PerkInventory.Items.ObserveReplace()
        .Subscribe(_ => { throw new NotSupportedException(); })
        .AddTo(group);
        model.PerkInventory.Items.ObserveRemove()
        .Subscribe(_ => { throw new NotSupportedException(); })
        .AddTo(group);
        model.PerkInventory.Items.ObserveReset()
        .Subscribe(_ => { throw new NotSupportedException(); })
        .AddTo(group);
        return group;
    }

    /// <summary>
    /// Three cases. A store product with loaded data shows its localized price and is enabled only
    /// while its buy state is Available. A store product still loading shows a placeholder cost and
    /// is disabled. An in-game perk shows its numeric cost and follows its own buy state. Texts
    /// come from UserInfo keys, with empty defaults.
    /// </summary>
    ShopListModel ViewItem(PerkModel perk)
    {
        if (perk.ItemType.ProductId != null) {
            var product = MyStore.Current.GetProduct(perk.ItemType.ProductId);
            var innerProduct = product.InnerProduct.Value;
            if (innerProduct != null) {
                return new ShopListModel
                {
                    id = perk.ItemType.Id,
                    spriteName = perk.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty) as string,
                    name = perk.ItemType.UserInfo.GetValueOrDefault("name", string.Empty) as string,
                    info = perk.ItemType.UserInfo.GetValueOrDefault("description", string.Empty) as string,
                    cost = innerProduct.metadata.localizedPriceString,
                    isDiamond = true,
                    enable = product.BuyState.Value == MyProductBuyState.Available
                };
            } else {
                return new ShopListModel
                {
                    id = perk.ItemType.Id,
                    spriteName = perk.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty) as string,
                    name = perk.ItemType.UserInfo.GetValueOrDefault("name", string.Empty) as string,
                    info = perk.ItemType.UserInfo.GetValueOrDefault("description", string.Empty) as string,
                    cost = "読込中",
                    isDiamond = true,
                    enable = false
                };
            }
        } else {
            string formattedDesc;
            // For GoldRush the description is a format string whose {0} is filled with the
            // formatted gold amount.
            if (perk.SkillSlot.Skill is Skills.GoldRush) {
                formattedDesc = string.Format(perk.ItemType.UserInfo.GetValueOrDefault("description", string.Empty) as string, NumberFormatter.ToString(((Skills.GoldRush)perk.SkillSlot.Skill).GoldAmount.Value));
            } else {
                formattedDesc = perk.ItemType.UserInfo.GetValueOrDefault("description", string.Empty) as string;
            }
            return new ShopListModel
            {
                id = perk.ItemType.Id,
                spriteName = perk.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty) as string,
                name = perk.ItemType.UserInfo.GetValueOrDefault("name", string.Empty) as string,
                info = formattedDesc,
                cost = perk.Cost.Value.Value.ToString(),
				isDiamond = false,
                enable = perk.BuyState.Value == PerkBuyState.Available
            };
        }
    }

    /// <summary>
    /// Signals when a row may need redrawing: the shop opening and buy-state changes, plus cost and
    /// gold-amount changes for perks. Signals while hidden are dropped, and BatchFrame merges those
    /// within one frame, so opening the shop while the cost changes gives a single redraw.
    /// </summary>
    IObservable<Unit> GetChanges(PerkModel perk)
    {
        IObservable<Unit> visibleChanged;
        if (perk.ItemType.ProductId != null) {
            visibleChanged = visible
            .Where(x => x)
            .AsUnitObservable();
            var buyStateChanged = MyStore.Current.GetProduct(perk.ItemType.ProductId).BuyState
            .AsUnitObservable();
            return Observable.Merge(visibleChanged, buyStateChanged)
            .Where(_ => visible.Value)
            .BatchFrame();
        } else {
			var skill = perk.SkillSlot.Skill as Skills.GoldRush;
			IObservable<Unit> goldAmount;
			if (skill != null) {
				goldAmount = skill.GoldAmount.AsUnitObservable();
			} else {
				// Perks without GoldRush add nothing to the merge.
				goldAmount = Observable.Never<Unit>();
			}
            visibleChanged = visible
            .Where(x => x)
            .AsUnitObservable();
            var costChanged = perk.Cost.AsUnitObservable();
            var buyStateChanged = perk.BuyState.AsUnitObservable();
            return Observable.Merge(visibleChanged, costChanged, buyStateChanged, goldAmount)
            .Where(_ => visible.Value)
            .BatchFrame();
        }
    }
}
