/*
 * Drives the DebugMenu scene as a player would. Each test opens its own DebugMenuScene, which
 * starts a fresh session in a new data folder. It then clicks IMGUI controls by their text, or by
 * text on the screen row that starts with a given label, and checks the game model or the rendered
 * screen. Every click lets two frames run, so its effect is already visible to the next assertion.
 * The using declaration shuts the session down and fails the test if an exception paused the game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScottGarland;

public class DebugMenuTests
{
    [Fact]
    public void HomeShowsTheWalletsAndPlayRunsGameTime()
    {
        using var game = new DebugMenuScene();
        game.Click("+1AA");
        Assert.Contains("ゴールド: 1AA", game.Screen);
        // Game time does not run until Play is clicked.
        Assert.False(game.Model.Ticker.Enabled);
        game.Click("再生");
        Assert.True(game.Model.Ticker.Enabled);
    }

    [Fact]
    public void HeroesAreLevelledAndHiredWithGoldAndRefusedWhenShort()
    {
        using var game = new DebugMenuScene();
        game.Click("ヒーロー >");
        // The click is matched through the contains fallback, so the price shown on the button
        // need not be known. With an empty wallet the hero has to stay at level 1.
        game.Click("+1 (G");
        Assert.Equal(1, game.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value);

        game.Click("+1AA");
        game.Click("+1 (G5)");
        game.Click("Add");
        Assert.Equal(2, game.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value);
        Assert.True(game.Model.HeroInventory.ItemsForIds.ContainsKey("hero_mary"));
        // 1000 gold from +1AA, minus 5 for the level-up at G5, minus 50 for hiring Mary, leaves
        // 945.
        Assert.Equal(new BigInteger(1000 - 5 - 50), game.Model.MoneyInventory.GoldWallet.Amount.Value);
    }

    [Fact]
    public void MonstersAreAddedLevelledWithManaAndPaired()
    {
        using var game = new DebugMenuScene();
        game.Click("+1AA");
        game.Click("ヒーロー >");
        game.Click("+1 (G5)");
        game.Click("Add");
        game.Click("< 戻る");
        game.Click("モンスター >");
        game.Click("+");
        game.Click("+1 (M");
        Assert.Equal(1, game.Model.MonsterInventory.Items.Single().Level.Value);

        // Several rows carry a +1000 button, so the row label chooses the mana one.
        game.Click("マナ", "+1000");
        game.Click("+1 (M");
        game.Click("パートナー");
        game.Click("N/A");
        game.Click("Mage");
        var monster = game.Model.MonsterInventory.Items.Single();
        Assert.Equal(2, monster.Level.Value);
        Assert.Contains("hero_mary", game.Screen);
    }

    [Fact]
    public void AnAchievementIsReceivedOnceItsConditionHolds()
    {
        using var game = new DebugMenuScene();
        game.Click("アチーブメント >");
        Assert.Contains("マリーを仲間にする  [", game.Screen);
        // Before Mary is hired, the achievement's Complete button is drawn disabled.
        Assert.EndsWith("(off)", game.Screen.Split('\n').First(l => l.StartsWith("マリーを仲間にする")));
        game.Click("< 戻る");
        game.Click("+1AA");
        game.Click("ヒーロー >");
        game.Click("+1 (G5)");
        game.Click("Add");
        game.Click("< 戻る");
        game.Click("アチーブメント >");
        var diamonds = game.Model.MoneyInventory.DiamondWallet.Amount.Value;
        game.Click("マリーを仲間にする", "Complete");
        Assert.True(game.Model.MoneyInventory.DiamondWallet.Amount.Value > diamonds);
    }

    [Fact]
    public void PerksAreBoughtWithDiamondsAndRefusedWhenShort()
    {
        using var game = new DebugMenuScene();
        game.Click("パーク >");
        game.Click("Buy (10)");
        // With no diamonds the purchase must leave every perk count at zero.
        Assert.All(game.Model.PerkInventory.Items, perk => Assert.Equal(0, perk.Count.Value));

        // An exact label match wins over a contained one, so this clicks the control whose text is
        // exactly +1000.
        game.Click("+1000");
        game.Click("Buy (10)");
        // 1000 diamonds minus a perk costing 10 gives 990.
        Assert.Equal(990, game.Model.MoneyInventory.DiamondWallet.Amount.Value);
        Assert.Equal(1, game.Model.PerkInventory.Items.Sum(perk => perk.Count.Value));
    }

    [Fact]
    public void PrestigeResetsTheHeroesForManaOnceTheMainHeroIsStrong()
    {
        using var game = new DebugMenuScene();
        game.Click("転生 >");
        // The number comes from draw order, so any control added above this button on the prestige
        // screen changes it.
        Assert.Contains("[15] 転生する (off)", game.Screen);
        game.Click("< 戻る");
        game.Click("+1ZZ");
        game.Click("ヒーロー >");
        // This uses the row form of Click, so each +100 goes to the タクト row's button.
        for (int i = 0; i < 3; i++) game.Click("タクト", "+100");
        game.Click("< 戻る");
        game.Click("転生 >");
        game.Click("転生する");
        game.Click("すべて受け取る");
        Assert.Equal(3, game.Model.MoneyInventory.ManaWallet.Amount.Value);
        Assert.Equal(1, game.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value);
        Assert.Equal(1, game.Model.Statistics.PrestigeCount.Value);
    }

    [Fact]
    public void DropsAndGiftsAreReceivedIntoTheWallets()
    {
        using var game = new DebugMenuScene();
        // The rewards go straight into the inboxes, not through the UI, so only the Receive All
        // buttons are under test.
        game.Model.DropInbox.Add(new Rewards.Gold(new Gold(new BigInteger(7)), "TEST", game.Model.MoneyInventory.GoldWallet));
        game.Model.GiftInbox.Add(new Rewards.Diamonds(Diamond.CreateFreeDiamonds(3), "TEST", game.Model.MoneyInventory.DiamondWallet));
        game.Click("ドロップ >");
        game.Click("Receive All");
        game.Click("< 戻る");
        game.Click("ギフト >");
        game.Click("Receive All");
        Assert.Equal(new BigInteger(7), game.Model.MoneyInventory.GoldWallet.Amount.Value);
        Assert.Equal(3, game.Model.MoneyInventory.DiamondWallet.Amount.Value);
    }

    [Fact]
    public void TutorialsCompleteAllAndEventsReset()
    {
        using var game = new DebugMenuScene();
        game.Click("チュートリアル >");
        game.Click("すべてのチュートリアルを完了する");
        Assert.All(game.Model.TutorialInventory.Items, t => Assert.True(t.IsCompleted.Value));
        Assert.True(game.Model.EnemyRespawner.Enabled.Value);
        // The event is changed in the model directly, and the same object is checked after the
        // reset.
        var ev = game.Model.EventInventory.GetOrAddEvent("1");
        ev.RetryCount.Value = 2;
        ev.IsSubmitted.Value = true;
        ev.IsCompleted.Value = true;
        game.Click("< 戻る");
        game.Click("イベント >");
        game.Click("すべてのイベントをリセット");
        Assert.Equal(0, ev.RetryCount.Value);
        Assert.False(ev.IsSubmitted.Value);
        Assert.False(ev.IsCompleted.Value);
    }

    [Fact]
    public void UnloadLoadsWithEachClockTypeAndResetsTheData()
    {
        using var game = new DebugMenuScene();
        game.Click("アンロード");
        // After unloading, the container holds no model.
        Assert.Null(game.Model);
        game.Click("Offline");
        game.Click("ロード");
        Assert.IsType<OfflineClock>(game.Model.Clock);

        game.Click("アンロード");
        game.Click("Local Time");
        game.Click("データリセット");
        game.Click("消去");
        // The file sits in the data folder that DebugMenuScene points TAPMONSTER_DATA at.
        Assert.False(File.Exists(Path.Combine(game.DataPath, "game_model")));
        game.Click("ロード");
        Assert.IsType<LocalClock>(game.Model.Clock);
    }

    [Fact]
    public void ANewGameStartsWithTheDefaultHeroAndIsSavedOnQuitAndLoadedOnTheNextStart()
    {
        using var game = new DebugMenuScene();
        Assert.Equal(new[] { "hero_takuto" }, game.Model.HeroInventory.Items.Select(h => h.ItemType.Id));
        Assert.Equal(new BigInteger(0), game.Model.MoneyInventory.GoldWallet.Amount.Value);
        Assert.Equal(0, game.Model.MoneyInventory.DiamondWallet.Amount.Value);
        game.Click("+1AA");
        game.Click("ヒーロー >");
        game.Click("+1 (G5)");
        // Quit has to save the model before the next start can load it; Dispose calls Quit again
        // later.
        Engine.Quit();
        Assert.True(File.Exists(Path.Combine(game.DataPath, "game_model")));

        // The restart keeps the environment variable, so it reads the same data folder: one
        // level-up, and 1000 − 5 = 995 gold.
        game.Start();
        Assert.Equal(2, game.Model.HeroInventory.ItemsForIds["hero_takuto"].Level.Value);
        Assert.Equal(new BigInteger(995), game.Model.MoneyInventory.GoldWallet.Amount.Value);
    }

    [Fact]
    public void TheGiftChosenInTheDebugMenuIsTheFairysNext()
    {
        using var game = new DebugMenuScene();
        game.Click("その他 >");
        game.Click("ダイアモンド (動画あり)");
        game.Click("< 戻る");
        // Game time runs only after Play, and the fairy depends on it.
        game.Click("再生");
        game.Frames(181, 1f); // the fairy comes every 180 s of game time
        var gift = Assert.IsType<Rewards.FairyGift>(Assert.Single(game.Model.GiftInbox.Rewards));
        Assert.IsType<Rewards.DropDiamonds>(gift.InnerReward);
        Assert.True(gift.Video);

        var expired = new List<IReward>();
        game.Model.Fairy.ObserveExpired().Subscribe(expired.Add);
        Assert.True(game.Model.GiftInbox.Receive(gift)); // caught before its 30 s are up
        // Thirty-one one-second frames carry game time past the 30 s window, so a gift still
        // pending would have been reported as expired by now.
        game.Frames(31, 1f);
        Assert.Empty(expired);
    }
}
