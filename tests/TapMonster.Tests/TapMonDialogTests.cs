/*
 * Plays the main TapMon scene against the Server, sending messages to objects by path and reading
 * their labels. It covers the weapon gacha, list, level-up and image download, and an event's
 * sprint and ranking reward under a shifted server clock. It also covers the takeover code in
 * settings, prestige from the party list and the continue dialog after the main hero dies.
 */
using System.IO;
using System.Linq;
using ScottGarland;
using TapMonster;
using UnityEngine;

/// <summary>The main scene's screens and dialogs as the host builds them (blank prefabs), against the stand-in server.</summary>
public class TapMonDialogTests
{
    [Fact]
    public void AWeaponIsWonAttachedAndLevelledAndTheImagesDownloaded()
    {
        using var s = ServerGame.Playing();
        // Weapon images are fetched from the Server's /weapons/ path on the same port.
        Environment.SetEnvironmentVariable("TAPMONSTER_WEAPONS_URL", "http://127.0.0.1:" + s.Port + "/weapons/");
        GrantDiamonds(s, 100);
        var before = s.Model.WeaponInventory.Items.ToList();
        s.Game.Send("weapons");
        s.Game.Send("weaponViewPresenter/view", "OnGachaClick");
        // Confirming runs the play, which uses up all 100 granted diamonds.
        s.Game.Send("confirmDialogPresenter/view/Dialog_confirm(Clone)", "OnYesClick");
        // The won weapon is the one item that was not there before the play.
        var won = s.Model.WeaponInventory.Items.Except(before).Single();
        Assert.Equal(0, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        Assert.Equal(won.ItemType.Name, s.Game.Label("weaponGachaViewPresenter/view/WeaponGachaUIInstance(Clone)/weaponName"));
        s.Game.Send("weaponGachaViewPresenter/view/WeaponGachaUIInstance(Clone)/okButton");
        Assert.Null(GameObject.Find("WeaponGachaUIInstance(Clone)"));

        const string list = "weaponListViewPresenter/view/WeaponListUIInstance(Clone)/";
        s.Game.Send("weaponViewPresenter/view", "OnEditClick");
        // The icon's name is 1 plus the hero's list index.
        s.Game.Send(list + "heroIcon" + (1 + WeaponListUIInstance.ListIndexForHero(ViewHeroIdFor(won.ItemType.HeroId))));
        s.Game.Send(list + "grid/cellPrefab(Clone)/buttonAttach");
        Assert.Same(won, s.Model.WeaponInventory.WeaponsAttachedWithHero(won.ItemType.HeroId).Single());
        s.Model.MoneyInventory.RuneWallet.Add(new Rune(100));
        s.Game.Send(list + "levelUpTab");
        s.Game.Send(list + "grid/cellPrefab(Clone)/buttonLevelUp");
        // Two frames let the level-up reach the model and the labels.
        s.Game.Frames(2);
        Assert.Equal(1, s.Model.WeaponInventory.Items.Count(w => w.Level.Value == 2));
        Assert.True(s.Model.MoneyInventory.RuneWallet.Amount.Value < 100);
        Assert.Equal(s.Model.MoneyInventory.RuneWallet.Amount.Value.ToString(), s.Game.Label(list + "runes"));

        s.Game.Send("weaponViewPresenter/view", "OnDownloadClick");
        // The download button is gone once the download ends.
        s.WaitUntil(() => GameObject.Find("weaponViewPresenter/view/downloadButton") == null);
        Assert.True(File.Exists(WeaponDownloader.ToFullPath("weapon_takuto_0.png")));
        Assert.True(File.Exists(WeaponDownloader.ToFullPath("weapon_yaito_1.png"))); // the last of weapons.json
        Environment.SetEnvironmentVariable("TAPMONSTER_WEAPONS_URL", null);
    }

    [Fact]
    public void AnEventsSprintIsScoredAndItsRankRewarded()
    {
        using var s = ServerGame.Playing();
        var now = DateTimeOffset.UtcNow;
        // The current time is rounded down to the hour and 30 minutes added, so the server reads
        // half past. At 10:05 the offset is +25 minutes; at 10:40 it is −10 minutes.
        var offset = TimeSpan.FromSeconds(now.ToUnixTimeSeconds() / 3600 * 3600 + 1800 - now.ToUnixTimeSeconds()); // half an hour into an event
        // The lambda reads offset on each call, so the later change to offset moves the server
        // clock too.
        s.Server.Now = () => DateTimeOffset.UtcNow + offset;
        s.Game.Send("events");
        s.WaitUntil(() => GameObject.Find("eventViewPresenter/view/grid/eventCell(Clone)") != null);
        s.Game.Send("eventViewPresenter/view/grid/eventCell(Clone)", "OnCellClick"); // the running event
        s.Game.Send("eventViewPresenter/view", "OnRewordInfoClick");
        const string rewards = "eventRewardListDialogPresenter/dialog/Dialog_reword_event(Clone)";
        s.WaitUntil(() => GameObject.Find(rewards + "/grid/prefab(Clone)/range") != null);
        Assert.Equal("上位1%", s.Game.Label(rewards + "/grid/prefab(Clone)/range"));
        s.Game.Send(rewards, "OnRankingRemunerationOkClick");
        s.Game.Send("eventViewPresenter/view", "OnStartClick");
        // Seven taps one frame apart, then 30 half-second frames (15 s) outlast the 10-second
        // sprint; the result shows 7.
        for (int i = 0; i < 7; i++) { s.Game.Tap(); s.Game.Frames(1); }
        s.Game.Frames(30, 0.5f); // the sprint's 10 s
        s.WaitUntil(() => GameObject.Find("eventResultDialogPresenter/dialog/Dialog_first_result_event(Clone)") != null);
        Assert.Equal("7", s.Game.Label("eventResultDialogPresenter/dialog/Dialog_first_result_event(Clone)/tapCountLabel"));
        s.Game.Send("eventResultDialogPresenter/dialog/Dialog_first_result_event(Clone)", "OnFirstResultOkClick");

        // 45 more minutes puts the server clock at 15 minutes past the next hour.
        offset += TimeSpan.FromMinutes(45); // the event's reward period
        s.Game.Send("events");
        s.Game.Send("events");
        s.WaitUntil(() => GameObject.Find("eventViewPresenter/view/grid/eventCell(Clone)") != null);
        // The cell is clicked directly and again through Send; the test expects one ranking dialog
        // and a wallet of 100 diamonds.
        GameObject.Find("eventViewPresenter/view/grid/eventCell(Clone)").SendMessage("OnCellClick"); // tapped twice in a frame
        s.Game.Send("eventViewPresenter/view/grid/eventCell(Clone)", "OnCellClick");
        s.WaitUntil(() => GameObject.Find("eventRewardDialogPresenter/dialog/Dialog_ranking_event(Clone)") != null);
        Assert.Equal("1位", s.Game.Label("eventRewardDialogPresenter/dialog/Dialog_ranking_event(Clone)/rankingLabel"));
        Assert.Equal(100, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        s.Game.Send("eventRewardDialogPresenter/dialog/Dialog_ranking_event(Clone)", "OnRankOkClick");
        Assert.Null(GameObject.Find("Dialog_ranking_event(Clone)"));
    }

    [Fact]
    public void TheSettingsTakeoverCodeStartsAnotherDeviceOnTheSave()
    {
        using var s = ServerGame.Playing();
        s.Model.MoneyInventory.GoldWallet.Add(new Gold(new BigInteger(1234)));
        const string settings = "settingsDialogPresenter/view/Dialog_setting(Clone)";
        s.Game.Send("headerViewPresenter/view", "OnSettingButton");
        Assert.Equal(s.Model.User.UserId.Value, s.Game.Label(settings + "/userId"));
        s.Game.Send(settings, "OnUpdateClick");
        // The code comes back from the server, and one more frame puts it on the label.
        s.WaitUntil(() => s.Model.User.ExId.Value != null);
        s.Game.Frames(1);
        var code = s.Game.Label(settings + "/transferCode");
        Assert.Equal(s.Model.User.ExId.Value, code);

        // The new scene gets a new user, with 0 gold in s.Model.
        using var other = new DebugMenuScene("TapMon"); // a new data folder
        s.WaitUntil(() => s.Model.User.UserId.Value != null);
        Assert.Equal(new BigInteger(0), s.Model.MoneyInventory.GoldWallet.Amount.Value);
        s.Game.Send("splashViewPresenter/view", "OnTapData");
        ((UILabel)GameObject.Find("splashViewPresenter/view/codeLabel").GetComponent(typeof(UILabel))).text = code;
        s.Game.Send("splashViewPresenter/view", "OnInputCode");
        s.WaitUntil(() => s.Model != null && s.Model.MoneyInventory.GoldWallet.Amount.Value == new BigInteger(1234)); // the scene loaded again
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        Assert.True(s.Model.Ticker.Enabled);
    }

    [Fact]
    public void PrestigeFromThePartyListGivesManaAndStartsOver()
    {
        using var s = ServerGame.Playing();
        s.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value = 300;
        // Level 300 and round 30 are set before the party list opens; the dialog then shows a
        // level bonus of x3.
        s.Model.StageProgress.RoundInfo.Value = new RoundInfo(30, 1);
        var mana = s.Model.MoneyInventory.ManaWallet.Amount.Value;
        s.Game.Send("heroes");
        s.Game.Send("partyViewPresenter/view/grid/prestigeCellPrefab(Clone)");
        Assert.Equal("x3", s.Game.Label("prestigeViewPresenter/view/Dialog_prestige(Clone)/levelBonus"));
        s.Game.Send("prestigeViewPresenter/view/Dialog_prestige(Clone)", "OnPrestige");
        // Ten quarter-second frames let the screen effect run to its end.
        s.Game.Frames(10, 0.25f); // the screen effect, then its end
        Assert.True(s.Model.MoneyInventory.ManaWallet.Amount.Value > mana);
        Assert.Equal(1, s.Model.StageProgress.Round.Value);
        Assert.Equal(1, s.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value);
        const string result = "prestigeResultDialogPresenter/view/Dialog_prestige_result(Clone)";
        // The result label shows the mana gained, written as x followed by the difference.
        Assert.Equal("x" + (s.Model.MoneyInventory.ManaWallet.Amount.Value - mana), s.Game.Label(result + "/totalBonus"));
        s.Game.Send(result, "OnClickNextStige");
        Assert.Null(GameObject.Find("Dialog_prestige_result(Clone)"));
    }

    [Fact]
    public void TheContinueDialogRevivesTheDeadMainHeroForDiamondsOrLeavesTheBoss()
    {
        using var s = ServerGame.Playing();
        GrantDiamonds(s, 100);
        var hero = s.Model.HeroInventory.ItemsForIds["hero_takuto"];
        const string dialog = "continueDialogPresenter/dialog/Dialog_continue(Clone)";
        // Health 0 on the main hero opens the continue dialog within two frames, at a cost of 50.
        hero.Health.Current.Value = new BigInteger(0);
        s.Game.Frames(2);
        Assert.Equal("50", s.Game.Label(dialog + "/cost"));
        s.Game.Send(dialog, "OnContinueClick");
        Assert.Equal(50, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        // Continuing takes 50 of the 100 diamonds and sets health to 2000; after the next death
        // the cost reads 100.
        Assert.Equal(new BigInteger(2000), hero.Health.Current.Value);
        Assert.Null(GameObject.Find(dialog));

        hero.Health.Current.Value = new BigInteger(0);
        s.Game.Frames(2);
        Assert.Equal("100", s.Game.Label(dialog + "/cost"));
        s.Game.Send(dialog, "OnCancelClick");
        // Cancelling sets health to 250 and marks the boss as canceled.
        Assert.Equal(new BigInteger(250), hero.Health.Current.Value);
        Assert.True(s.Model.StageProgress.BossCanceled.Value);
        Assert.Null(GameObject.Find(dialog));
    }

    static void GrantDiamonds(ServerGame s, int free)
    {
        // Only free diamonds are granted, and the wait expects the wallet total to equal them, so
        // the wallet must be empty before.
        s.Server.GrantDiamonds(s.Model.User.UserId.Value, 0, free);
        s.Model.DiamondSynchronizer.FindAndSync();
        s.WaitUntil(() => s.Model.MoneyInventory.DiamondWallet.Amount.Value == free);
    }

    static ViewHeroId ViewHeroIdFor(string heroId)
    {
        // Skips the first enum value and takes the first whose hero id matches; First throws
        // InvalidOperationException if none does.
        return Enum.GetValues(typeof(ViewHeroId)).Cast<ViewHeroId>().Skip(1).First(v => v.ToHeroId() == heroId);
    }
}
