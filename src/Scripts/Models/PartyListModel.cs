/*
 * Holds one party list row: identity and stats, purchase costs for one, ten and hundred with their
 * enable flags, grade-up state and death or revive details.
 */
using UnityEngine;

public class PartyListModel
{
	public string id;
	public bool isLocked;
	public string spriteName;
	public string name;
	public string level;
	public string grade;
	public string attack;
	public string infoIconSpriteName;
	public string info;
	/// <summary>
	/// The costs and times are strings; the enable flags beside them decide the buttons.
	/// </summary>
	public string cost_one;
	public string attack_one;
	public string cost_ten;
	public string cost_hundred;
	public bool enable_one;
	public bool enable_ten;
	public bool enable_hundred;
	public bool isGradeUp;
	public string nextGrade;
	public bool isDead;
	public string timeToRespawn;
	public string reviveCost;
	public bool reviveEnabled;
	public bool isMaxLevel;
	public bool isNew;
}
