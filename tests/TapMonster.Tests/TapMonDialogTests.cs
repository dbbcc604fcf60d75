using System.IO;
using System.Linq;
using ScottGarland;
using TapMonster;
using UnityEngine;

/// <summary>The main scene's screens and dialogs as the host builds them (blank prefabs), against the stand-in server.</summary>
public class TapMonDialogTests
{
    /// <summary>The scene with its tutorial done (a returning player), started from the splash once the server's user exists.</summary>
    static ServerGame Started()
    {
        var s = new ServerGame("TapMon");
        foreach (var t in s.Model.TutorialInventory.Items) t.IsCompleted.Value = true;
        s.WaitUntil(() => s.Model.User.UserId.Value != null);
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        return s;
    }

    [Fact]
    public void AWeaponIsWonAttachedAndLevelledAndTheImagesDownloaded()
    {
        using var s = Started();
        Environment.SetEnvironmentVariable("TAPMONSTER_WEAPONS_URL", "http://127.0.0.1:" + s.Port + "/weapons/");
        s.Server.GrantDiamonds(s.Model.User.UserId.Value, 0, 100);
        s.Model.DiamondSynchronizer.FindAndSync();
        s.WaitUntil(() => s.Model.MoneyInventory.DiamondWallet.Amount.Value == 100);
        var before = s.Model.WeaponInventory.Items.ToList();
        s.Game.Send("weapons");
        s.Game.Send("weaponViewPresenter/view", "OnGachaClick");
        s.Game.Send("confirmDialogPresenter/view/Dialog_confirm(Clone)", "OnYesClick");
        var won = s.Model.WeaponInventory.Items.Except(before).Single();
        Assert.Equal(0, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        Assert.Equal(won.ItemType.Name, s.Game.Label("weaponGachaViewPresenter/view/WeaponGachaUIInstance(Clone)/weaponName"));
        s.Game.Send("weaponGachaViewPresenter/view/WeaponGachaUIInstance(Clone)/okButton");
        Assert.Null(GameObject.Find("WeaponGachaUIInstance(Clone)"));

        const string list = "weaponListViewPresenter/view/WeaponListUIInstance(Clone)/";
        s.Game.Send("weaponViewPresenter/view", "OnEditClick");
        s.Game.Send(list + "heroIcon" + (1 + WeaponListUIInstance.ListIndexForHero(ViewHeroIdFor(won.ItemType.HeroId))));
        s.Game.Send(list + "grid/cellPrefab(Clone)/buttonAttach");
        Assert.Same(won, s.Model.WeaponInventory.WeaponsAttachedWithHero(won.ItemType.HeroId).Single());
        s.Model.MoneyInventory.RuneWallet.Add(new Rune(100));
        s.Game.Send(list + "levelUpTab");
        s.Game.Send(list + "grid/cellPrefab(Clone)/buttonLevelUp");
        s.Game.Frames(2);
        Assert.Equal(1, s.Model.WeaponInventory.Items.Count(w => w.Level.Value == 2));
        Assert.True(s.Model.MoneyInventory.RuneWallet.Amount.Value < 100);
        Assert.Equal(s.Model.MoneyInventory.RuneWallet.Amount.Value.ToString(), s.Game.Label(list + "runes"));

        s.Game.Send("weaponViewPresenter/view", "OnDownloadClick");
        s.WaitUntil(() => GameObject.Find("weaponViewPresenter/view/downloadButton") == null);
        Assert.True(File.Exists(WeaponDownloader.ToFullPath("weapon_takuto_0.png")));
        Environment.SetEnvironmentVariable("TAPMONSTER_WEAPONS_URL", null);
    }

    static ViewHeroId ViewHeroIdFor(string heroId)
    {
        return Enum.GetValues(typeof(ViewHeroId)).Cast<ViewHeroId>().Skip(1).First(v => v.ToHeroId() == heroId);
    }
}
