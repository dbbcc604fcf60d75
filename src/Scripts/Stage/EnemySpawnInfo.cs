/*
 * Describes one enemy to spawn: its type id, display tag, max HP and a free-form user-info
 * dictionary. The respawner stores the round in the user info. The nested Converter maps it to and
 * from the dictionary stored under "spawn_info" in the enemy data, using the keys id, tag,
 * max_health and user_info.
 */
using System;
using System.Collections.Generic;
using ScottGarland;

/// <summary>
/// 敵の生成情報
/// </summary>
public class EnemySpawnInfo
{
	private string id;
	private string tag;
	private BigInteger maxHealth;
	private Dictionary<string, object> userInfo;

	/// <summary>敵タイプのID</summary>
	public string Id
	{
		get { return id; }
	}

	/// <summary>
	/// 表示上のタグ
	/// </summary>
	public string Tag
	{
		get { return tag; }
	}

	/// <summary>最大HP</summary>
	public BigInteger MaxHealth
	{
		get { return maxHealth; }
	}

	/// <summary>ユーザー汎用データ</summary>
	public Dictionary<string, object> UserInfo
	{
		get { return userInfo; }
	}

	/// <summary>
	/// With no user info given, an empty dictionary is used, so UserInfo is never null from this
	/// path.
	/// </summary>
	public EnemySpawnInfo(string id, string tag, BigInteger maxHealth)
		: this(id, tag, maxHealth, new Dictionary<string, object>())
	{
	}

	public EnemySpawnInfo(string id, string tag, BigInteger maxHealth, Dictionary<string, object> userInfo)
	{
		this.id = id;
		this.tag = tag;
		this.maxHealth = maxHealth;
		this.userInfo = userInfo;
	}

	public class Converter : IValueConverter<object, EnemySpawnInfo>
	{
		public static readonly EnemySpawnInfo.Converter Default = new Converter();

		public EnemySpawnInfo Convert(object value)
		{
			// A missing or null entry maps to no spawn info, which EnemyModel treats as max HP 0.
			if (value == null)
			{
				return null;
			}

			// "id", "tag" and "max_health" must be present; the dictionary indexer throws
			// KeyNotFoundException for any that is missing.
			var dict = (Dictionary<string, object>)value;

			var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["id"]);
			var tag = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["tag"]);
			var maxHealth = MyValueConverterProvider.Default.GetConverter<object, BigInteger>().Convert(dict["max_health"]);
			var userInfo = (Dictionary<string, object>)
				dict.GetValueOrDefaultLazy("user_info", () => new Dictionary<string, object>());
			return new EnemySpawnInfo(id, tag, maxHealth, userInfo);
		}

		public object ConvertBack(EnemySpawnInfo value)
		{
			var dict = new Dictionary<string, object>();
			dict.Add("id", value.id);
			dict.Add("tag", value.tag);
			// Max HP is written back as a decimal string, which Convert reads through the
			// BigInteger converter.
			dict.Add("max_health", value.maxHealth.ToString());
			dict.Add("user_info", value.userInfo);
			return dict;
		}
	}
}
