/*
 * Shows a weapon gacha behind a confirm dialog. A WeaponGachaViewRequest message publishes a
 * ConfirmDialogRequest, and its Response plays the gacha on yes and closes the view on no.
 * PlayGacha fills the view with the result and subscribes it to diamonds, play state and buttons.
 * Those subscriptions are held in viewDisposable, so each new play or close disposes the previous
 * ones. The view's gacha button starts the confirm cycle again.
 */
using System;
using UniRx;
using TapMonster;

public class WeaponGachaViewPresenter : GameModelPresenterBase {
  public WeaponGachaView view;

  class ConfirmDialogRequest : IConfirmDialogRequest {
    WeaponGachaViewPresenter parent;
    GameModel model;
    /// <summary>
    /// True when the request comes from the open view, so a yes closes it before playing again.
    /// </summary>
    bool reshowView;

    public ConfirmDialogRequest(
        WeaponGachaViewPresenter parent,
        GameModel model,
        bool reshowView) {
      this.parent = parent;
      this.model = model;
      this.reshowView = reshowView;
    }

    public string Message {
      get { return string.Format(Localization.Get("weapon_gacha_confirm_message_format"), WeaponGacha.PLAY_COST); }
    }

    public ConfirmDialogView.DialogBtnType DialogButtonType {
      get { return ConfirmDialogView.DialogBtnType.Confirm; }
    }

    public string YesButtonName {
      get { return Localization.Get("weapon_gacha_confirm_yes"); }
    }

    public string NoButtonName {
      get { return Localization.Get("weapon_gacha_confirm_no"); }
    }

    public IDisposable Response(IObservable<bool> result) {
      return result.Subscribe(ok => {
        if (ok) {
          if (reshowView) {
            parent.CloseGacha();
          }

          parent.PlayGacha(model);
        } else {
          parent.CloseGacha();
        }
      });
    }
  }

  SerialDisposable viewDisposable;
  protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel) {
    // Tied to this GameObject's lifetime, so the current view subscriptions are disposed when it
    // is destroyed.
    this.viewDisposable = new SerialDisposable().AddTo(this.gameObject);
    base.Initialize(gameModel);
  }

  protected override IDisposable OnLoaded(GameModel model) {
    return MessageBroker.Default.Receive<WeaponGachaViewRequest>().Subscribe(_ => {
      MessageBroker.Default.Publish<IConfirmDialogRequest>(new ConfirmDialogRequest(this, model, false));
    });
  }

  void PlayGacha(GameModel model) {
    // Disposes the previous view's subscriptions before playing; if Play fails, the view is hidden
    // and nothing is subscribed.
    viewDisposable.Disposable = null;
    WeaponType type;
    int runes;
    bool played = model.WeaponGacha.Play(out type, out runes);
    if (!played) {
      view.SetVisible(false);
      viewDisposable.Disposable = null;
      return;
    }

    var disposable = new CompositeDisposable();

    view.SetVisible(true);
    view.SetTreasureBoxType(ToTreasureBoxType(type.Rarity));
    // A result with no runes shows the weapon; otherwise it shows the rune count, so 3 runes
    // display as "x3".
    if (runes <= 0) {
      view.SetResultType(WeaponGachaView.ResultType.Weapon);
    } else {
      view.SetResultType(WeaponGachaView.ResultType.Runes);
      view.SetRunes("x" + runes);
    }
    view.SetCost(WeaponGacha.PLAY_COST.ToString());
    view.SetWeaponName(type.Name);
    // A missing "icon" entry yields just ".png".
    view.SetWeaponSpriteName((string)type.UserInfo.GetValueOrDefault("icon", string.Empty) + ".png");
    view.SetWeaponRarity(ToWeaponRarity(type.Rarity));

    model.MoneyInventory.DiamondWallet
        .Subscribe(diamonds => view.SetDiamonds(NumberFormatter.ToString(diamonds.Value)))
        .AddTo(disposable);

    model.WeaponGacha.PlayState
        .Select(state => state == WeaponGachaPlayState.Available)
        .DistinctUntilChanged()
        .Subscribe(x => view.SetGachaButtonEnabled(x))
        .AddTo(disposable);

    view.ObserveOkClick()
        .Subscribe(__ => CloseGacha())
        .AddTo(disposable);

    view.ObserveGachaClick()
        .Subscribe(__ => {
          MessageBroker.Default.Publish<IConfirmDialogRequest>(new ConfirmDialogRequest(this, model, true));
        })
        .AddTo(disposable);

    viewDisposable.Disposable = disposable;
  }

  void CloseGacha() {
    view.SetVisible(false);
    viewDisposable.Disposable = null;
  }

  WeaponGachaView.TreasureBoxType ToTreasureBoxType(int rarity) {
    switch (rarity) {
      case 2: return WeaponGachaView.TreasureBoxType.Red;
      case 3: return WeaponGachaView.TreasureBoxType.Purple;
      case 4: return WeaponGachaView.TreasureBoxType.Gold;
      // Only rarities 2 to 4 have a box and a rarity; any other rarity throws here and in
      // ToWeaponRarity.
      default: throw new InvalidOperationException();
    }
  }

  WeaponGachaView.WeaponRarity ToWeaponRarity(int rarity) {
    switch (rarity) {
      case 2: return WeaponGachaView.WeaponRarity.Two;
      case 3: return WeaponGachaView.WeaponRarity.Three;
      case 4: return WeaponGachaView.WeaponRarity.Four;
      default: throw new InvalidOperationException();
    }
  }
}

public class WeaponGachaViewRequest {
  /// <summary>
  /// Shared instance for publishing requests without allocating one each time.
  /// </summary>
  public static readonly WeaponGachaViewRequest Default = new WeaponGachaViewRequest();
}
