/*
 * Indexes enemy types by id for the respawner's lookups. Building it from two types with the same
 * id throws, because ToDictionary rejects duplicate keys.
 */
using System.Collections.Generic;
using System.Linq;
using ScottGarland;

/// <summary>
/// 敵情報のコンテナ
/// </summary>
public class EnemyTypeContainer
{
	/// <summary>
	/// IDをキーに持つ辞書
	/// </summary>
	private Dictionary<string, EnemyType> dict;

	/// <summary>すべての敵情報</summary>
	public IDictionary<string, EnemyType> ItemsForIds
	{
		get { return dict; }
	}

	public EnemyTypeContainer(IEnumerable<EnemyType> types)
	{
		dict = types.ToDictionary(x => x.Id);
	}

	/// <summary>敵情報を取得します</summary>
	/// <param name="id">ID</param>
	public EnemyType Get(string id)
	{
		return ((IDictionary<string, EnemyType>)dict).GetValueOrDefault(id);
	}
}
