/*
 * Drives the prestige confirmation dialog: it sets the stage and level bonus labels, reports the
 * player's choice on a bool stream and reports egg clicks on a Unit stream. Confirming does not
 * publish at once. OnPrestige hands this object to the scene's ScreenEffect to play the prestige
 * effect, and OnPrestigeEffectEnd, called when that effect finishes, publishes true. Cancel
 * publishes false immediately.
 */
using System;
using UnityEngine;
using UniRx;

/// <summary>
/// 転生ダイアログ
/// </summary>
public class PrestigeUI : PrestigeView
{
    public UILabel stageBonus;
    public UILabel levelBonus;
    public UILabel monsterBonus;

    Subject<bool> click;
    Subject<Unit> eggClick;

    public override void Show()
    {
    }

    public override void Hide()
    {
    }

    public override void SetStageBonus(string text)
    {
        stageBonus.text = text;
    }

    public override void SetLevelBonus(string text)
    {
        levelBonus.text = text;
    }

    public override void SetMonsterBonus(string text)
    {
    }

    public override IObservable<bool> ObserveResult()
    {
        return click ?? (click = new Subject<bool>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveEggClick()
    {
        return eggClick ?? (eggClick = new Subject<Unit>().AddTo(gameObject));
    }

    #region unirx

    public void OnPrestige()
    {
        ScreenEffect effect = FindObjectOfType<ScreenEffect>();
        // Without a ScreenEffect in the scene the confirm button does nothing, and no result is
        // ever published.
        if (effect != null)
        {
            effect.PlayPrestige(this);
            SE.Play("se_rebirth");
        }
    }

    // 演出が終わったらここが呼ばれる
    public void OnPrestigeEffectEnd()
    {
        if (click != null)
        {
            // The result goes out before the ScreenEffect is told the effect has ended. If nobody
            // observes the result, that notification is skipped too.
            click.OnNext(true);
            ScreenEffect effect = FindObjectOfType<ScreenEffect>();
            effect.OnPrestigeEffectEnd();
        }
    }

    public void OnCancel()
    {
        //No
        if (click != null)
        {
            click.OnNext(false);
            SE.Play("se_negative");
        }
    }

    public void OnEggClick()
    {
        //卵
        if (eggClick != null)
        {
            eggClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    #endregion
}
