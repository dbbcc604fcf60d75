/*
 * Offers one-off grant dialogs behind an info button, checked once the game model is loaded and
 * again each time the app resumes. Reload asks GetDialogDatas which grants are pending. If any
 * are, it shows the button and wires its click to a coroutine that walks the dialogs in turn. Each
 * dialog waits for its OK click before applying its grant. The button's subscriptions live in a
 * SerialDisposable, so each Reload that finds grants replaces the previous wiring.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NguiTriggers;
using UniRx;
using UnityEngine;

public class InfoDialogPresenter : GameModelPresenterBase
{
    public InfoDialogView view = default(InfoDialogView);

    public GameObject infoButton = default(GameObject);

    GameModel model;
    SerialDisposable onLoadedDisposable;

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Stays hidden until Reload finds at least one pending grant.
        infoButton.SetActive(false);

        onLoadedDisposable = new SerialDisposable().AddTo(gameObject);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        // Kept so that later Reloads on resume can check grants again; nothing needs disposing on
        // unload, hence Disposable.Empty.
        this.model = model;

        Reload();

        return Disposable.Empty;
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            Reload();
        }
    }

    void Reload()
    {
        // Skipped before the model loads and while a dialog is open, so resuming mid-dialog
        // neither rewires the button nor restarts the sequence.
        if (model == null || view.GetVisible())
        {
            return;
        }
        
        // GetDialogDatas is a lazy iterator: Any() runs it once, and ShowDialogs runs it again,
        // checking each condition afresh at that point.
        var datas = GetDialogDatas(model);

        if (datas.Any())
        {
            onLoadedDisposable.Disposable = null;

            infoButton.SetActive(true);

            var group = new CompositeDisposable();

            infoButton.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    // Hiding the button on click stops the sequence from starting twice; the
                    // coroutine belongs to the group and stops if a later Reload replaces it.
                    infoButton.SetActive(false);

                    Observable.FromCoroutine(() => ShowDialogs(model, datas))
                        .Subscribe()
                        .AddTo(group);
                })
                .AddTo(group);
            
            onLoadedDisposable.Disposable = group;
        }
    }

    IEnumerator ShowDialogs(GameModel model, IEnumerable<InfoDialogData> datas)
    {
        foreach (var d in datas)
        {
            view.SetVisible(true);
            view.SetTitle(d.Title);
            view.SetMessage(d.Message);
            view.SetOKButtonText(d.OKButtonText);

            // Waits for exactly one OK click; the grant runs only after it, and the dialog hides
            // before the next one appears.
            yield return view.ObserveOKButtonClick()
                .Take(1)
                .ToYieldInstruction();

            d.ClickHandler();

            view.SetVisible(false);
        }
    }

    private IEnumerable<InfoDialogData> GetDialogDatas(GameModel model)
    {
        if (model.Misc.Wabi102_CanReceive())
        {
            if (1 <= model.Misc.Wabi102_PrestigeCount.Value)
            {
                // Mana scales with the prestige count: a count of 3 gives 50 * 3 = 150 mana
                // alongside 100 diamonds.
                var mana = 50 * model.Misc.Wabi102_PrestigeCount.Value;
                yield return new InfoDialogData
                {
                    Title = "運営より",
                    Message = string.Format("以前のバージョンで発生した不具合により、ご迷惑をおかけしたことをお詫び申し上げます。\n\n運営よりダイアモンドが {0} 個届きました。\n運営よりマナが {1} 個届きました。\n\n※マナの数はお客様の転生回数に応じて計算しております。", 100, mana),
                    OKButtonText = "受け取る",
                    ClickHandler = () =>
                    {
                        model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(100));
                        model.MoneyInventory.ManaWallet.Add(new Mana(mana));
                        // The received flag is set before the save, so that save records the flag
                        // together with the added currency.
                        model.Misc.Wabi102_IsReceived.Value = true;
                        model.SaveImmediate();
                    }
                };
            }
            else
            {
                yield return new InfoDialogData
                {
                    Title = "運営より",
                    Message = string.Format("以前のバージョンで発生した不具合により、ご迷惑をおかけしたことをお詫び申し上げます。\n\n運営よりダイアモンドが {0} 個\n届きました。", 100),
                    OKButtonText = "受け取る",
                    ClickHandler = () =>
                    {
                        model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(100));
                        model.Misc.Wabi102_IsReceived.Value = true;
                        model.SaveImmediate();
                    }
                };
            }
        }

        // This check is independent of the first one, so both grants can appear in one sequence.
        if (model.Misc.Wabi105_CanReceive())
        {
            yield return new InfoDialogData
            {
                Title = "運営より",
                Message = string.Format("以前のバージョンで発生した不具合により、ご迷惑をおかけしたことをお詫び申し上げます。\n\n運営よりダイアモンドが {0} 個\n届きました。", 300),
                OKButtonText = "受け取る",
                ClickHandler = () =>
                {
                    model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(300));
                    model.Misc.Wabi105_IsReceived.Value = true;
                    model.SaveImmediate();
                }
            };
        }
    }

    /// <summary>
    /// One dialog's texts and the action that runs after its OK button is clicked.
    /// </summary>
    class InfoDialogData
    {
        public string Title;
        public string Message;
        public string OKButtonText;
        public Action ClickHandler;
    }
}
