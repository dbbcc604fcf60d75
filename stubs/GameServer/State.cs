// Stand-in for TapMonster's game server: the state it keeps (users, their diamonds and save data, event scores).
namespace TapMonster.GameServer
{
    /// <summary>Everything the server knows, written whole to the state file. Times are Unix seconds.</summary>
    public class State
    {
        public int NextDisplayUserId { get; set; } = 100001;
        public Dictionary<string, User> Users { get; set; } = new Dictionary<string, User>();
        /// <summary>Event id → user id → that user's best score.</summary>
        public Dictionary<int, Dictionary<string, Score>> Scores { get; set; } = new Dictionary<int, Dictionary<string, Score>>();
    }

    public class User
    {
        public string UserId { get; set; }
        public int DisplayUserId { get; set; }
        public string UserName { get; set; }
        public int PayDiamond { get; set; }   // purchased: only a verified receipt adds (none is), spending subtracts
        public int FreeDiamond { get; set; }  // granted on the server, not yet acknowledged through /user/sub/fdia
        public long CreationTime { get; set; }
        public long UpdateTime { get; set; }
        public string Token { get; set; }
        public string ExId { get; set; }
        public byte[] Data { get; set; }      // the last uploaded save, as received
        public long UploadTime { get; set; }
    }

    public class Score
    {
        public int Value { get; set; }
        public long CreationTime { get; set; }
        public long UpdateTime { get; set; }
    }
}
