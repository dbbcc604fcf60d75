/*
 * Value-type message carrying a count of monster level-ups.
 */
using UnityEngine;

public struct MonsterLevelUpEvent
{
  public int LevelUpCount;

  public MonsterLevelUpEvent(int levelUpCount)
  {
    LevelUpCount = levelUpCount;
  }
}
