/*
 * Runs a boss's attack loop against the heroes. While the enemy is alive on a boss stage, or after
 * RestartAttack, it walks the BossAI's attack sequence and waits each cooldown on the given
 * scheduler. After each wait it hits one living hero chosen by the BossAI, with the damage scaled
 * down by that hero's boss-damage reduction talents. ObserveAttack subscribers are told of each
 * hit that lands.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using ScottGarland;

public class BossAttacker : DisposableBase
{
	private BossAttackerCreationContext context;
	private ReactiveProperty<double> damageScale;
	private Subject<Unit> attackStartTrigger;
	private Subject<Unit> attackSubject;
	
	public BossAttacker(BossAttackerCreationContext context)
	{
		this.context = context;
		if (context == null)                  throw new ArgumentNullException("context");
		if (context.Enemy == null)            throw new ArgumentNullException("context.Enemy"           );
		if (context.StageProgress == null)    throw new ArgumentNullException("context.StageProgress"   );
		if (context.HeroInventory == null)    throw new ArgumentNullException("context.HeroInventory"   );
		if (context.Scheduler == null)        throw new ArgumentNullException("context.Scheduler"       );
		if (context.TalentOwner == null)      throw new ArgumentNullException("context.TalentOwner"     );
		if (context.BossAI == null)           throw new ArgumentNullException("context.BossAI"          );
		
		this.context = context;
		Initialize();
	}
	public IObservable<Unit> ObserveAttack()
	{
		// Created on first call; hits landed before then are not reported, because the damage
		// handler skips a null subject.
		return attackSubject ?? (attackSubject = new Subject<Unit>().AddTo(Disposables));
	}
	public void RestartAttack()
	{
		// Pushes true into the availability stream, so the running loop is dropped and a fresh one
		// starts from the first attack, even when the enemy is dead or the stage is not a boss
		// stage.
		attackStartTrigger.OnNext(Unit.Default);
	}
	private void Initialize()
	{
		damageScale = new ReactiveProperty<double>( 1.0 ).AddTo(Disposables);
		attackStartTrigger = new Subject<Unit>().AddTo(Disposables);

		// Assigning a new value here disposes the previous loop, so at most one loop runs.
		var attackDisposable = new SerialDisposable().AddTo(Disposables);

		Observable
			.Merge
			(
				context.Enemy.IsAlive.CombineLatestAllTrue(context.StageProgress.IsBoss).DistinctUntilChanged(),
				attackStartTrigger.Select( _ => true )
			)
			.Subscribe
			(
				bossAvailable =>
				{
					if ( bossAvailable )
					{
						// Stops any running loop before building the new one, so a restart never
						// overlaps two loops.
						attackDisposable.Disposable = null;

						var attacker =
							Observable
								.Create<BigInteger>
								(
									observer =>
									{
										// Each subscription gets its own enumerator, so every new
										// loop starts from the first attack.
										var attackEnumerator = context.BossAI.GetAttacks().GetEnumerator();

										var bossAttackDisposable =
											Observable
												.Defer
												(
													() =>
													{
														// Each repeat advances to the next attack; once the
														// sequence ends, the loop completes instead of
														// waiting again.
														var attack = attackEnumerator.MoveNext();
														if ( !attack ) { observer.OnCompleted(); return Observable.Empty<BigInteger>(); }

														return
															Observable
																.Timer( attackEnumerator.Current.Cooldown, context.Scheduler )
																.Select
																(
																	_ =>
																	{
																		return attackEnumerator.Current.Damage;
																	}
																);
													}
												)
												.RepeatSafe()
												.Subscribe
												(
													damage =>
													{
														observer.OnNext(damage);
													}
												);

										// Disposing the loop disposes both the enumerator and any
										// pending timer.
										return StableCompositeDisposable.Create( attackEnumerator, bossAttackDisposable );
									}
								);

							attackDisposable.Disposable =
								attacker
									.Subscribe
									(
										damage =>
										{
											// SelectTarget sets damageScale for the chosen hero,
											// so it must run before the multiply; with no valid
											// target the hit is skipped and not reported.
											var target = SelectTarget();
											if ( target == null ) return;

											damage = BigIntegerMultiplyExtensions.Multiply( damage, damageScale.Value );

											Health.AddToCurrent( target, -damage );
											if ( attackSubject != null ) attackSubject.OnNext( Unit.Default );
										}
									);
					}
					else
					{
						// False means the enemy is dead or the stage is not a boss stage, so the
						// loop stops.
						attackDisposable.Disposable = null;
					}
				}
			)
			.AddTo( Disposables );
	}
	private IHealth SelectTarget()
	{
		var aliveHeroes = context.HeroInventory.Items.Where( hero => hero.IsAlive.Value );

		var array = aliveHeroes.ToArray();
		if ( array.Length <= 0 ) return null;

		var index           = context.BossAI.SelectTarget( array );
		// An index outside the array yields null, and then no hero is hit.
		var targetHero      = array.ElementAtOrDefault( index );
		
		if ( targetHero == null ) return null;

		var heroId                 = targetHero.ItemType.Id;
		var damageReductionPercent = ScalarTalent.SumTalentsOfDouble<Talents.DecreaseBossDamageOnHero>( context.TalentOwner, x => x.HeroId == heroId );

		// Turns the reduction percent into a multiplier with a 1% floor: 30 gives 0.7, and 150
		// gives 0.01.
		damageScale.Value = Math.Max( 100d - damageReductionPercent, 1d ) * 0.01;
		return targetHero.Health;
	}
}
