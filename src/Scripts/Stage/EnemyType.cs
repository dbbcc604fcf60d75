/*
 * Read-only description of an enemy kind: id, name, prefab path under Resources, attribute and a
 * user-info dictionary. The respawner reads this dictionary for a "treasure" flag. The nested
 * Converter builds a type from a parsed JSON dictionary, and converting back is not supported.
 */
using System.Collections.Generic;
using ScottGarland;

/// <summary>
/// 敵タイプ
/// </summary>
public class EnemyType
{
	private string id;
	private string name;
	private string prefab;
	private EnemyAttribute attribute;
	private Dictionary<string, object> userInfo;

	/// <summary>IDを取得します</summary>
	public string Id
	{
		get { return id; }
	}

	/// <summary>
	/// 名前を取得します
	/// </summary>
	public string Name
	{
		get { return name; }
	}

	/// <summary>
	/// 敵プレハブのResources上のパスを取得します。
	/// </summary>
	public string Prefab
	{
		get { return this.prefab; }
	}

	/// <summary>
	/// 属性を取得します
	/// </summary>
	public EnemyAttribute Attribute
	{
		get { return this.attribute; }
	}

	/// <summary>
	/// ユーザー汎用データを取得します。
	/// </summary>
	public Dictionary<string, object> UserInfo
	{
		get { return userInfo; }
	}

	public EnemyType(string id, string name, string prefab, EnemyAttribute attribute, Dictionary<string, object> userInfo)
	{
		this.id = id;
		this.name = name;
		this.prefab = prefab;
		this.attribute = attribute;
		this.userInfo = userInfo;
	}

	public class Converter : IValueConverter<object, EnemyType>
	{
		public EnemyType Convert(object value)
		{
			var dict = (Dictionary<string, object>)value;
			var id = MiniJsonHelper.GetString(dict, "id");
			var name = MiniJsonHelper.GetString(dict, "name");
			var prefab = MiniJsonHelper.GetString(dict, "prefab");
			// An unrecognised or absent attribute string becomes EnemyAttribute.Unknown.
			var attribute = EnemyAttributeHelper.FromString(MiniJsonHelper.GetString(dict, "attribute"));
			// A missing "user_info" gives an empty dictionary, so later lookups such as "treasure"
			// fall back to their defaults.
			var userInfo = (Dictionary<string, object>) dict.GetValueOrDefaultLazy("user_info", () => new Dictionary<string, object>());
			return new EnemyType(id, name, prefab, attribute, userInfo);
		}

		public object ConvertBack(EnemyType value)
		{
			// 読み取りだけなので、逆変換はしない
			throw new System.NotSupportedException();
		}
	}
}
