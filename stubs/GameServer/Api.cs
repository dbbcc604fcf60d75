// Stand-in for TapMonster's game server: the 14 endpoints the client calls (UserApi, TimeApi, EventApi, the diamond APIs).
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace TapMonster.GameServer
{
    public partial class Server
    {
        const int MaxNameLength = 32;

        object Handle(string path, NameValueCollection q, byte[] body)
        {
            long now = Now().ToUnixTimeSeconds();
            switch (path)
            {
                case "/setup/user": return CreateUser(Name(q), now);
                case "/setup/login": return Login(Required(q, "u"));
                case "/user/find": return Common(Auth(q));
                case "/user/save/name":
                    var named = Auth(q);
                    (named.UserName, named.UpdateTime) = (Name(q), now);
                    return Saved(Common(named));
                case "/user/up/data": return Upload(Auth(q), body, now);
                case "/user/dl/data": return Download(Auth(q), Required(q, "e"));
                case "/user/ch/excode": return RenewExId(Auth(q));
                case "/app/time": return now;
                case "/receipt/verify/and":
                    // No receipt is ever accepted: the purchased-diamond balance only grows through a verified purchase.
                    throw new ApiError(ApiError.Refused, "receipt not verified");
                case "/user/sub/dia": return SubtractPurchased(Auth(q), Int(q, "num"), now);
                case "/user/sub/fdia":
                    // DiamondSynchronizer.Sync does not read this reply: any 200 counts as acknowledged, so errors must not be 200.
                    try { return AcknowledgeFree(Auth(q), Int(q, "num"), now); }
                    catch (ApiError e) { e.Status = e.Code; throw; }
                case "/event/find": return FindEvents(Auth(q), now);
                case "/event/score/save": return SaveScore(Auth(q), Int(q, "e"), Int(q, "s"), now);
                case "/app/event/reward": return RewardTable(Int(q, "e")).Select(t => new { rankRate = t.Rate, rewardItems = t.Items.Select(i => new { itemId = i.Id, itemName = i.Name, itemNum = i.Num }) });
                default: throw new ApiError(ApiError.NotFound, "no such api: " + path) { Status = ApiError.NotFound };
            }
        }

        // users

        static string Name(NameValueCollection q) => Required(q, "un") is var name && name.Length <= MaxNameLength
            ? name : throw new ApiError(ApiError.BadRequest, $"un is longer than {MaxNameLength}");

        User Auth(NameValueCollection q)
        {
            if (!state.Users.TryGetValue(Required(q, "u"), out var user)) throw new ApiError(ApiError.NotFound, "unknown user");
            if (q["t"] == null || q["t"] != user.Token) throw new ApiError(ApiError.BadToken, "invalid token");
            return user;
        }

        static object Common(User u) => new { userId = u.UserId, displayUserId = u.DisplayUserId, userName = u.UserName,
            payDiamond = u.PayDiamond, freeDiamond = u.FreeDiamond, creationTime = u.CreationTime, updateTime = u.UpdateTime };

        object CreateUser(string name, long now)
        {
            var user = new User { UserId = Guid.NewGuid().ToString("N"), DisplayUserId = state.NextDisplayUserId++, UserName = name, CreationTime = now, UpdateTime = now };
            state.Users.Add(user.UserId, user);
            return Saved(Common(user));
        }

        /// <summary>One token per user, issued at the first login and handed out again: the client logs in on every
        /// FetchUserToken while calls already under way keep the token they hold (UserModel.FetchToken).</summary>
        object Login(string userId)
        {
            if (!state.Users.TryGetValue(userId, out var user)) throw new ApiError(ApiError.NotFound, "unknown user");
            user.Token ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            return Saved(user.Token);
        }

        /// <summary>The body is the save file's text; the download hands its bytes back in base64 (SplashViewPresenter).</summary>
        object Upload(User user, byte[] body, long now)
        {
            if (body.Length == 0) throw new ApiError(ApiError.BadRequest, "no save data");
            (user.Data, user.ExId, user.UploadTime) = (body, NewExId(), now);
            return Saved(new { exId = user.ExId, uploadTime = user.UploadTime });
        }

        object Download(User user, string exId)
        {
            var owner = state.Users.Values.FirstOrDefault(x => x.ExId == exId && x.Data != null) ?? throw new ApiError(ApiError.NotFound, "unknown exId");
            return new { userId = owner.UserId, exId, userData = Convert.ToBase64String(owner.Data), creationTime = owner.CreationTime, updateTime = owner.UploadTime };
        }

        object RenewExId(User user)
        {
            if (user.Data == null) throw new ApiError(ApiError.NotFound, "no uploaded data");
            return Saved(user.ExId = NewExId());
        }

        /// <summary>A code a player can type: 10 letters and digits, no look-alikes (0/O, 1/I).</summary>
        string NewExId()
        {
            const string alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string id;
            do id = new string(Enumerable.Range(0, 10).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());
            while (state.Users.Values.Any(x => x.ExId == id));
            return id;
        }

        // diamonds

        static int Positive(int num) => num > 0 ? num : throw new ApiError(ApiError.BadRequest, "num must be positive");

        /// <summary>Spending reported after the fact; the balance may go below zero (the client clamps it,
        /// DiamondSynchronizer.cs:61), refusing would block the client's queue of records for good.</summary>
        object SubtractPurchased(User user, int num, long now)
        {
            (user.PayDiamond, user.UpdateTime) = (user.PayDiamond - Positive(num), now);
            return Saved(Common(user));
        }

        object AcknowledgeFree(User user, int num, long now)
        {
            if (Positive(num) > user.FreeDiamond) throw new ApiError(ApiError.Conflict, "more free diamonds than granted");
            (user.FreeDiamond, user.UpdateTime) = (user.FreeDiamond - num, now);
            return Saved(Common(user));
        }
    }
}
