/*
 * Drives the game's main scene through sends to views, taps and simulated frames, then checks the
 * model values and labels that each interaction should change. Each test holds a ServerGame in a
 * using declaration, so the scene and server are disposed when the test ends. Tests that need
 * gameplay already running use ServerGame.Playing, and the others build a ServerGame from a scene
 * name. The helpers share one pattern: AddGold credits the wallet directly, TapUntil alternates
 * taps with frames until a condition holds, and CurrentTutorial reads the active tutorial id. Many
 * tests set levels, rounds or inventories on the model to reach a state quickly before exercising
 * the UI.
 */
using System.Linq;
using ScottGarland;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The main scene as the host builds it (MockPresenter and its children, blank views), against the stand-in server.</summary>
public class TapMonTests
{
    /// <summary>
    /// Credits gold straight into the model's wallet, skipping drops, so tests can pay for
    /// level-ups. The int is widened to BigInteger, so amounts are limited to the int range.
    /// </summary>
    static void AddGold(GameModel model, int amount) { model.MoneyInventory.GoldWallet.Add(new Gold(new BigInteger(amount))); }

    /// <summary>Taps the middle of the screen (the host's "tap"), a tap every 0.2 s of game time, until done (at most 400 taps).</summary>
    static void TapUntil(ServerGame s, Func<bool> done)
    {
        // The loop checks done before each tap, so a condition that is already true costs no tap.
        // The 400 cap stops a test whose goal is never reached from hanging.
        for (int i = 0; i < 400 && !done(); i++)
        {
            s.Game.Tap();
            // Advancing frames after each tap lets damage, kills and wave changes reach the model
            // before done is checked again.
            s.Game.Frames(2, 0.1f);
        }
        // Checking done again after the loop fails the test with a message when the cap ran out,
        // so the caller never carries on in the wrong state.
        Assert.True(done(), "still not done after 400 taps");
    }

    /// <summary>
    /// Returns null when no tutorial is active, because the null-conditional stops at
    /// Current.Value. The tutorial test waits for that null.
    /// </summary>
    static string CurrentTutorial(ServerGame s) { return s.Model.Tutorial.Current.Value?.ItemType.Id; }

    [Fact]
    public void TheSplashWaitsForTheUserAndATapStartsGameTime()
    {
        // With serverUp false no server is listening, so the first tap can be checked before login
        // is possible.
        using var s = new ServerGame("TapMon", serverUp: false);
        s.Game.Send("splashViewPresenter/view", "OnTapScreen"); // the splash's tap binding
        // A tap made before a user id exists must not start the ticker.
        Assert.False(s.Model.Ticker.Enabled);
        s.Server.Start(s.Port);
        s.WaitUntil(() => s.Model.User.UserId.Value != null, 0.25f); // the game retries every 5 s
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        Assert.True(s.Model.Ticker.Enabled);
        // The splash view is destroyed once a tap is accepted.
        Assert.Null(GameObject.Find("splashViewPresenter/view"));
    }

    [Fact]
    public void TheHeaderShowsTheGoldAndTheStage()
    {
        using var s = new ServerGame("TapMon");
        AddGold(s.Model, 1234);
        // One frame lets the header pick up the wallet change before its label is read.
        s.Game.Frames(1);
        // The test expects 1234 gold to be shown as "1.23AA" by the game's number formatting.
        Assert.Equal("1.23AA", s.Game.Label("headerViewPresenter/view/coin"));
        Assert.Equal("1/10", s.Game.Label("headerViewPresenter/view/stage"));
    }

    [Fact]
    public void HeroesAreLevelledAndHiredFromThePartyList()
    {
        using var s = new ServerGame("TapMon");
        AddGold(s.Model, 1000);
        s.Game.Send("heroes");
        var cells = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true);
        // The first cell must be levelled first, because the second cell's hero can only be hired
        // after that.
        cells[0].OnLevelUpClick(); // the cells' level-up buttons
        cells[1].OnLevelUpClick();
        s.Game.Frames(1);
        // With 1000 gold, one click takes the first hero to level 2 and the next single-level cost
        // shown is 6. The second hero shows level 1 and its button shows the level-up caption.
        Assert.Equal(new[] { "2", "6" }, new[] { cells[0].level.text, cells[0].cost_one.text });
        Assert.Equal(new[] { "1", "レベルアップ" }, new[] { cells[1].level.text, cells[1].buttonName.text });
    }

    [Fact]
    public void TheTenAndHundredButtonsStillCloseWhenThePartyListIsLeftWhileTheyWait()
    {
        using var s = ServerGame.Playing();
        AddGold(s.Model, 1000);
        s.Game.Send("heroes");
        var cell = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true)[0];
        // Holding the button for ten 0.1 s frames, about 1 s of game time, opens the ten and
        // hundred buttons before the release.
        cell.OnPressedLevelUp(); // the level-up button held down opens them
        s.Game.Frames(10, 0.1f);
        cell.OnReleasedLevelUp();
        Assert.True(cell.tenButton.gameObject.activeSelf);
        // Switching to the monsters list and back while the buttons are open is the case under
        // test: their close timer must keep running while the party list is hidden.
        s.Game.Send("monsters");
        s.Game.Send("heroes");
        s.Game.Frames(40, 0.1f); // they close 3 s after the last press
        Assert.False(cell.tenButton.gameObject.activeSelf);
    }

    [Fact]
    public void TheMainHerosSkillIsActivatedFromItsButton()
    {
        using var s = new ServerGame("TapMon");
        s.Game.Send("ability1/view");
        // Sending to the first ability button puts the main hero's skill slot into Activating,
        // with no gold or level setup.
        Assert.Equal(SkillSlotActivateState.Activating, s.Model.HeroInventory.ItemsForIds["hero_takuto"].HeroPower.Slot.ActivateState.Value);
    }

    [Fact]
    public void ASkillButtonWhoseHeroLeftAtPrestigeAndWasHiredAgainVotesNoSkillDuringItsCooldown()
    {
        using var s = ServerGame.Playing();
        void HireMary()
        {
            AddGold(s.Model, 1000);
            s.Game.Frames(1);
            var cells = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true);
            cells[0].OnLevelUpClick(); // Mary joins once Takuto is level 2
            cells[1].OnLevelUpClick();
            s.Game.Frames(2);
        }
        s.Game.Send("heroes");
        HireMary();
        // A forced high level and a later RoundInfo put the game where the prestige cell leads to
        // a prestige, without playing there.
        s.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value = 300;
        s.Model.StageProgress.RoundInfo.Value = new RoundInfo(30, 1);
        s.Game.Send("partyViewPresenter/view/grid/prestigeCellPrefab(Clone)");
        s.Game.Send("prestigeViewPresenter/view/Dialog_prestige(Clone)", "OnPrestige"); // Mary leaves
        // Ten 0.25 s frames give the prestige 2.5 s of game time before the result dialog is
        // dismissed.
        s.Game.Frames(10, 0.25f);
        s.Game.Send("prestigeResultDialogPresenter/view/Dialog_prestige_result(Clone)", "OnClickNextStige");
        HireMary();
        // The slot is read after the second hire, from the hero model the inventory holds at that
        // point.
        var slot = s.Model.HeroInventory.ItemsForIds["hero_mary"].HeroPower.Slot;
        var votes = 0;
        // Counts the agreed skill votes for each ability click. The using declaration disposes the
        // subscription when the test ends.
        using var agreed = UniRx.MessageBroker.Default.ObserveAgreedVotes<SkillVote>().Subscribe(v => votes = v.Count());
        s.Game.Send("ability2/view");
        // Waiting for CooldownRemaining makes the second click land during the cooldown, when no
        // vote may be agreed.
        s.WaitUntil(() => slot.ActivateState.Value == SkillSlotActivateState.CooldownRemaining, 0.5f);
        s.Game.Send("ability2/view");
        s.Game.Frames(2);
        Assert.Equal(0, votes); // the Mary who left took the click in the new one's cooldown: her skill showed as running
    }

    [Fact]
    public void ADroppedCoinTappedReachesTheWallet()
    {
        using var s = new ServerGame("TapMon");
        s.WaitUntil(() => s.Model.User.UserId.Value != null);
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        // Four 0.5 s frames let play start after the splash tap, before the drop is added.
        s.Game.Frames(4, 0.5f);
        s.Model.DropInbox.Add(new Rewards.Gold(new Gold(new BigInteger(50)), "ENEMY", s.Model.MoneyInventory.GoldWallet)); // as a kill drops it
        s.Game.Send("dropViewPresenter/goldView/dropGoldPrefab(Clone)");
        // Eight 0.5 s frames give the tapped coin 4 s of game time to reach the wallet.
        s.Game.Frames(8, 0.5f);
        // The wallet starts empty, so the 50 dropped gold is the whole balance, and the header
        // shows it as plain digits.
        Assert.Equal(new BigInteger(50), s.Model.MoneyInventory.GoldWallet.Amount.Value);
        Assert.Equal("50", s.Game.Label("headerViewPresenter/view/coin"));
    }

    [Fact]
    public void ThePhonesPauseSchedulesNotificationsAndLogsOutAndItsReturnCancelsThemAndRefetchesTheServerClock()
    {
        using var s = new ServerGame("TapMon");
        // The clock must come from the server for the logout and refetch steps to be tested at
        // all.
        Assert.IsType<ServerClock>(s.Model.Clock);
        s.WaitUntil(() => s.Model.LoginStatus.IsLoggedIn.Value); // after GET /app/time
        AddGold(s.Model, 1000);
        s.Game.Send("heroes");
        var cells = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true);
        cells[0].OnLevelUpClick();
        cells[1].OnLevelUpClick(); // a hired hero kills while the phone is away: the kill notifications
        Engine.Pause(true);
        // ToList copies the scheduled notifications, so they can still be compared after resuming,
        // when the manager's list must be empty.
        var scheduled = AndroidNotificationManager.Instance.Scheduled.ToList();
        Assert.NotEmpty(scheduled);
        Assert.False(s.Model.LoginStatus.IsLoggedIn.Value);
        Assert.NotNull(s.Model.LoginStatus.LogoutAt.Value);
        Engine.Pause(false);
        Assert.Empty(AndroidNotificationManager.Instance.Scheduled);
        // Every notification scheduled on pause is cancelled on resume, in the same order.
        Assert.Equal(scheduled, AndroidNotificationManager.Instance.Cancelled);
        s.WaitUntil(() => s.Model.LoginStatus.IsLoggedIn.Value); // once the server's clock answers again
    }

    [Fact]
    public void TheTutorialAdvancesByTapsTheNameDialogAndTheButtonItPointsAt()
    {
        using var s = ServerGame.Playing(tutorials: true);
        Assert.Equal("tutorial_1", CurrentTutorial(s));
        // The first tutorial advances by taps alone.
        TapUntil(s, () => CurrentTutorial(s) == "tutorial_2");
        // The frames let the name dialog appear before its label is written.
        s.Game.Frames(10, 0.1f);
        GameObject.Find("nameDialog/nameLabel").GetComponent<UILabel>().text = "Hiro"; // the host's "type"
        // Closing the name dialog commits the label text as the user's name.
        s.Game.Send("nameDialog", "OnClosed");
        Assert.Equal("Hiro", s.Model.User.UserName.Value);
        TapUntil(s, () => CurrentTutorial(s) == null); // its last quote, then tutorial 3, and the first kills
        AddGold(s.Model, 100);
        // GameObject's implicit bool makes FindWithTag's result true only when a tagged object
        // exists. The ?. keeps the check false until a TutorialUI is in the scene.
        TapUntil(s, () => GameObject.FindWithTag("party_btn") && Object.FindObjectOfType<TutorialUI>()?.message.text == "パーティボタンを押して");
        s.Game.Frames(20, 0.1f);
        s.Game.Send("heroes"); // the button the hand points at
        s.Game.Frames(20, 0.1f);
        s.Game.Send("partyCellPrefab(Clone)/oneButton"); // main_hero_level_up_btn
        Assert.True(s.Model.TutorialInventory.ItemsForIds["tutorial_4"].IsCompleted.Value); // not "no tutorial": a random egg may start tutorial_9
    }

    [Fact]
    public void TapsLowerTheEnemysHpKillsAdvanceTheWavesAndTheBossIsFought()
    {
        using var s = ServerGame.Playing();
        // The label is read before tapping so that a change, and then a drop, can be detected.
        // int.Parse needs the label to be a plain integer.
        var hp = s.Game.Label("headerViewPresenter/view/monsterHp");
        TapUntil(s, () => s.Game.Label("headerViewPresenter/view/monsterHp") != hp);
        Assert.True(int.Parse(s.Game.Label("headerViewPresenter/view/monsterHp")) < int.Parse(hp));
        // The test taps through kills until the boss appears, then until the round number rises.
        // This shows the boss was beaten and that the new round does not start on a boss.
        TapUntil(s, () => s.Model.StageProgress.IsBoss.Value);
        var round = s.Model.StageProgress.Round.Value;
        TapUntil(s, () => s.Model.StageProgress.Round.Value > round);
        Assert.False(s.Model.StageProgress.IsBoss.Value);
    }

    [Fact]
    public void AHiredHerosAttacksLowerTheEnemysHpWithNoTap()
    {
        using var s = ServerGame.Playing();
        AddGold(s.Model, 1000);
        s.Game.Send("heroes");
        var cells = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true);
        cells[0].OnLevelUpClick(); // Mary joins once Takuto is level 2
        cells[1].OnLevelUpClick();
        // The hp is read right after hiring, and the test then waits without tapping, so any
        // change comes from the hero's own attacks.
        var hp = s.Game.Label("headerViewPresenter/view/monsterHp");
        s.WaitUntil(() => s.Game.Label("headerViewPresenter/view/monsterHp") != hp, 0.1f); // her first shot within her 2 s cooldown
    }

    [Fact]
    public void TheHeroDialogOpensFromThePartyListAndRenamesTheMainHero()
    {
        using var s = ServerGame.Playing();
        s.Game.Send("heroes");
        // OnDetailClick on the first party cell opens the main hero's character dialog, whose
        // skill name is then checked.
        s.Game.Send("partyCellPrefab(Clone)", "OnDetailClick");
        Assert.Equal("天地炎龍斬", s.Game.Label("Dialog_character(Clone)/skill_name"));
        s.Game.Send("Dialog_character(Clone)", "OnChangeNameClick");
        GameObject.Find("changeNameDialog/nameLabel").GetComponent<UILabel>().text = "Hiro";
        // OnNameChanged commits the edited label to the user name, and the dialog's own name label
        // is refreshed too.
        s.Game.Send("Dialog_character(Clone)", "OnNameChanged");
        Assert.Equal("Hiro", s.Model.User.UserName.Value);
        Assert.Equal("Hiro", s.Game.Label("Dialog_character(Clone)/__name"));
    }

    [Fact]
    public void AHatchedMonsterIsLevelledWithManaAndPairedWithTheTappedHero()
    {
        using var s = ServerGame.Playing();
        // Builds a monster as hatching would. It shares the model's ticker, mana wallet and hero
        // aliveness, so levelling spends mana from the real wallet.
        var context = new MonsterCreationContext { Ticks = s.Model.Ticker, ManaWallet = s.Model.MoneyInventory.ManaWallet, HeroAliveness = s.Model.HeroAliveness };
        var monster = new MonsterModel(s.Model.MonsterTypeProvider.AllObjects().First(), context);
        s.Model.MonsterInventory.MutableItems.Add(monster); // as an egg hatches
        s.Model.MoneyInventory.ManaWallet.Add(new Mana(100));
        s.Game.Send("monsters");
        s.Game.Send("monsterCellPrefab(Clone)", "OnButtonClick");
        // One level-up click with 100 mana brings the new monster to level 2.
        Assert.Equal(2, monster.Level.Value);
        // Pairing takes three steps in order: open pairing, choose the monster, then tap the hero
        // to pair it with.
        s.Game.Send("monsterViewPresenter/view", "OnPairClick");
        s.Game.Send("monsterCellPrefab(Clone)", "OnClickPairMonster");
        s.Game.Send("mainHero/view", "OnClickHero");
        Assert.Equal("hero_takuto", monster.PartnerHeroId.Value);
    }

    [Fact]
    public void TheEggListOpensFromTheHeader()
    {
        using var s = ServerGame.Playing();
        // One egg in the inventory must give exactly one list cell.
        s.Model.EggInventory.IncrementEgg(s.Model.EggTypeProvider.AllObjects().First());
        s.Game.Send("headerViewPresenter/view", "OnEggButtonClick");
        Assert.Single(Object.FindObjectsOfType<EggListCell>());
    }

    [Fact]
    public void AnAchievementsDiamondsBuyAPerk()
    {
        using var s = ServerGame.Playing();
        // The achievement claimed below is expected to pay out only after 100 taps.
        TapUntil(s, () => s.Model.Statistics.TapCount.Value >= 100);
        s.Game.Send("achievements");
        s.Game.Send("achievementCellPrefab(Clone)", "OnRemunerationClick");
        Assert.Equal(5, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        // Adding 5 free diamonds to the 5 from the achievement makes the 10 that the perk costs,
        // so buying it leaves 0.
        s.Model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(5));
        s.Game.Send("perks");
        var cell = Object.FindObjectsOfType<ShopCell>().First(c => c.name.text == "キュアエトワール"); // 10 diamonds
        cell.OnButtonClick();
        s.Game.Frames(2);
        Assert.Equal(0, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
    }

    [Fact]
    public void TheFairysVideoGiftReachesTheWalletThroughTheAdDialog()
    {
        using var s = ServerGame.Playing();
        PlayerPrefs.SetString("fairy_gift", "gold_with_video"); // the debug menu's choice
        s.WaitUntil(() => GameObject.Find("fairyPrefab(Clone)/fairy") != null, 1f); // every 180 s of game time
        s.Game.Send("fairyPrefab(Clone)", "OnFairyClicked");
        // The ad dialog appears some frames after the fairy is clicked, so the test waits for it.
        s.WaitUntil(() => GameObject.Find("Dialog_ad(Clone)") != null);
        Assert.Matches(@"^動画を見ると\d+ゴールドをプレゼント！$", s.Game.Label("Dialog_ad(Clone)/message")); // the localization table's format
        s.Game.Send("Dialog_ad(Clone)", "OnVideoClick");
        s.Game.Frames(40, 0.1f); // the editor's video lasts 3 s
        s.Game.Send("Dialog_ad(Clone)", "OnPresentClick");
        // The gift arrives later, so the test waits for any positive balance rather than the
        // amount the dialog named.
        s.WaitUntil(() => s.Model.MoneyInventory.GoldWallet.Amount.Value > 0);
    }
}
