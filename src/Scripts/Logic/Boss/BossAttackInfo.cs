/*
 * Holds one attack's cooldown and damage amount, both fixed at construction and exposed only
 * through read-only properties.
 */
using System;
using UnityEngine;
using ScottGarland;

public class BossAttackInfo
{
	private TimeSpan     cooldown;
	private BigInteger   damage;

	public BossAttackInfo (TimeSpan cooldown, BigInteger damage)
	{
		this.cooldown           = cooldown;
		this.damage             = damage;
	}
	public TimeSpan    Cooldown             { get { return cooldown           ; } }
	public BigInteger  Damage               { get { return damage             ; } }
}
