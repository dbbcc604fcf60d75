/*
 * Holds one achievement row's display fields; rate and remuneration are kept as strings.
 */
using UnityEngine;

public class AchievementListModel
{
	public string id;
	public bool visible;
	public string spriteName;
	public string name;
	public string info;
	public string rate;
	public string remuneration;
	public bool isAchieved;
	public bool isDone;
	public bool isNew;
}
