/// <summary>
/// Holds the data of a party member dialog: icon, name, level, grade, attack, skill and
/// description. It also has five parallel groups of fields, suffixed D, C, B, A and S. Each group
/// holds an unlock flag, an unlock level, an attack boost, a skill icon name and skill text. Every
/// value except the flags is a string.
/// </summary>
public class PartyDialogModel
{
	public bool isMainHero;
	
	public string iconSpriteName;
	public string name;
	public string level;
	public string grade;
	public string attack;
	public string skillIcon;
	public string skillName;
	public string info;

	public string discription;

	public bool isUnlockedD;
	public string unlockLevelD;
	public string upAttackD;
	public string upSkillIconNameD;
	public string upSkillD;
	public bool isUnlockedC;
	public string unlockLevelC;
	public string upAttackC;
	public string upSkillIconNameC;
	public string upSkillC;
	public bool isUnlockedB;
	public string unlockLevelB;
	public string upAttackB;
	public string upSkillIconNameB;
	public string upSkillB;
	public bool isUnlockedA;
	public string unlockLevelA;
	public string upAttackA;
	public string upSkillIconNameA;
	public string upSkillA;
	public bool isUnlockedS;
	public string unlockLevelS;
	public string upAttackS;
	public string upSkillIconNameS;
	public string upSkillS;
}
