/*
 * Bundles the six dependencies a BossAttacker needs; its constructor rejects the context if any of
 * them is null.
 */
using UnityEngine;
using UniRx;

public class BossAttackerCreationContext
{
	public EnemyModel     Enemy        {get; set;}
	public StageProgress  StageProgress {get; set;}
	public HeroInventory  HeroInventory {get; set;}
	public IScheduler     Scheduler     {get; set;}
	public ITalentOwner   TalentOwner   {get; set;}
	public BossAI         BossAI        {get; set;}
}
