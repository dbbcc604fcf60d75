/*
 * Holds one ranking reward tier: its range and reward counts as strings.
 */
using UnityEngine;

public class RankingRemunerationModel {
	public string range;
	public string diamondNum;
	public string manaNum;
	public string eggNum;
	public string eggSpriteName;
}
