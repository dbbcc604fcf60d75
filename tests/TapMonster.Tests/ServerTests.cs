/*
 * Plays the game against a Server from TapMonster.GameServer on a loopback port. ServerGame builds
 * the server and a scene, sets TAPMONSTER_API_URL to the server, and steps frames until replies
 * arrive. Because replies come back on the frame loop, each wait sleeps and also runs frames.
 * ServerTests covers user names, the takeover code, eggs, the server clock, purchased diamonds,
 * event ranking and a declined buy.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ScottGarland;
using TapMonster.GameServer;
using UniRx;

/// <summary>The game against the stand-in server on a free loopback port, as TAPMONSTER_API_URL points it.</summary>
public sealed class ServerGame : IDisposable
{
    public readonly Server Server = new Server();
    public readonly DebugMenuScene Game;
    public readonly int Port;

    /// <summary>The scene against the server; serverUp false: the server is not started yet (Server.Start(Port) does it).</summary>
    public ServerGame(string scene = "DebugMenu", bool serverUp = true)
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped so the
        // server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        if (serverUp) Server.Start(port);
        // Set before the scene is built, so the game created below reads this URL.
        Environment.SetEnvironmentVariable("TAPMONSTER_API_URL", "http://127.0.0.1:" + port);
        Game = new DebugMenuScene(scene);
    }

    public GameModel Model { get { return Game.Model; } }

    /// <summary>The TapMon scene past the splash once the server's user exists, its tutorials done unless asked for.</summary>
    public static ServerGame Playing(bool tutorials = false)
    {
        var s = new ServerGame("TapMon");
        // The user id appears once the server has created the user; only then are tutorials marked
        // done and the splash tapped.
        s.WaitUntil(() => s.Model.User.UserId.Value != null);
        if (!tutorials) foreach (var item in s.Model.TutorialInventory.Items) item.IsCompleted.Value = true;
        s.Game.Send("splashViewPresenter/view", "OnTapScreen");
        s.Game.Frames(10, 0.1f);
        return s;
    }

    /// <summary>Runs frames until the request answers (its reply comes back on the frame loop).</summary>
    public T Await<T>(IObservable<T> request)
    {
        T result = default(T);
        Exception error = null;
        bool done = false;
        // Take(1) keeps only the first value; completion without a value leaves default(T), and an
        // error is rethrown here after the wait.
        request.Take(1).Subscribe(x => { result = x; done = true; }, e => { error = e; done = true; }, () => done = true);
        WaitUntil(() => done);
        if (error != null) throw error;
        return result;
    }

    public void WaitUntil(Func<bool> condition, float frameSeconds = 1f / 30)
    {
        // At most 500 rounds of a 10 ms sleep plus one frame of frameSeconds, about 5 seconds of
        // real time, before the assertion fails.
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Thread.Sleep(10);
            Game.Frames(1, frameSeconds);
        }
        Assert.True(condition(), "timed out");
    }

    public UserToken CreateUser()
    {
        Model.User.Create();
        WaitUntil(() => Model.User.UserId.Value != null);
        // The id comes from the create reply; the token needs a further request.
        return Await(Model.User.FetchUserToken());
    }

    public void Dispose()
    {
        // The scene is disposed before the server stops, and the URL variable is cleared so later
        // scenes do not read it.
        Game.Dispose();
        Server.Stop();
        Environment.SetEnvironmentVariable("TAPMONSTER_API_URL", null);
    }
}

public class ServerTests
{
    [Fact]
    public void AUserIsCreatedAndItsNameSaved()
    {
        using var s = new ServerGame();
        var log = new StringWriter();
        // The server writes its log from its own threads, so the writer is wrapped as synchronized
        // before the test reads it.
        s.Server.Log = TextWriter.Synchronized(log);
        var user = s.CreateUser();
        s.WaitUntil(() => log.ToString().Contains("/user/save/name")); // the default name's own save first: the two may cross
        s.Model.User.UserName.Value = "タロウ";
        // Each wait round fetches the user again until the saved name reaches the server.
        s.WaitUntil(() => s.Await(s.Model.UserApi.FindUserAsyncParsed(user.UserId, user.Token)).UserName == "タロウ");
        // The server rejects the 33-character name with error 400, the stored name stays タロウ, and
        // a later valid name is saved again.
        s.Model.User.UserName.Value = new string('ア', 33); // longer than the server takes
        s.WaitUntil(() => log.ToString().Contains("error 400"));
        Assert.Equal("タロウ", s.Await(s.Model.UserApi.FindUserAsyncParsed(user.UserId, user.Token)).UserName);
        s.Model.User.UserName.Value = "ジロウ";
        s.WaitUntil(() => s.Await(s.Model.UserApi.FindUserAsyncParsed(user.UserId, user.Token)).UserName == "ジロウ");
        Assert.NotNull(s.Model.User.CreationTime.Value);
    }

    [Fact]
    public void TheTakeoverCodeCarriesTheSaveToAnotherDevice()
    {
        using var s = new ServerGame();
        s.CreateUser();
        s.Game.Click("+1AA");
        // Uploading the save yields the takeover code, ExId.
        s.Await(s.Model.User.Upload());
        var exId = s.Model.User.ExId.Value;
        Assert.NotNull(exId);

        using var otherDevice = new DebugMenuScene();
        var user = s.CreateUser();
        var download = s.Await(s.Model.UserApi.DownloadDataAsyncParsed(exId, user.UserId, user.Token));
        // UserData arrives as base64; its decoded bytes are written to
        // GameModelContainer.ExDataPath before the other scene starts.
        File.WriteAllBytes(GameModelContainer.ExDataPath, Convert.FromBase64String(download.UserData));
        otherDevice.Start();
        Assert.Equal(new BigInteger(1000), s.Model.MoneyInventory.GoldWallet.Amount.Value);

        // An unknown code fails with ApiErrorException carrying 404.
        var error = Assert.Throws<ApiErrorException>(() => s.Await(s.Model.UserApi.DownloadDataAsyncParsed("NOSUCHCODE", user.UserId, user.Token)));
        Assert.Equal(404, error.GetCode());
    }

    [Fact]
    public void EggsHatchIntoMonstersOnceTheServerHasCreatedTheUser()
    {
        using var s = new ServerGame();
        s.CreateUser();
        s.Game.Click("卵 >");
        s.Game.Click("+");
        s.Game.Click("Hatch");
        // After one egg is added and hatched, the egg count reads x0 and the monster inventory is
        // no longer empty.
        Assert.Contains("E_1 x0", s.Game.Screen);
        Assert.NotEmpty(s.Model.MonsterInventory.Items);
    }

    [Fact]
    public void TheServerClockTellsTheServerTime()
    {
        using var s = new ServerGame();
        // Unloading, choosing Server Time and loading again gives the model a ServerClock.
        s.Game.Click("アンロード");
        s.Game.Click("Server Time");
        s.Game.Click("ロード");
        Assert.IsType<ServerClock>(s.Model.Clock);
        s.Model.Clock.Fetch();
        s.WaitUntil(() => s.Model.Clock.CurrentTime.Value != null);
        // The fetched server time must lie within one minute of local time.
        Assert.InRange(s.Model.Clock.CurrentTime.Value.Value, DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1));
    }

    [Fact]
    public void PurchasedDiamondsAreSyncedAndTheirSpendingReported()
    {
        using var s = new ServerGame();
        var user = s.CreateUser();
        // 100 purchased and 0 free diamonds are granted; the sync waits until the purchased part
        // arrives.
        s.Server.GrantDiamonds(user.UserId, 100, 0);
        s.Model.DiamondSynchronizer.FindAndSync();
        s.WaitUntil(() => s.Model.MoneyInventory.DiamondWallet.Amount.PurchasedAmount == 100);

        s.Model.MoneyInventory.DiamondWallet.Spend(Diamond.CreatePurchasedDiamonds(30));
        // The local spend and the recorded consumption are separate steps. Submit reports the 30,
        // and the records empty once the server accepts them, leaving 70 there.
        s.Model.DiamondConsumer.Consume(30);
        s.Model.DiamondConsumer.Submit();
        s.WaitUntil(() => s.Model.DiamondConsumer.Records.Count == 0);
        Assert.Equal(70, s.Await(s.Model.UserApi.FindUserAsyncParsed(user.UserId, user.Token)).PayDiamond.Value);
    }

    [Fact]
    public void EventScoresAreRankedAndRewarded()
    {
        using var s = new ServerGame();
        var user = s.CreateUser();
        // The single event whose window holds the server's current time.
        var running = s.Await(s.Model.EventApi.FindAsyncParsed(user.UserId, user.Token))
            .Single(e => e.StartTime <= e.CurrentTime && e.CurrentTime < e.EndTime);
        var score = s.Await(s.Model.EventApi.SaveAsyncParsed(user.UserId, user.Token, running.EventId.Value, 42));
        var tiers = s.Await(s.Model.EventApi.GetRewardsAsyncParsed(running.EventId.Value));
        var tier = EventHelper.ForRank(tiers, score.RankingRate.Value);
        // As the only scorer so far, the user ranks in the first tier.
        Assert.Same(tiers.First(), tier);
        foreach (var item in tier.RewardItems) EventHelper.ToReward(item, s.Model.GameServices)?.Apply();
        // Reward items with ItemId 1 are summed into the diamond wallet, and those with ItemId 2
        // into the mana wallet.
        Assert.Equal(tier.RewardItems.Where(i => i.ItemId == 1).Sum(i => i.ItemNum.Value), s.Model.MoneyInventory.DiamondWallet.Amount.Value);
        Assert.Equal(tier.RewardItems.Where(i => i.ItemId == 2).Sum(i => i.ItemNum.Value), s.Model.MoneyInventory.ManaWallet.Amount.Value);

        var other = s.Await(s.Model.UserApi.CreateUserAsyncParsed("B")).UserId;
        // A second user scoring 100 gives the same score of 42 a lower ranking rate, and so a
        // different tier.
        s.Await(s.Model.EventApi.SaveAsyncParsed(other, s.Await(s.Model.UserApi.LoginAsyncParsed(other)), running.EventId.Value, 100));
        var second = s.Await(s.Model.EventApi.SaveAsyncParsed(user.UserId, user.Token, running.EventId.Value, 42));
        Assert.NotSame(tier, EventHelper.ForRank(tiers, second.RankingRate.Value));
    }

    [Fact]
    public void ABuyIsDeclinedLeavingTheDiamondsAndTheProductBuyableAgain()
    {
        using var s = new ServerGame();
        s.CreateUser();
        // Two one-second frames give the store time to list its products.
        s.Game.Frames(2, 1f); // the store lists its products after a second
        s.Game.Click("パーク >");
        s.Game.Click("Buy (D$123.45)");
        var product = MyStore.Current.GetProduct("com.tortelio.tapmonster.products.diamond_1");
        s.WaitUntil(() => product.BuyState.Value == MyProductBuyState.Buying);
        // Frames of 0.25 s run until the product leaves Buying; the button still offers the buy
        // and no diamonds are credited.
        s.WaitUntil(() => product.BuyState.Value == MyProductBuyState.Available, 0.25f);
        Assert.Contains("Buy (D$123.45)\n", s.Game.Screen + "\n");
        Assert.Equal(0, s.Model.MoneyInventory.DiamondWallet.Amount.Value);
    }
}
