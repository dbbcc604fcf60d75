/*
 * Holds one monster list row. Level, time and cost are kept as strings, and an optional partner is
 * attached.
 */
using UnityEngine;

public class MonsterListModel
{
	/// <summary>
	/// Identifies a partner by id and name only.
	/// </summary>
	public class PartnerInfo
	{
		public string id;
		public string name;
	}
	
	public string id;
	public string spriteName;
	public string time;
	public string name;
	public string level;
	public string partyInfo;
	public string otomoInfo;
	public bool enable_one;
	public string cost_one;
	public bool isNew;
	public bool sleep;
	public bool can_pair;
	
	public PartnerInfo partner;
	public bool isMaxLevel;
}
