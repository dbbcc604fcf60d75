/*
 * Fills the prestige result dialog's three text labels and a grid of monster cells (one cell per
 * monster sprite name), and turns its buttons into event streams. Each stream is a subject created
 * by the first call to its Observe method and tied to this GameObject, so it is disposed when the
 * dialog is destroyed. A button handler publishes and plays a click sound only once its subject
 * exists; before anyone observes, a click does nothing. Show and Hide are empty, so whoever
 * instantiates the dialog creates and removes it.
 */
using System;
using UnityEngine;
using UniRx;

public class PrestigeResultUI : PrestigeResultView
{
    public UILabel noMonsterMessage;
    public UILabel hatching;
    public UILabel allBonus;
    public UILabel totalBonus;
    public UIGrid grid;
    public ResultMonsterCell resultMonsterCellPrefab;

    /// <summary>
    /// These stay null until the matching Observe method runs, which is what the handlers' null
    /// checks test.
    /// </summary>
    Subject<Unit> click;
    Subject<Unit> twitter;
    Subject<Unit> facebook;
	Subject<Unit> line;
	
    public override void Show()
    {
    }

    public override void Hide()
    {
    }

    public override void SetMonsters(bool[] isMana, string[] monsterSpriteNames, string[] eggSpriteNames)
    {
        grid.cellWidth = 160f;
        grid.cellHeight = 120f;
        grid.maxPerLine = 4;

        // The message is visible only when the name list is empty, in which case the loop adds no
        // cells.
        noMonsterMessage.gameObject.SetActive(monsterSpriteNames.Length == 0);
        // isMana and eggSpriteNames are read with the same index, so both must be at least as long
        // as monsterSpriteNames.
        for (int i = 0; i < monsterSpriteNames.Length; i++)
        {
            ResultMonsterCell obj = Instantiate(resultMonsterCellPrefab);
            obj.SetSpriteName(monsterSpriteNames[i], eggSpriteNames[i]);
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // grid.
            obj.transform.SetParent(grid.transform, false);
            obj.SetMana(isMana[i]);
        }

        // Layout runs once after all cells are parented; with four per line, six monsters give a
        // row of four and a row of two.
        grid.Reposition();
    }

    public override void SetHatching(string text)
    {
        hatching.text = text;
    }

    public override void SetAllBonus(string text)
    {
        allBonus.text = text;
    }

    public override void SetTotalBonus(string text)
    {
        totalBonus.text = text;
    }

    public override IObservable<Unit> ObserveClick()
    {
        // Later calls return the same subject, so every subscriber shares one stream.
        return click ?? (click = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveTwitter()
    {
        return twitter ?? (twitter = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveFacebook()
    {
        return facebook ?? (facebook = new Subject<Unit>().AddTo(gameObject));
    }

	public override IObservable<Unit> ObserveLine()
	{
		return line ?? (line = new Subject<Unit>().AddTo(gameObject));
	}

    #region UniRx

    public void OnClickNextStige()
    {
        if (click != null)
        {
            click.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    public void OnTwitter()
    {
        // ツイッター
        if (twitter != null)
        {
            twitter.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    public void OnFacebook()
    {
        // FaceBook
        if (facebook != null)
        {
            facebook.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

	public void OnLine()
	{
		// line
		if (line != null)
		{
			line.OnNext(Unit.Default);
			SE.Play("se_button");
		}
	}

    #endregion
}
