/*
 * Runs the game model through the DebugMenuScene. A tapped-down enemy advances the wave, drops
 * gold into the inbox and counts towards a tap condition. A corrupt main save is set aside and the
 * backup loaded, and with no backup the engine pauses.
 */
using System.IO;
using System.Linq;
using ScottGarland;
using UnityEngine;

public class GameModelTests
{
    [Fact]
    public void AKilledEnemyAdvancesTheWaveDropsItsGoldAndIsCountedTowardsConditions()
    {
        using var game = new DebugMenuScene();
        game.Click("チュートリアル >");
        game.Click("すべてのチュートリアルを完了する");
        game.Click("再生");
        var model = game.Model;
        // Up to 100 half-second frames, stopping once the battle target is alive.
        for (int i = 0; i < 100 && !model.BattleTarget.IsAlive.Value; i++) game.Frames(1, 0.5f);
        var tag = model.Enemy.SpawnInfo.Value.Tag; // a wave's enemy, now and then a treasure chest
        Assert.Contains(tag, new[] { "zako", "treasure" });
        var taps = (Conditions.TapCount)new ConditionConverter().Convert(MiniJSON.Json.Deserialize("{\"class\":\"tap_count\",\"goal\":3}"));
        var tapsSatisfied = taps.IsSatisfiedReactive(model.GameServices);

        // Taps one frame apart until the first kill, giving up after 200 taps; exactly one kill is
        // expected.
        for (int i = 0; i < 200 && model.Statistics.EnemyKillCount.Value == 0; i++)
        {
            model.TapAttacker.OnTap();
            game.Frames(1);
        }
        Assert.Equal(1, model.Statistics.EnemyKillCount.Value);
        Assert.Equal(2, model.StageProgress.Wave.Value);
        // The condition's progress follows the statistics tap count and is satisfied from 3 taps.
        Assert.Equal(model.Statistics.TapCount.Value, taps.GetProgress(model.GameServices).Value);
        Assert.Equal(model.Statistics.TapCount.Value >= 3, tapsSatisfied.Value);
        var gold = model.DropInbox.Rewards.OfType<Rewards.Gold>().Single();
        // The one gold reward equals the stage's gold for the enemy kind recorded before the kill.
        Assert.Equal(tag == "zako" ? model.StageProgress.GetZakoGold(model) : model.StageProgress.GetTreasureGold(model), gold.Amount.Value);
    }

    [Fact]
    public void ACorruptSaveIsSetAsideAndTheBackupLoaded()
    {
        using var game = new DebugMenuScene();
        game.Click("+1AA");
        // The quit, second start and quit before the corruption leave a backup, which the asserts
        // below expect to hold the 1000 gold.
        Engine.Quit();
        game.Start();
        Engine.Quit();
        File.WriteAllText(Path.Combine(game.DataPath, "game_model"), "{ not json");

        game.Start();
        Assert.True(File.Exists(Path.Combine(game.DataPath, "game_model_crashed")));
        Assert.Equal(new BigInteger(1000), game.Model.MoneyInventory.GoldWallet.Amount.Value);
    }

    [Fact]
    public void ACorruptSaveWithNoBackupStopsTheStartAndIsNotKeptAsTheBackup()
    {
        using var game = new DebugMenuScene();
        Engine.Quit();
        File.WriteAllText(Path.Combine(game.DataPath, "game_model"), "{ not json");
        File.Delete(Path.Combine(game.DataPath, "game_model_bak"));

        game.Start();
        Assert.True(Engine.Paused, "the failed load went on with no model");
        Assert.False(File.Exists(Path.Combine(game.DataPath, "game_model_bak")));
        // Engine.Paused is static, so it is reset for the tests that follow.
        Engine.Paused = false;
    }
}
