/*
 * Drives the settings dialog: it shows the on/off states for BGM, sound effects and push
 * notifications, the diamond counts, the user id and a transfer code panel, and publishes each
 * button press on its own Unit stream. Each stream is a subject made by the first call to its
 * Observe method and disposed with this GameObject. The matching On handler publishes only if that
 * subject exists, and then plays a click sound. The three toggle handlers play se_footer_button,
 * the two legal-notice handlers play nothing, and the rest play se_button. No handler changes what
 * the dialog shows; a subscriber has to call the Set methods or Hide in response.
 */
using System;
using UnityEngine;
using UniRx;

/// <summary>
/// 設定ダイアログ
/// </summary>
public class SettingDialogUI : SettingDialogView
{
    /// <summary>
    /// Each setting has an On and an Off object, and its Set method keeps exactly one of the pair
    /// active.
    /// </summary>
    public GameObject bgmOn;
    public GameObject bgmOff;
    public GameObject seOn;
    public GameObject seOff;
    public GameObject pushOn;
    public GameObject pushOff;
    //保証ダイヤ
    public UILabel compensationDiamond;
    //無料ダイヤ
    public UILabel freeDiamond;
    public UILabel userId;

    // トランスファーコード
    public GameObject transferCodeUI;
    public UILabel transferCode;
    public UILabel codeInfo;
    public UILabel codeDate;

    /// <summary>
    /// Every subject stays null until its Observe method is called, which is what the null checks
    /// in the handlers test.
    /// </summary>
    Subject<Unit> bgmClick;
    Subject<Unit> seClick;
    Subject<Unit> pushClick;
    Subject<Unit> codeClick;
    Subject<Unit> inqueryClick;
    Subject<Unit> fundSettlementLawClick;
    Subject<Unit> specificTradeLawClick;
    Subject<Unit> closeClick;

    Subject<Unit> updateClick;
    Subject<Unit> codeCloseClick;
    Subject<Unit> copyClick;

    /// <summary>
    /// 表示された
    /// </summary>
    public override void Show()
    {
    }

    /// <summary>
    /// （非）表示された
    /// </summary>
    public override void Hide()
    {
    }

    public override void ShowTransferCode()
    {
        // Only the transfer code panel is toggled; the rest of the dialog stays as it is.
        transferCodeUI.SetActive(true);

    }

    public override void HideTransferCode()
    {
        transferCodeUI.SetActive(false);

    }

    public override void SetBGM(bool on)
    {
        // For example, SetBGM(false) hides bgmOn and shows bgmOff. Reading gameObject on a
        // GameObject returns that same object.
        bgmOn.gameObject.SetActive(on);
        bgmOff.gameObject.SetActive(!on);
    }

    public override void SetSE(bool on)
    {
        seOn.gameObject.SetActive(on);
        seOff.gameObject.SetActive(!on);
    }

    public override void SetPush(bool on)
    {
        pushOn.gameObject.SetActive(on);
        pushOff.gameObject.SetActive(!on);
    }

    public override void SetCompensationDiamond(string num)
    {
        // The text is shown exactly as passed, so the caller does any number formatting.
        compensationDiamond.text = num;
    }

    public override void SetFreeDiamond(string num)
    {
        freeDiamond.text = num;
    }

    public override void SetUserId(string id)
    {
        userId.text = id;
    }

    public override void SetTransferCode(string code)
    {
        transferCode.text = code;
    }

    public override void SetCodeDateTime(string date)
    {
        codeDate.text = date;
    }

    public override IObservable<Unit> ObserveBGMClick()
    {
        // Later calls return the same subject, so all subscribers share one stream. AddTo disposes
        // the subject when this GameObject is destroyed.
        return bgmClick ?? (bgmClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveSEClick()
    {
        return seClick ?? (seClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObservePushClick()
    {
        return pushClick ?? (pushClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveCodeClick()
    {
        return codeClick ?? (codeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveFundSettlementLawClick()
    {
        return fundSettlementLawClick ?? (fundSettlementLawClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveSpecificTradeLawClick()
    {
        return specificTradeLawClick ?? (specificTradeLawClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveInqueryClick()
    {
        return inqueryClick ?? (inqueryClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveUpdateClick()
    {
        return updateClick ?? (updateClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveCopyClick()
    {
        return copyClick ?? (copyClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveCodeCloseClick()
    {
        return codeCloseClick ?? (codeCloseClick = new Subject<Unit>().AddTo(gameObject));
    }

    #region UniRx

    /// <summary>BGM切り替え</summary>
    public void OnBGMClick()
    {
        //Observerにいいよって通知
        if (bgmClick != null)
        {
            // Only the event is published; the BGM icons change only when a subscriber calls
            // SetBGM.
            bgmClick.OnNext(Unit.Default);
            SE.Play("se_footer_button");
        }
    }

    /// <summary>SE切り替え</summary>
    public void OnSEClick()
    {
        if (seClick != null)
        {
            seClick.OnNext(Unit.Default);
            SE.Play("se_footer_button");
        }
    }

    /// <summary>プッシュ通知切り替え</summary>
    public void OnPusClick()
    {
        if (pushClick != null)
        {
            pushClick.OnNext(Unit.Default);
            SE.Play("se_footer_button");
        }
    }

    /// <summary>引き継ぎコード表示</summary>
    public void OnCodeClick()
    {
        if (codeClick != null)
        {
            codeClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    /// <summary>引き継ぎ問い合わせ対応</summary>
    public void OnInqueryClick()
    {
        if (inqueryClick != null)
        {
            inqueryClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    public void OnFundSettlementLawClick()
    {
        // Unlike the other handlers, this one and OnSpecificTradeLawClick play no sound.
        if (fundSettlementLawClick != null)
        {
            fundSettlementLawClick.OnNext(Unit.Default);
        }
    }

    public void OnSpecificTradeLawClick()
    {
        if (specificTradeLawClick != null)
        {
            specificTradeLawClick.OnNext(Unit.Default);
        }
    }

    /// <summary>设定画面を閉じる</summary>
    public void OnCloseClick()
    {
        if (closeClick != null)
        {
            // Closing only publishes the event; the dialog stays until something calls Hide.
            closeClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    public void OnUpdateClick()
    {
        if (updateClick != null)
        {
            updateClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    /// <summary>copyボタン</summary>
    public void OnCopyClick()
    {
        if (copyClick != null)
        {
            // Nothing is copied here; only the event goes out.
            copyClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    /// <summary>コードを閉じる</summary>
    public void OnCodeCloseClick()
    {
        if (codeCloseClick != null)
        {
            codeCloseClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    #endregion
}
