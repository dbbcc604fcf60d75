/*
 * Creates the settings dialog only when it is shown. Show loads the Dialogs/Dialog_setting prefab
 * from Resources, parents it under this object with its local layout kept, and stores its
 * SettingDialogUI. Every other member forwards to that instance unchanged, so Show must run first.
 * Hide destroys the instance, and Unity's overloaded null comparison then makes the field read as
 * null, so the next Show builds a new dialog.
 */
using System;
using UnityEngine;
using UniRx;

public class SettingDialogUILoader : SettingDialogView
{
    SettingDialogUI obj;

    public override void Show()
    {
        if (obj == null)
        {
            // GetComponent returns null if the prefab has no SettingDialogUI, and then every
            // forwarded call fails.
            obj = ((GameObject)Instantiate(Resources.Load("Dialogs/Dialog_setting"))).GetComponent<SettingDialogUI>();
            obj.transform.SetParent(this.transform, false);
        }
    }

    public override void Hide()
    {
        if (obj != null)
        {
            // Destruction is deferred until after the current Update loop, so a Show in the same
            // frame still sees the old instance and creates nothing.
            Destroy(obj.gameObject);
        }
    }

    public override void ShowTransferCode()
    {
        obj.ShowTransferCode();
    }
    public override void HideTransferCode()
    {
        obj.HideTransferCode();
    }

    public override void SetBGM(bool on)
    {
        obj.SetBGM(on);
    }

    public override void SetSE(bool on)
    {
        obj.SetSE(on);
    }

    public override void SetPush(bool on)
    {
        obj.SetPush(on);
    }

    public override void SetCompensationDiamond(string num)
    {
        obj.SetCompensationDiamond(num);
    }

    public override void SetFreeDiamond(string num)
    {
        obj.SetFreeDiamond(num);
    }

    public override void SetUserId(string id)
    {
        obj.SetUserId(id);
    }

    public override void SetTransferCode(string code)
    {
        obj.SetTransferCode(code);
    }

    public override void SetCodeDateTime(string date)
    {
        obj.SetCodeDateTime(date);
    }

    public override IObservable<Unit> ObserveBGMClick()
    {
        // Subscriptions belong to the current instance, and its subjects are disposed with it on
        // Hide, so callers must subscribe again after each Show.
        return obj.ObserveBGMClick();
    }

    public override IObservable<Unit> ObserveSEClick()
    {
        return obj.ObserveSEClick();
    }

    public override IObservable<Unit> ObservePushClick()
    {
        return obj.ObservePushClick();
    }

    public override IObservable<Unit> ObserveCodeClick()
    {
        return obj.ObserveCodeClick();
    }

    public override IObservable<Unit> ObserveInqueryClick()
    {
        return obj.ObserveInqueryClick();
    }

    public override IObservable<Unit> ObserveFundSettlementLawClick()
    {
        return obj.ObserveFundSettlementLawClick();
    }

    public override IObservable<Unit> ObserveSpecificTradeLawClick()
    {
        return obj.ObserveSpecificTradeLawClick();
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        return obj.ObserveCloseClick();
    }

    public override IObservable<Unit> ObserveUpdateClick()
    {
        return obj.ObserveUpdateClick();
    }

    public override IObservable<Unit> ObserveCopyClick()
    {
        return obj.ObserveCopyClick();
    }

    public override IObservable<Unit> ObserveCodeCloseClick()
    {
        return obj.ObserveCodeCloseClick();
    }
}
