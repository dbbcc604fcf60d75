/*
 * Drives hero powers, weapons and the weapon gacha on the model that DebugMenuScene builds. A
 * power goes from Available to Activating, CooldownRemaining and back. A hero power's talent shows
 * in its description and takes effect once. A weapon takes one owner and levels only with runes,
 * and the gacha refuses to play without diamonds.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// <summary>The rules of the game's parts, through the model that the DebugMenu scene's container builds.</summary>
public class PartsTests
{
    [Fact]
    public void AHeroPowerRunsThenCoolsDownThenIsAvailableAgain()
    {
        using var game = new DebugMenuScene();
        game.Click("再生");
        var slot = game.Model.HeroInventory.ItemsForIds["hero_takuto"].HeroPower.Slot;
        Assert.Equal(SkillSlotActivateState.Available, slot.ActivateState.Value);

        // Execute returns true when the activation is accepted; while it runs, the command cannot
        // execute again.
        Assert.True(slot.ActivateCommand.Execute(SkillSlotActivateContext.Create(game.Model.GameServices, Observer.Create<Unit>(_ => { }))));
        Assert.Equal(SkillSlotActivateState.Activating, slot.ActivateState.Value);
        Assert.False(slot.ActivateCommand.CanExecute.Value);
        // One 2-second frame ends the activation; then up to 200 frames of 30 seconds wait out the
        // cooldown.
        game.Frames(1, 2f);
        Assert.Equal(SkillSlotActivateState.CooldownRemaining, slot.ActivateState.Value);
        for (int i = 0; i < 200 && slot.ActivateState.Value != SkillSlotActivateState.Available; i++) game.Frames(1, 30f);
        Assert.Equal(SkillSlotActivateState.Available, slot.ActivateState.Value);
    }

    [Fact]
    public void AHeroPowersTalentCountsOnceAsItsDescriptionShows()
    {
        using var game = new DebugMenuScene();
        game.Click("チュートリアル >");
        game.Click("すべてのチュートリアルを完了する"); // an enemy to hit
        game.Click("< 戻る");
        game.Click("再生");
        var talents = game.Model.TalentContainer.Talents;
        // The talents are added before the heroes level up and the powers run, so both the
        // descriptions and the effects include them.
        talents.Add(new Talents.IncreaseEnryuzanDamage(new ReactiveProperty<double>(50)));
        talents.Add(new Talents.IncreaseDeadlyChopChance(new ReactiveProperty<double>(95)));
        talents.Add(new Talents.IncreaseCureEtoileHeal(new ReactiveProperty<double>(50)));
        game.Click("+1ZZ");
        game.Click("ヒーロー >");
        game.Click("タクト", "+100");
        for (var i = 0; i < 2; i++) game.Click("Add");
        game.Click("ヨーゼフ", "+10");
        game.Click("Add");
        game.Click("フィン", "+10");
        game.Click("Add");
        var heroes = game.Model.HeroInventory.ItemsForIds;
        Assert.Equal("タップの22倍のダメージを与える", heroes["hero_takuto"].HeroPower.Description.Value);
        Assert.Equal("クリティカル率+100%", heroes["hero_josef"].HeroPower.Description.Value);
        Assert.Equal("パーティのHP30%回復", heroes["hero_sylvia"].HeroPower.Description.Value);

        var hits = new List<ScottGarland.BigInteger>();
        using var listening = MessageBroker.Default.Receive<EnryuzanAttackEvent>().Subscribe(e => hits.Add(e.Damage));
        var heals = new List<ScottGarland.BigInteger>();
        heroes["hero_takuto"].Health.Current.Value = 100;
        // Health starts at 100, and Pairwise turns successive health values into their
        // differences, so heals lists each change.
        heroes["hero_takuto"].Health.Current.Pairwise((x, y) => y - x).Subscribe(heals.Add);
        // Critical chance and tap damage are read before any power runs; they are the baseline the
        // effects are measured from.
        var critical = game.Model.SumTalentsOfDouble<Talents.CriticalChance>();
        var tap = game.Model.TapAttacker.Damage.Value;
        foreach (var id in new[] { "hero_takuto", "hero_josef", "hero_sylvia" })
            Assert.True(heroes[id].HeroPower.Slot.ActivateCommand.Execute(SkillSlotActivateContext.Create(game.Model.GameServices, Observer.Create<Unit>(_ => { }))));
        game.Frames(20, 0.1f);
        // A single Enryuzan hit of exactly 22 times the tap damage, as the description says, shows
        // the damage talent applied once.
        Assert.Equal(new[] { tap * 22 }, hits);
        // After 20 frames of 0.1 s the critical power still adds exactly 100 to the summed
        // CriticalChance talents.
        Assert.Equal(critical + 100, game.Model.SumTalentsOfDouble<Talents.CriticalChance>());
        Assert.Contains(new ScottGarland.BigInteger(300), heals);
    }

    [Fact]
    public void AWeaponIsAttachedOnceAndLevelledWithRunesOnly()
    {
        using var game = new DebugMenuScene();
        game.Click("装備 >");
        game.Click("すべての武器を追加");
        var weapon = game.Model.WeaponInventory.Items.First(w => w.OwnerId.Value == null);
        Assert.True(weapon.AttachCommand.Execute("hero_mary"));
        Assert.Equal(WeaponAttachState.Attached, weapon.AttachState.Value);
        // A second attach to another hero is refused, and the owner stays hero_mary.
        Assert.False(weapon.AttachCommand.Execute("hero_ken"));
        Assert.Equal("hero_mary", weapon.OwnerId.Value);

        Assert.Equal(WeaponLevelUpState.NotEnoughRune, weapon.LevelUpState.Value);
        Assert.False(weapon.LevelUpCommand.Execute(Unit.Default));
        // Exactly the level-up cost is added, so levelling leaves the rune wallet at 0.
        game.Model.MoneyInventory.RuneWallet.Add(weapon.LevelUpCost.Value);
        Assert.True(weapon.LevelUpCommand.Execute(Unit.Default));
        Assert.Equal(2, weapon.Level.Value);
        Assert.Equal(0, game.Model.MoneyInventory.RuneWallet.Amount.Value);
    }

    [Fact]
    public void TheWeaponGachaRefusesWhenDiamondsAreShort()
    {
        using var game = new DebugMenuScene();
        var gacha = game.Model.WeaponGacha;
        Assert.Equal(WeaponGachaPlayState.NotEnoughDiamonds, gacha.PlayState.Value);
        Assert.False(gacha.Play(out var weapon, out var runes));
        Assert.Null(weapon);
        // The play cost is added as free diamonds, and the state turns Available with no further
        // call.
        game.Model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(TapMonster.WeaponGacha.PLAY_COST));
        Assert.Equal(WeaponGachaPlayState.Available, gacha.PlayState.Value);
    }
}
