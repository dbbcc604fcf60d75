/*
 * Wraps a prestige skill in a skill slot driven by the tick stream. It exposes the skill's mana
 * values, an activation state and a command that runs the prestige. The state combines the slot
 * state, the main hero level and the total mana, and the command can run only while that state is
 * Available. Running it publishes a begin event and activates the slot. When the slot signals, it
 * moves the result's rewards into the inbox, saves, notifies the caller's observer and publishes a
 * success event.
 */
using UnityEngine;
using UniRx;
using System;
using System.Linq;

public class Prestige : DisposableBase{
	public IReadOnlyReactiveProperty<int> ManaFromRound{get{return this.skill.ManaFromRound;}}
	public IReadOnlyReactiveProperty<int> ManaFromHeroLevel{ get{return this.skill.ManaFromHeroLevel;}}
	public IReadOnlyReactiveProperty<int> TotalMana {get{return this.skill.TotalMana;}}
	public IReadOnlyReactiveProperty<PrestigeActivateState> ActivateState {get{return this.activateState;}}
	public IReactiveCommand<IObserver<Unit>> ActivateCommand{get{return this.activateCommand;}}

	Skills.Prestige skill;
	ReadOnlyReactivePropertySafe<PrestigeActivateState> activateState;
	IReactiveCommand<IObserver<Unit>> activateCommand;

	public Prestige(RewardInbox inbox, IObservable<TimeSpan> ticks, IServiceProvider services, HeroModel mainHero, ISavable savable){
		this.skill = new Skills.Prestige (services).AddTo (Disposables);
		var slot = new SkillSlot (ticks, this.skill).AddTo (Disposables);
		// Applies and clears every reward still waiting in the inbox before prestige state is
		// tracked.
		inbox.ReceiveAll ();

		//プレステージできる条件
		this.activateState = Observable.CombineLatest(
			slot.ActivateState,
			mainHero.Level,
			this.skill.TotalMana, 
			(slotState, level, mana) => {
				// Slot activity and cooldown are checked before level and mana. For example, level
				// 300 with mana 0 and an Available slot gives NoMana, while the same values during
				// cooldown give CooldownRemaining.
				if (slotState == SkillSlotActivateState.Activating) {
					return PrestigeActivateState.Activating;
				} else if (slotState == SkillSlotActivateState.CooldownRemaining) {
					return PrestigeActivateState.CooldownRemaining;
				} else if (level < 250) {
					return PrestigeActivateState.NotEnoughMainHeroLevel;
				} else if (mana <= 0) {
					return PrestigeActivateState.NoMana;
				} else if (slotState == SkillSlotActivateState.Available) {
					return PrestigeActivateState.Available;
				}
				Debug.Assert (false);
				return PrestigeActivateState.Unknown;
			}
		).ToReadOnlyReactivePropertySafe ().AddTo (Disposables);

		this.activateCommand = this.activateState
			.Select(x => x == PrestigeActivateState.Available)
			.ToReactiveCommand<IObserver<Unit>>()
			.AddTo (Disposables);
		
		this.activateCommand.Subscribe (observer => {
			MessageBroker.Default.Publish(PrestigeBeginEvent.Default);
			slot.ActivateCommand.Execute (SkillSlotActivateContext.Create (
				EmptyServiceProvider.Default,
				Observer.Create<Unit>(
					unit => {
						// With no skill instance, no rewards are added and nothing is saved, but
						// the observer and the success event still fire.
						if(slot.SkillInstance.Value != null){
							var result = (Skills.PrestigeResult) slot.SkillInstance.Value.Result.Value;

							foreach(var reward in result.Rewards){
								inbox.Add(reward);
							}

							// Saves once, after all rewards of the result are in the inbox.
							savable.Save();
						}
						observer.OnNext(Unit.Default); 
						MessageBroker.Default.Publish(PrestigeSuccessEvent.Default);
					},
					error => observer.OnError(error),
					() => observer.OnCompleted()
				)
			));
		}).AddTo (Disposables);
	}
}

public struct PrestigeBeginEvent{
	public static readonly PrestigeBeginEvent Default = new PrestigeBeginEvent();
}

public struct PrestigeSuccessEvent{
	public static readonly PrestigeSuccessEvent Default = new PrestigeSuccessEvent();
}
