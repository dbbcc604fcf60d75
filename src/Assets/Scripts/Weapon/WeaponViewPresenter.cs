/*
 * Controls the main weapon screen. Footer button messages and the close button toggle its
 * visibility, and its other buttons send requests to other screens through MessageBroker.
 * Initialize creates the WeaponDownloader and visibleProperty and fills the static header text
 * before calling base.Initialize. OnLoaded binds the diamond balance and gacha availability and
 * wires the buttons into one composite. The nested DownloadDialogRequest is published as a confirm
 * dialog request, and its Response starts the download and closes the dialog on completion or
 * error.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using System.Collections.Generic;
using TapMonster;

public class WeaponViewPresenter : GameModelPresenterBase {
    static readonly Logger logger = new Logger("WeaponViewPresenter");

    const string HEADER_TITLE = "装備";

    public WeaponView view;

    ReactiveProperty<bool> visibleProperty;

    WeaponDownloader weaponDownloader;

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without a view the method returns before the downloader and visibleProperty are created
        // and before base.Initialize runs.
        if (!view) {
            logger.Warning("view is null", this);
            return;
        }

        weaponDownloader = new WeaponDownloader().AddTo(gameObject);

        visibleProperty = new ReactiveProperty<bool>(false).AddTo(gameObject);
        visibleProperty
            .Subscribe(x => {
                view.SetVisible(x);
            })
            .AddTo(gameObject);
        MessageBroker.Default
            .Receive<WeaponListViewRequest>()
            .Subscribe(_ => {
                // Plain assignment, so no emission occurs when the screen is already visible. The
                // edit button below publishes this same request, so this screen also shows while
                // the list panel opens.
                visibleProperty.Value = true;
            })
            .AddTo(gameObject);

        // Reflects the download state at setup only; a later completion is pushed by
        // DownloadDialogRequest.Response.
        view.SetDownloaded(weaponDownloader.IsDone.Value);
        view.SetTitle(HEADER_TITLE);

        // Left blank until OnLoaded binds the diamond wallet.
        view.SetDiamonds(string.Empty);
        view.SetGachaCost(WeaponGacha.PLAY_COST.ToString());
        
        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var compositeDisposable = new CompositeDisposable();

        // ダイヤ
        model.MoneyInventory.DiamondWallet
            .TakeWhileObjectExists(view)
            .Subscribe(amount => {
                // TakeWhileObjectExists ends this subscription once the view object is destroyed.
                view.SetDiamonds(NumberFormatter.ToString(amount.Value));
            })
            .AddTo(compositeDisposable);

        // フッター
        MessageBroker.Default
            .Receive<FooterButtonClickMessage>()
            .Subscribe(msg => {
                // The Weapons footer button toggles this screen; any other footer button hides it.
                if (msg.ButtonType == FooterButtonType.Weapons) {
                    visibleProperty.Value = !visibleProperty.Value;
                } else {
                    visibleProperty.Value = false;
                }
            }).AddTo(compositeDisposable);

        // 武器ガチャ
        model.WeaponGacha.PlayState
            .Select(state => state == WeaponGachaPlayState.Available)
            .DistinctUntilChanged()
            .Subscribe(x => {
                // DistinctUntilChanged drops repeats, so the view sees only changes in gacha
                // availability.
                view.SetGachaButtonEnabled(x);
            })
            .AddTo(compositeDisposable);

        // 閉じるボタン
        view.ObserveCloseClick()
            .Subscribe(_ => {
                visibleProperty.Value = false;
            })
            .AddTo(compositeDisposable);

        // ダウンロード
        view.ObserveDownloadClick()
            .Subscribe(_ => {
                // Published under IConfirmDialogRequest, so subscribers for that interface receive
                // it. The parent reference gives the dialog access to this presenter's downloader
                // and view.
                MessageBroker.Default.Publish<IConfirmDialogRequest>(new DownloadDialogRequest(this));
            })
            .AddTo(compositeDisposable);

        // ガチャボタン
        view.ObserveGachaClick()
            .Subscribe(_ => {
                MessageBroker.Default.Publish(WeaponGachaViewRequest.Default);
            })
            .AddTo(compositeDisposable);

        // 装備変更ボタン
        view.ObserveEditClick()
            .Subscribe(_ => {
                MessageBroker.Default.Publish(WeaponListViewRequest.Default);
            })
            .AddTo(compositeDisposable);

        // The cast selects the overload taking a sequence, so the result covers each subscription
        // in the composite.
        return StableCompositeDisposableReverse.Create((IEnumerable<IDisposable>)compositeDisposable);
    }

    /// <summary>
    /// Dialog content for the download prompt: a message-style dialog with a localized yes label
    /// and an empty no label.
    /// </summary>
    class DownloadDialogRequest : IConfirmDialogRequest {
        private WeaponViewPresenter parent;

        public DownloadDialogRequest(WeaponViewPresenter parent)
        {
            this.parent = parent;
        }

        public string Message {
            get {
                return Localization.Get("weapon_download_dialog_message");
            }
        }

        public ConfirmDialogView.DialogBtnType DialogButtonType {
            get {
                return ConfirmDialogView.DialogBtnType.Message;
            }
        }

        public string YesButtonName {
            get {
                return Localization.Get("weapon_download_dialog_yes");
            }
        }

        public string NoButtonName {
            get {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calling this starts the download. The first true IsDone closes the dialog and marks the
        /// view downloaded, while an error only closes it. Both watchers subscribe before Run, so
        /// they are in place even if Run reports synchronously. A true from result aborts the
        /// download and drops both watchers; false does nothing.
        /// </summary>
        public IDisposable Response(IObservable<bool> result)
        {
            var downloader = parent.weaponDownloader;
            var downloaderDone = downloader.IsDone
                .Where(x => x)
                .Take(1)
                .Subscribe(_ => {
                    MessageBroker.Default.Publish(ConfirmDialogCloseRequest.Default);
                    parent.view.SetDownloaded(true);
                });
            var error = downloader.ObserveError()
                .Subscribe(ex => {
                    MessageBroker.Default.Publish(ConfirmDialogCloseRequest.Default);
                });
            var downloadDisposable = StableCompositeDisposable.Create(downloaderDone, error);

            downloader.Run();

            var cancel = result
                .Subscribe( x => {
                    if (x) {
                        downloader.Abort();
                        downloadDisposable.Dispose();
                    }
                });
                
            return StableCompositeDisposable.Create(
                downloadDisposable,
                cancel
                );
        }
    }

}
