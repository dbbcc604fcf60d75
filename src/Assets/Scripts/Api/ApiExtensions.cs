/*
 * Turns the raw JSON strings emitted by the time, user, diamond and event API observables into
 * typed results. Each extension method maps its source observable with Select, and each mapping
 * runs the same steps. ParseJson requires a JSON object at the top level, and ThrowIfError rejects
 * any response carrying an error member. The item member is then read as a timestamp, string,
 * object or list and handed to a model's FromDictionary. An exception thrown in these steps ends
 * the returned observable with OnError instead of a value, and the nested model classes copy
 * fields out of the parsed dictionaries without validating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UniRx;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// ApiのObservableをパース済みのObservableに変換します。
/// </summary>
public static class ApiExtensions
{
    /// <summary>
    /// NowAsyncの結果をパースします。
    /// </summary>
    public static IObservable<DateTimeOffset> NowAsyncParsed(this TimeApi api)
    {
        // The time endpoint's item is read directly as a timestamp, not as an object; a null
        // timestamp throws, so subscribers never receive a default time.
        return api.NowAsync().Select(json =>
        {
            // ParseJson runs before ThrowIfError, so a body that is not a JSON object fails with
            // InvalidOperationException, while a well-formed error response fails with
            // ApiErrorException; every method below keeps this order.
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var item = dict.GetTimestampLocal("item");
            if (!item.HasValue)
            {
                throw new InvalidOperationException("Invalid member: \"item\"");
            }
            return item.Value;
        });
    }

    /// <summary>
    /// CreateUserAsyncの結果をパースします。
    /// </summary>
    public static IObservable<CommonResult> CreateUserAsyncParsed(this IUserApi api, string userName)
    {
        // The item must be a JSON object; its members become a CommonResult, the same shape the
        // find, rename and both consume calls produce.
        return api.CreateUserAsync(userName).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return CommonResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// LoginAsyncの結果をパースします。
    /// </summary>
    public static IObservable<string> LoginAsyncParsed(this IUserApi api, string userId)
    {
        return api.LoginAsync(userId).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            // The login item is a plain string rather than an object; if the lookup yields null,
            // GetItemString throws instead of passing on a null token.
            var token = GetItemString(dict);
            return token;
        });
    }

    /// <summary>
    /// FindUserAsyncの結果をパースします。
    /// </summary>
    public static IObservable<CommonResult> FindUserAsyncParsed(this IUserApi api, string userId, string token)
    {
        return api.FindUserAsync(userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return CommonResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// ChangeUserNameAsyncの結果をパースします。
    /// </summary>
    public static IObservable<CommonResult> ChangeUserNameAsyncParsed(this IUserApi api, string userName, string userId, string token)
    {
        return api.ChangeUserNameAsync(userName, userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return CommonResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// UploadDataAsyncの結果をパースします。
    /// </summary>
    public static IObservable<UploadResult> UploadDataAsyncParsed(this IUserApi api, string data, string userId, string token)
    {
        // Upload responses carry only exId and uploadTime inside the item object.
        return api.UploadDataAsync(data, userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return UploadResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// DownloadDataAsyncの結果をパースします。
    /// </summary>
    public static IObservable<DownloadResult> DownloadDataAsyncParsed(this IUserApi api, string exId, string userId, string token)
    {
        return api.DownloadDataAsync(exId, userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return DownloadResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// UpdateExIdAsyncの結果をパースします。
    /// </summary>
    public static IObservable<string> UpdateExIdAsyncParsed(this IUserApi api, string userId, string token)
    {
        return api.UpdateExIdAsync(userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            // Like login, this item is a bare string, and a null lookup throws.
            var exId = GetItemString(dict);
            return exId;
        });
    }

    /// <summary>
    /// PurchaseAsyncの結果（iOS版）をパースします。
    /// </summary>
    public static IObservable<PurchaseResultIOS> PurchaseAsyncParsed(this IDiamondPurchaseApiIOS source, string userId, string receipt, string token)
    {
        // The iOS and Android overloads share a name and are chosen by the receiver's interface
        // type; both expect payDiamond, freeDiamond and receipt inside the item object.
        return source.PurchaseAsync(userId, receipt, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return PurchaseResultIOS.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// PurchaseAsyncの結果（Android版）をパースします。
    /// </summary>
    public static IObservable<PurchaseResultAndroid> PurchaseAsyncParsed(this IDiamondPurchaseApiAndroid source, string userId, string signedData, string signature, string token)
    {
        return source.PurchaseAsync(userId, signedData, signature, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return PurchaseResultAndroid.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// ConsumeAsyncの結果をパースします。
    /// </summary>
    public static IObservable<CommonResult> ConsumeAsyncParsed(this IDiamondConsumeApi api, int value, string userId, string token)
    {
        return api.ConsumeAsync(value, userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return CommonResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// ConsumeFreeAsyncの結果をパースします。
    /// </summary>
    public static IObservable<CommonResult> ConsumeFreeAsyncParsed(this IDiamondConsumeApi api, int value, string userId, string token)
    {
        // Parsed exactly like ConsumeAsyncParsed; only the underlying API call differs.
        return api.ConsumeFreeAsync(value, userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            var itemDict = GetItemDictionary(dict);
            return CommonResult.FromDictionary(itemDict);
        });
    }

    /// <summary>
    /// FindAsyncの結果をパースします。
    /// </summary>
    public static IObservable<List<EventResult>> FindAsyncParsed(this IEventApi api, string userId, string token)
    {
        return api.FindAsync(userId, token).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            // Here the item must be a list, with each element a JSON object that is mapped to an
            // EventResult.
            var itemList = dict.GetList("item");
            if (itemList == null)
            {
                throw new InvalidOperationException("Invalid member: \"item\"");
            }
            // ToList runs the element mapping inside the selector, so a non-object element throws
            // during this Select and reaches the subscriber as OnError; one bad element, as in
            // [{...}, {...}, 5], discards the whole list rather than returning the first two.
            return itemList.Select(eventObj =>
            {
                var eventDict = eventObj as Dictionary<string, Object>;
                if (eventDict == null)
                {
                    throw new InvalidOperationException("Invalid element in the item.");
                }
                return EventResult.FromDictionary(eventDict);
            }).ToList();
        });
    }

    /// <summary>
    /// SaveAsyncの結果をパースします。
    /// </summary>
    public static IObservable<EventScore> SaveAsyncParsed(this IEventApi api, string userId, string token, int eventId, int score)
    {
        return api.SaveAsync(userId, token, eventId, score).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);
            // The saved score comes back as an item object and is parsed with the same EventScore
            // mapping used for an event's embedded score.
            return EventScore.FromDictionary(GetItemDictionary(dict));
        });
    }

    /// <summary>
    /// Parses the per-rank reward table for one event: item is read with GetObjectList, each
    /// element goes through EventRewardForRank.FromDictionary, and a null result is treated as a
    /// missing item and throws.
    /// </summary>
    public static IObservable<List<EventRewardForRank>> GetRewardsAsyncParsed(this IEventApi api, int eventId)
    {
        return api.GetRewardsAsync(eventId).Select(json =>
        {
            var dict = ParseJson(json);
            ThrowIfError(dict);

            var rewards = dict.GetObjectList("item", itemDict =>
            {
                return EventRewardForRank.FromDictionary(itemDict);
            });
            if (rewards == null)
            {
                throw new InvalidOperationException("Invalid member: \"item\"");
            }
            return rewards;
        });
    }

    /// <summary>
    /// Adds the seconds to the Unix epoch at offset zero; for example 90 yields one minute thirty
    /// seconds past the epoch, and negative values fall before it.
    /// </summary>
    static DateTimeOffset DateTimeOffsetFromUnixTimeSeconds(long seconds)
    {
        var epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
        return epoch.AddSeconds(seconds);
    }

    /// <summary>
    /// The as cast turns a top-level array, scalar or JSON null into null, which throws here; for
    /// example "[1,2]" fails, while "{}" passes and then fails later when item is read.
    /// </summary>
    static Dictionary<string, Object> ParseJson(string json)
    {
        var dict = Json.Deserialize(json) as Dictionary<string, Object>;
        if (dict == null)
        {
            throw new InvalidOperationException("Invalid JSON format.");
        }
        return dict;
    }

    /// <summary>
    /// Shared by every method whose item must be a JSON object; a null lookup result throws with
    /// the same message the list and string readers use.
    /// </summary>
    static Dictionary<string, Object> GetItemDictionary(Dictionary<string, Object> dict)
    {
        var itemDict = dict.GetDictionary("item");
        if (itemDict == null)
        {
            throw new InvalidOperationException("Invalid member: \"item\"");
        }
        return itemDict;
    }

    static string GetItemString(Dictionary<string, Object> dict)
    {
        var item = dict.GetString("item");
        if (item == null)
        {
            throw new InvalidOperationException("Invalid member: \"item\"");
        }
        return item;
    }

    /// <summary>
    /// Any non-null error value throws, including false, 0 or an empty string, and the value is
    /// handed unchanged to ApiErrorException; a response holding both error and item therefore
    /// never yields the item.
    /// </summary>
    static void ThrowIfError(Dictionary<string, Object> dict)
    {
        var error = dict.GetValueOrDefault("error");
        if (error != null)
        {
            throw new ApiErrorException(error);
        }
    }

    #region Models

    /// <summary>
    /// ダイヤ消費のレスポンス共通クラス
    /// </summary>
    public class CommonResult : IDiamondResult
    {
        public string UserId { get; set; }
        public int? DisplayUserId { get; set; }
        public string UserName { get; set; }
        public int? PayDiamond { get; set; }
        public int? FreeDiamond { get; set; }
        public DateTimeOffset? CreationTime { get; set; }
        public DateTimeOffset? UpdateTime { get; set; }

        /// <summary>
        /// No presence checks are made: each property gets whatever its lookup returns, and every
        /// property is nullable, so callers must be ready for null in any of them.
        /// </summary>
        public static CommonResult FromDictionary(Dictionary<string, Object> dict)
        {
            return new CommonResult
            {
                UserId         = dict.GetString("userId"),
                DisplayUserId  = dict.GetInt("displayUserId"),
                UserName       = dict.GetString("userName"),
                PayDiamond     = dict.GetInt("payDiamond"),
                FreeDiamond    = dict.GetInt("freeDiamond"),
                CreationTime   = dict.GetTimestampLocal("creationTime"),
                UpdateTime     = dict.GetTimestampLocal("updateTime"),
            };
        }
    }

    /// <summary>
    /// UploadDataAsyncのレスポンスクラス
    /// </summary>
    public class UploadResult
    {
        public string ExId { get; set; }
        public DateTimeOffset? UploadTime { get; set; }

        /// <summary>
        /// Only exId and uploadTime are read; other members of the item are ignored.
        /// </summary>
        public static UploadResult FromDictionary(Dictionary<string, Object> dict)
        {
            return new UploadResult
            {
                ExId       = dict.GetString("exId"),
                UploadTime = dict.GetTimestampLocal("uploadTime"),
            };
        }
    }

    /// <summary>
    /// DownloadDataAsyncのレスポンスクラス
    /// </summary>
    public class DownloadResult
    {
        public string UserId { get; set; }
        public string ExId { get; set; }
        public string UserData { get; set; }
        public DateTimeOffset? CreationTime { get; set; }
        public DateTimeOffset? UpdateTime { get; set; }

        /// <summary>
        /// UserData is kept as the raw string from the response; nothing here parses its contents.
        /// </summary>
        public static DownloadResult FromDictionary(Dictionary<string, Object> dict)
        {
            return new DownloadResult
            {
                UserId = dict.GetString("userId"),
                ExId = dict.GetString("exId"),
                UserData = dict.GetString("userData"),
                CreationTime = dict.GetTimestampLocal("creationTime"),
                UpdateTime = dict.GetTimestampLocal("updateTime"),
            };
        }
    }

    /// <summary>
    /// ダイヤ購入（iOS版）のレスポンスクラス
    /// </summary>
    public class PurchaseResultIOS : IDiamondResult
    {
        public int? PayDiamond { get; set; }
        public int? FreeDiamond { get; set; }

        /// <summary>
        /// Filled by an as cast, so it stays null whenever the receipt member is not a JSON object.
        /// </summary>
        public Dictionary<string, Object> Receipt { get; set; }

        public static PurchaseResultIOS FromDictionary(Dictionary<string, Object> dict)
        {
            return new PurchaseResultIOS
            {
                PayDiamond  = dict.GetInt("payDiamond"),
                FreeDiamond = dict.GetInt("freeDiamond"),
                Receipt     = dict.GetValueOrDefault("receipt") as Dictionary<string, Object>,
            };
        }
    }

    /// <summary>
    /// ダイヤ購入（Android版）のレスポンスクラス
    /// </summary>
    public class PurchaseResultAndroid : IDiamondResult
    {
        public int? PayDiamond { get; set; }
        public int? FreeDiamond { get; set; }

        /// <summary>
        /// Same as cast as the iOS result: a receipt member that is not a JSON object leaves this
        /// null.
        /// </summary>
        public Dictionary<string, Object> Receipt { get; set; }

        public static PurchaseResultAndroid FromDictionary(Dictionary<string, Object> dict)
        {
            return new PurchaseResultAndroid
            {
                PayDiamond  = dict.GetInt("payDiamond"),
                FreeDiamond = dict.GetInt("freeDiamond"),
                Receipt     = dict.GetValueOrDefault("receipt") as Dictionary<string, Object>,
            };
        }
    }

    /// <summary>
    /// FindAsyncのレスポンスクラス
    /// </summary>
    public class EventResult
    {
        public int? EventId { get; set; }
        public string EventName { get; set; }
        public DateTimeOffset? OpenTime { get; set; }
        public DateTimeOffset? CloseTime { get; set; }
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }
        public DateTimeOffset? ScoreDeadlineTime { get; set; }
        public DateTimeOffset? RewardDeadlineTime { get; set; }
        public DateTimeOffset? CurrentTime { get; set; }
        public int? TapReceptionTime { get; set; }
        public int? UserCount { get; set; }
        public List<EventMonster> Monsters { get; set; }
        public List<EventReward> Rewards { get; set; }
        public EventScore Score { get; set; }

        /// <summary>
        /// The monsters and rewardItems lists get their own inline element mappings, and the
        /// rewardItems member itemNum is stored as ItemCount.
        /// </summary>
        public static EventResult FromDictionary(Dictionary<string, Object> dict)
        {
            var result = new EventResult
            {
                EventId    = dict.GetInt("eventId"),
                EventName  = dict.GetString("eventName"),
                OpenTime   = dict.GetTimestampLocal("openTime"),
                CloseTime  = dict.GetTimestampLocal("closeTime"),
                StartTime  = dict.GetTimestampLocal("startTime"),
                EndTime    = dict.GetTimestampLocal("endTime"),
                ScoreDeadlineTime  = dict.GetTimestampLocal("scoreDeadlineTime"),
                RewardDeadlineTime = dict.GetTimestampLocal("rewardDeadlineTime"),
                CurrentTime       = dict.GetTimestampLocal("currentTime"),
                TapReceptionTime   = dict.GetInt("tapReceptionTime"),
                UserCount   = dict.GetInt("userCount"),
                Monsters    = dict.GetObjectList("monsters", itemDict =>
                {
                    var obj = new EventMonster
                    {
                        EventId   = itemDict.GetInt("eventId"),
                        MonsterId = itemDict.GetInt("monsterId"),
                    };
                    return obj;
                }),
                Rewards    = dict.GetObjectList("rewardItems", itemDict =>
                {
                    var obj = new EventReward
                    {
                        EventId    = itemDict.GetInt("eventId"),
                        ItemId     = itemDict.GetInt("itemId"),
                        ItemCount  = itemDict.GetInt("itemNum"),
                    };
                    return obj;
                }),
            };
            // Score is set only when the score member reads as an object; otherwise it remains
            // null, so callers must check it before use.
            var scoreDict = dict.GetDictionary("score");
            if (scoreDict != null)
            {
                result.Score = EventScore.FromDictionary(scoreDict);
            }
            return result;
        }
    }

    /// <summary>
    /// イベント対象モンスター
    /// </summary>
    public class EventMonster
    {
        /// <summary>
        /// Built only inside EventResult.FromDictionary, from each element of the monsters list.
        /// </summary>
        public int? EventId { get; set; }
        public int? MonsterId { get; set; }
    }

        /// <summary>
    /// 報酬
    /// </summary>
    public class EventReward
    {
        /// <summary>
        /// Filled from rewardItems elements inside EventResult.FromDictionary; its count comes from
        /// the member itemNum.
        /// </summary>
        public int? EventId { get; set; }
        public int? ItemId { get; set; }
        public int? ItemCount { get; set; }
    }

        /// <summary>
    /// スコア
    /// </summary>
    public class EventScore
    {
        public int? EventId { get; set; }
        /// <summary>
        /// Read from the member named score, not value.
        /// </summary>
        public int? Value { get; set; }
        public DateTimeOffset? CreationTime { get; set; }
        public DateTimeOffset? UpdateTime { get; set; }
        public int? Ranking { get; set; }
        /// <summary>
        /// The only floating-point field among these models, read with GetDouble.
        /// </summary>
        public double? RankingRate { get; set; }

        public static EventScore FromDictionary(Dictionary<string, Object> dict)
        {
            return new EventScore
            {
                EventId      = dict.GetInt("eventId"),
                Value        = dict.GetInt("score"),
                CreationTime = dict.GetTimestampLocal("creationTime"),
                UpdateTime   = dict.GetTimestampLocal("updateTime"),
                Ranking      = dict.GetInt("ranking"),
                RankingRate  = dict.GetDouble("rankingRate"),
            };
        }
    }

    /// <summary>
    /// ランキング報酬
    /// </summary>
    public class EventRewardForRank
    {
        public int? RankRate { get; set; }
        public List<EventRewardItem> RewardItems { get; set; }

        /// <summary>
        /// rewardItems here map to EventRewardItem, which keeps itemName, unlike the EventReward
        /// mapping used for an event's own rewardItems list.
        /// </summary>
        public static EventRewardForRank FromDictionary(Dictionary<string, Object> dict)
        {
            return new EventRewardForRank
            {
                RankRate    = dict.GetInt("rankRate"),
                RewardItems = dict.GetObjectList("rewardItems", itemDict =>
                {
                    return EventRewardItem.FromDictionary(itemDict);
                }),
            };
        }
    }

    /// <summary>
    /// 報酬アイテム情報
    /// </summary>
    public class EventRewardItem
    {
        public int? ItemId { get; set; }
        public string ItemName { get; set; }
        public int? ItemNum { get; set; }

        /// <summary>
        /// Each property is read independently, so a missing member leaves only that property
        /// unset.
        /// </summary>
        public static EventRewardItem FromDictionary(Dictionary<string, Object> dict)
        {
            return new EventRewardItem
            {
                ItemId   = dict.GetInt("itemId"),
                ItemName = dict.GetString("itemName"),
                ItemNum  = dict.GetInt("itemNum"),
            };
        }
    }

    /// <summary>
    /// ダイヤ表示の処理で使用する
    /// </summary>
    public interface IDiamondResult
    {
        /// <summary>
        /// Implemented by CommonResult, PurchaseResultIOS and PurchaseResultAndroid, so diamond
        /// display code can take the result of a consume or purchase call interchangeably.
        /// </summary>
        int? PayDiamond { get; }
        int? FreeDiamond { get; }
    }

    #endregion
}
