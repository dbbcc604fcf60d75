// Stand-in for TapMonster's game server: the events (tap sprints), one an hour, with scores, rankings and reward tables.
namespace TapMonster.GameServer
{
    public partial class Server
    {
        // Event n starts at n hours after the Unix epoch and runs one hour; it is listed from an hour before its start
        // (not started yet) to an hour after its end (results, then rewards): at any time the last, the running and the next.
        const long Period = 3600;
        const long ScoreGrace = 60;          // a sprint begun just before the end may still be submitted
        const int TapReceptionSeconds = 10;  // how long a sprint takes taps (EventApiSimulator's value)

        record RewardItem(int Id, string Name, int Num);
        record Tier(int Rate, RewardItem[] Items);

        static long StartOf(int id) => id * Period;
        static long EndOf(int id) => StartOf(id) + Period;
        static long ScoreDeadlineOf(int id) => EndOf(id) + ScoreGrace;
        static long RewardDeadlineOf(int id) => EndOf(id) + Period;
        static long OpenOf(int id) => StartOf(id) - Period;  // listed (as not started) from here ...
        static long CloseOf(int id) => RewardDeadlineOf(id); // ... to the end of the reward period

        object FindEvents(User user, long now)
        {
            long current = now / Period;
            return Enumerable.Range(-2, 5).Select(k => (int)(current + k))
                .Where(id => OpenOf(id) <= now && now < CloseOf(id))
                .Select(id => new
                {
                    eventId = id,
                    eventName = $"Tap Dash #{id}",
                    openTime = OpenOf(id), closeTime = CloseOf(id), startTime = StartOf(id), endTime = EndOf(id),
                    scoreDeadlineTime = ScoreDeadlineOf(id), rewardDeadlineTime = RewardDeadlineOf(id),
                    currentTime = now,
                    tapReceptionTime = TapReceptionSeconds,
                    userCount = state.Scores.TryGetValue(id, out var scores) ? scores.Count : 0,
                    monsters = new[] { new { eventId = id, monsterId = 1 + id % 3 } },
                    rewardItems = RewardTable(id)[0].Items.Select(i => new { eventId = id, itemId = i.Id, itemNum = i.Num }),
                    score = ScoreOf(id, user.UserId),
                })
                .ToList();
        }

        /// <summary>Keeps the user's best score: a sprint may be retried after a video (EventResultDialogPresenter.cs:153).</summary>
        object SaveScore(User user, int id, int value, long now)
        {
            if (value < 0) throw new ApiError(ApiError.BadRequest, "s must not be negative");
            if (now < StartOf(id) || now >= ScoreDeadlineOf(id)) throw new ApiError(ApiError.Conflict, "the event takes no scores now");
            if (!state.Scores.TryGetValue(id, out var scores)) state.Scores[id] = scores = new Dictionary<string, Score>();
            if (!scores.TryGetValue(user.UserId, out var score)) scores[user.UserId] = score = new Score { Value = value, CreationTime = now };
            score.Value = Math.Max(score.Value, value);
            score.UpdateTime = now;
            return Saved(ScoreOf(id, user.UserId));
        }

        /// <summary>ranking: 1 + the number of better scores; rankingRate: the share of players ranked above, 0 ≤ rate &lt; 1,
        /// which EventHelper.ForRank compares with rankRate / 100.</summary>
        object ScoreOf(int id, string userId)
        {
            if (!state.Scores.TryGetValue(id, out var scores) || !scores.TryGetValue(userId, out var score)) return null;
            int ranking = 1 + scores.Values.Count(x => x.Value > score.Value);
            return new
            {
                eventId = id, score = score.Value, creationTime = score.CreationTime, updateTime = score.UpdateTime,
                ranking, rankingRate = (double)(ranking - 1) / scores.Count,
            };
        }

        /// <summary>Tiers by rank rate in percent, best first. Items: 1 free diamonds, 2 mana, 101-103 eggs E_1-E_3
        /// (EventHelper.ToReward); the egg changes from event to event.</summary>
        static List<Tier> RewardTable(int id)
        {
            if (id < 0) throw new ApiError(ApiError.NotFound, "unknown event");
            int egg = 101 + id % 3;
            var eggItem = new RewardItem(egg, $"タマゴ E_{egg - 100}", 1);
            return new List<Tier>
            {
                new Tier(1, new[] { new RewardItem(1, "ダイヤ", 100), new RewardItem(2, "マナ", 5), eggItem }),
                new Tier(10, new[] { new RewardItem(1, "ダイヤ", 50), new RewardItem(2, "マナ", 3), eggItem }),
                new Tier(50, new[] { new RewardItem(1, "ダイヤ", 20), new RewardItem(2, "マナ", 1) }),
                new Tier(100, new[] { new RewardItem(1, "ダイヤ", 5) }),
            };
        }
    }
}
