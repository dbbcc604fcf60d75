/*
 * Updates the header: coin, diamond and stage labels with icons repositioned from measured widths,
 * the area name and thumbnail, the monster name and HP bar, and the boss battle and leave buttons.
 * A diamond panel animation plays open or close only when its state changes. Button presses go out
 * through subjects created on the first Observe call, and both boss buttons feed the same subject.
 */
using UnityEngine;
using UniRx;

public class HeaderUI : HeaderView
{

    public UISprite coinIcon;
    public UILabel coin;

    public UILabel area;

    public UILabel stage;
 
    public Animator diamondBase;
    public UISprite diamondIcon;
    public UILabel diamond;
    public UISprite stagePanel;

    // エリアのテクスチャ
    public UITexture areathumb;

    public UISprite battle;
    public UISprite leave;

    public GameObject monsterHpParent;
    public UILabel monsterName;
    public UILabel monsterHp;
    public UISprite hpBar;

    Subject<Unit> bossButtonClick;
    Subject<Unit> settingButtonClick;
    Subject<Unit> leaderboardButtonClick;
    Subject<Unit> eggButtonClick;

    /// <summary>
    /// Tracks which diamond animation played last, so repeated OpenDiamond or CloseDiamond calls do
    /// not restart it.
    /// </summary>
    bool openDiamond = false;

    public override void SetCoinNum(string numStr)
    {
        coin.text = numStr;

        // アイコンと数字の位置調整
        var iconMargin = 4f;
        // Widths are read after the text is set, so the layout uses the new label size.
        var iconW = coinIcon.width;
        var coinW = coin.width;

        var iconPos = coinIcon.transform.localPosition;
        // Centres icon and number as one row with a 4-unit gap. With iconW 30 and coinW 60, the
        // icon x is -(45 - 15) + 2 = -28 and the coin x is -28 + 15 + 30 + 4 = 21, so the row
        // spans -43 to 51.
        iconPos.x = -((iconW + coinW) / 2 - iconW / 2) + iconMargin / 2f;
        coinIcon.transform.localPosition = iconPos;

        var coinPos = coin.transform.localPosition;
        coinPos.x = iconPos.x + iconW / 2 + coinW / 2 + iconMargin;
        coin.transform.localPosition = coinPos;
    }

    public override void SetAreaName(string areaName)
    {
        area.text = areaName;
    }

    public override void SetStageName(string stageName)
    {
        stage.text = stageName;

        // Right-aligns the stage label on x = 0 and puts the panel sprite to its left. With a text
        // width of 80 and a panel width of 100, the text x is -40 and the panel x is -40 - 40 -
        // 100 = -180.
        var stageW = stagePanel.width;
        var stageText = stage.width;

        var stagePos = stagePanel.transform.localPosition;
        var stageTextPos = stage.transform.localPosition;

        // ステージ表示の右揃え
        stageTextPos.x = -(stageText / 2);
        stage.transform.localPosition = stageTextPos;

        stagePos.x = stageTextPos.x - stageText / 2 - stageW;
        stagePanel.transform.localPosition = stagePos;
    }

    public override void SetDiamondNum(string numStr)
    {
        diamond.text = numStr;

        // Uses the same right alignment as the stage label. With diamondW 50 and iconW 30, the
        // number sits at -25 and the icon at -25 - 25 - 30 = -80.
        var iconW = diamondIcon.width;
        var diamondW = diamond.width;

        var iconPos = diamondIcon.transform.localPosition;
        var diamondPos = diamond.transform.localPosition;

        // 右揃え
        diamondPos.x = -(diamondW / 2);
        diamond.transform.localPosition = diamondPos;
        
        iconPos.x = diamondPos.x - diamondW / 2 - iconW;
        diamondIcon.transform.localPosition = iconPos;
    }

    public void OpenDiamond()
    {
        if(!openDiamond)
        {
            openDiamond = true;
            diamondBase.Play("header_diamond_open");
        }
    }

    public void CloseDiamond()
    {
        if(openDiamond)
        {
            openDiamond = false;
            diamondBase.Play("header_diamond_close");
        }
    }

    /// <summary>
    /// The battle and leave buttons are never both shown; HideBossButton turns both off.
    /// </summary>
    public override void ShowBossBattleButton()
    {
        battle.gameObject.SetActive(true);
        leave.gameObject.SetActive(false);
    }

    public override void ShowBossLeaveButton()
    {
        leave.gameObject.SetActive(true);
        battle.gameObject.SetActive(false);
    }

    public override void HideBossButton()
    {
        battle.gameObject.SetActive(false); 
        leave.gameObject.SetActive(false);
    }

    public override void SetMonsterHpVisible(bool visible)
    {
        if(visible)
        {
            monsterHpParent.SetActive(true);
        }
        else
        {
            monsterHpParent.SetActive(false);
        }
    }

    public override void SetMonsterName(string name)
    {
        monsterName.text = name;
    }

    public override void SetMonsterHp(float bar, string hpStr)
    {
        // bar is used directly as the sprite's fill fraction, where 1 is a full bar.
        hpBar.fillAmount = bar;
        monsterHp.text = hpStr;
    }

    public override void SetThumb(string resouceName)
    {
        // Loads by path from a Resources folder and casts the result to Texture2D.
        areathumb.mainTexture = (Texture2D)Resources.Load(resouceName);
    }

    public override IObservable<Unit> ObserveBossButtonClick() 
    {
        return bossButtonClick ?? (bossButtonClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveSettingButtonClick() 
    {
        return settingButtonClick ?? (settingButtonClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveLeaderboardButtonClick()
    {
        return leaderboardButtonClick ?? (leaderboardButtonClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveEggButtonClick() 
    {
        return eggButtonClick ?? (eggButtonClick = new Subject<Unit>().AddTo(gameObject));
    }


    public void OnBossBattleClick()
    {
        if(bossButtonClick != null)
        {
            bossButtonClick.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Leaving uses the same subject as starting a boss battle, and the event carries nothing that
    /// says which button was pressed.
    /// </summary>
    public void OnBossLeaveClick()
    {
        if(bossButtonClick != null)
        {
            bossButtonClick.OnNext(Unit.Default);
        }
    }


    public void OnSettingButton()
    {
        if(settingButtonClick != null)
        {
            settingButtonClick.OnNext(Unit.Default);
        }
    }

    public void OnLeaderboardButton()
    {
        if(leaderboardButtonClick != null)
        {
            leaderboardButtonClick.OnNext(Unit.Default);
        }
    }

    public void OnEggButtonClick()
    {
        if(eggButtonClick != null)
        {
            eggButtonClick.OnNext(Unit.Default);
        }
    }
}
