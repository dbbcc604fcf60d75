using System.Linq;
using ScottGarland;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The main scene as the host builds it (MockPresenter and its children, blank views), against the stand-in server.</summary>
public class TapMonTests
{
    static void AddGold(GameModel model, int amount) { model.MoneyInventory.GoldWallet.Add(new Gold(new BigInteger(amount))); }

    [Fact]
    public void TheSplashWaitsForTheUserAndATapStartsGameTime()
    {
        using var s = new ServerGame("TapMon", serverUp: false);
        s.Game.Send("splashViewPresenter/view", "OnTapScreen"); // the splash's tap binding
        Assert.False(s.Model.Ticker.Enabled);
        s.Server.Start(s.Port);
        s.WaitUntil(() => s.Model.User.UserId.Value != null, 0.25f); // the game retries every 5 s
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        Assert.True(s.Model.Ticker.Enabled);
        Assert.Null(GameObject.Find("splashViewPresenter/view"));
    }

    [Fact]
    public void TheHeaderShowsTheGoldAndTheStage()
    {
        using var s = new ServerGame("TapMon");
        AddGold(s.Model, 1234);
        s.Game.Frames(1);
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
        cells[0].OnLevelUpClick(); // the cells' buttons (hidden here: PartyCell.cs:145 hides the cell without its prefab's panel)
        cells[1].OnLevelUpClick();
        s.Game.Frames(1);
        Assert.Equal(new[] { "2", "6" }, new[] { cells[0].level.text, cells[0].cost_one.text });
        Assert.Equal(new[] { "1", "レベルアップ" }, new[] { cells[1].level.text, cells[1].buttonName.text });
    }

    [Fact]
    public void TheMainHerosSkillIsActivatedFromItsButton()
    {
        using var s = new ServerGame("TapMon");
        s.Game.Send("ability1/view");
        Assert.Equal(SkillSlotActivateState.Activating, s.Model.HeroInventory.ItemsForIds["hero_takuto"].HeroPower.Slot.ActivateState.Value);
    }

    [Fact]
    public void ADroppedCoinTappedReachesTheWallet()
    {
        using var s = new ServerGame("TapMon");
        s.WaitUntil(() => s.Model.User.UserId.Value != null);
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        s.Game.Frames(4, 0.5f);
        s.Model.DropInbox.Add(new Rewards.Gold(new Gold(new BigInteger(50)), "ENEMY", s.Model.MoneyInventory.GoldWallet)); // as a kill drops it
        s.Game.Send("dropViewPresenter/goldView/dropGoldPrefab(Clone)");
        s.Game.Frames(8, 0.5f);
        Assert.Equal(new BigInteger(50), s.Model.MoneyInventory.GoldWallet.Amount.Value);
        Assert.Equal("50", s.Game.Label("headerViewPresenter/view/coin"));
    }

    [Fact]
    public void ThePhonesPauseSchedulesNotificationsAndLogsOutAndItsReturnCancelsThemAndRefetchesTheServerClock()
    {
        using var s = new ServerGame("TapMon");
        Assert.IsType<ServerClock>(s.Model.Clock);
        s.WaitUntil(() => s.Model.LoginStatus.IsLoggedIn.Value); // after GET /app/time
        AddGold(s.Model, 1000);
        s.Game.Send("heroes");
        var cells = Object.FindObjectOfType<PartyScrollUI>().grid.GetComponentsInChildren<PartyCell>(true);
        cells[0].OnLevelUpClick();
        cells[1].OnLevelUpClick(); // a hired hero kills while the phone is away: the kill notifications
        Engine.Pause(true);
        var scheduled = AndroidNotificationManager.Instance.Scheduled.ToList();
        Assert.NotEmpty(scheduled);
        Assert.False(s.Model.LoginStatus.IsLoggedIn.Value);
        Assert.NotNull(s.Model.LoginStatus.LogoutAt.Value);
        Engine.Pause(false);
        Assert.Empty(AndroidNotificationManager.Instance.Scheduled);
        Assert.Equal(scheduled, AndroidNotificationManager.Instance.Cancelled);
        s.WaitUntil(() => s.Model.LoginStatus.IsLoggedIn.Value);
        Assert.Null(s.Model.LoginStatus.LogoutAt.Value);
    }
}
