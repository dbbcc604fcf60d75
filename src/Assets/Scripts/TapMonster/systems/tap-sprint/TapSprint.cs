/*
 * Runs a timed tap challenge tied to an event. Start points the battle target at a special enemy,
 * counts each tap attack and starts a countdown. When the countdown reaches zero, the session is
 * torn down, which restores the normal target and stops counting, and a completion event carries
 * the final tap count. All of a session's subscriptions live in one composite held by a serial
 * disposable, and IsRunning reports whether that holder is non-null.
 */
using MonsterLove.StateMachine;
using System;
using UniRx;
using UnityEngine;

public class TapSprint : DisposableBase {
	// properties

	static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger(typeof(TapSprint).Name);

	public bool IsRunning { get { return sessionDisposable.Disposable != null; } }
	public IReadOnlyReactiveProperty<int> TapCount { get { return tapCount; } }
	public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining { get { return timer.TimeRemaining; } }

	// fields

	TapAttacker tapAttacker;
	BattleTarget battleTarget;
	TapMonster.EventInventory eventInventory;
	ReactiveProperty<int> tapCount;
	SerialDisposable sessionDisposable;
	CountdownTickTimer timer;

	// constructors

	public TapSprint(
		TapAttacker tapAttacker,
		BattleTarget battleTarget,
		TapMonster.EventInventory eventInventory,
		IObservable<TimeSpan> ticks
	) {
		this.tapAttacker = tapAttacker;
		this.battleTarget = battleTarget;
		this.eventInventory = eventInventory;

		tapCount = new ReactiveProperty<int>().AddTo(Disposables);
		sessionDisposable = new SerialDisposable().AddTo(Disposables);
		timer = new CountdownTickTimer(ticks).AddTo(Disposables);
	}

	// methods

	public void Start(string eventId, string enemyId, TimeSpan dueTime) {
		// Only one session runs at a time, so a second Start while running throws.
		if (sessionDisposable.Disposable != null) {
			throw new InvalidOperationException("Tap Sprint is now running.");
		}

		// An event that is missing or already submitted logs an error and returns before any state
		// changes.
		var eventModel = eventInventory.GetOrAddEvent(eventId);
		if (eventModel == null) {
			logger.ErrorFormatLazy("event id not found in the event types, event id={0}", eventId);
			return;
		}

		if (eventModel.IsSubmitted.Value) {
			logger.ErrorFormatLazy("event already submitted, event id={0}", eventId);
			return;
		}

		logger.LogFormatLazy("start, event id={0}", eventId);

		var disposable = new CompositeDisposable();

		battleTarget.SpecialEnemy.SpawnInfo.Value = new EnemySpawnInfo(enemyId, "tapsprint", 1);
		battleTarget.TargetType.Value = BattleTargetType.TapSprint;
		// This is registered in the session composite, so the target type returns to Normal
		// whenever the session is disposed.
		Disposable.Create(() => {
			battleTarget.TargetType.Value = BattleTargetType.Normal;
		}).AddTo(disposable);

		tapCount.Value = 0;
		tapAttacker.ObserveAttack().Subscribe(_ => {
			tapCount.Value++;
		}).AddTo(disposable);

		MessageBroker.Default.Publish(new FairyDisableVote("TAP_SPRINT", true));
		MessageBroker.Default.Publish(new TapSprintStartEvent(eventModel));

		timer.Start(dueTime);
		timer.TimeRemaining.Where(x => timer.IsRunning && x <= TimeSpan.Zero).Subscribe(_ => {
			// Clearing the serial disposable disposes this session's subscriptions first, so taps
			// stop counting before the final count is published and the fairy vote is released.
			sessionDisposable.Disposable = null;
			MessageBroker.Default.Publish(new TapSprintCompleteEvent(tapCount.Value, eventModel));
			MessageBroker.Default.Publish(new FairyDisableVote("TAP_SPRINT", false));
		}).AddTo(disposable);

		// The holder is assigned last, so IsRunning turns true only after the whole session is set
		// up.
		sessionDisposable.Disposable = disposable;
	}
}
