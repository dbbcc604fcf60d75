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

        Assert.True(slot.ActivateCommand.Execute(SkillSlotActivateContext.Create(game.Model.GameServices, Observer.Create<Unit>(_ => { }))));
        Assert.Equal(SkillSlotActivateState.Activating, slot.ActivateState.Value);
        Assert.False(slot.ActivateCommand.CanExecute.Value);
        game.Frames(1, 2f);
        Assert.Equal(SkillSlotActivateState.CooldownRemaining, slot.ActivateState.Value);
        for (int i = 0; i < 200 && slot.ActivateState.Value != SkillSlotActivateState.Available; i++) game.Frames(1, 30f);
        Assert.Equal(SkillSlotActivateState.Available, slot.ActivateState.Value);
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
        Assert.False(weapon.AttachCommand.Execute("hero_ken"));
        Assert.Equal("hero_mary", weapon.OwnerId.Value);

        Assert.Equal(WeaponLevelUpState.NotEnoughRune, weapon.LevelUpState.Value);
        Assert.False(weapon.LevelUpCommand.Execute(Unit.Default));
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
        game.Model.MoneyInventory.DiamondWallet.Add(Diamond.CreateFreeDiamonds(TapMonster.WeaponGacha.PLAY_COST));
        Assert.Equal(WeaponGachaPlayState.Available, gacha.PlayState.Value);
    }
}
