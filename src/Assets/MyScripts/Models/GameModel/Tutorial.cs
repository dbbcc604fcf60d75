/*
 * Decides when each one-time tutorial starts, and keeps at most one of them current at a time.
 * Each tutorial gets a trigger stream built from game state held by GameModel. The triggers are
 * merged and paired, in order, with moments when no tutorial is current. Each pairing marks the
 * tutorial completed and makes it current. EndCurrent clears it, which lets the next queued
 * tutorial through. Completing tutorial_2 also turns on enemy respawning.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UniRx.Diagnostics;
using ScottGarland;

public class Tutorial : DisposableBase
{
	static readonly Logger logger = new Logger("Tutorial");

	/// <summary>
	/// This message is received through MessageBroker.Default. An event with IsOpen false counts
	/// toward starting tutorial_12.
	/// </summary>
	public class PrestigeResultDialogEvent
	{
		bool isOpen;

		public PrestigeResultDialogEvent(bool isOpen)
		{
			this.isOpen = isOpen;
		}

		public bool IsOpen
		{
			get { return this.isOpen; }
		}
	}

	GameModel parent;
	/// <summary>
	/// Holds the tutorial on show, or null when none is; a null value is what lets a queued
	/// tutorial start.
	/// </summary>
	ReactivePropertyLate<TutorialModel> current;

	public Tutorial(GameModel parent)
	{
		this.parent = parent;

		Initialize();
	}

	public IReadOnlyReactiveProperty<TutorialModel> Current
	{
		get { return current; }
	}

	/// <summary>
	/// Returns false and changes nothing when no tutorial is current. Otherwise it sets current to
	/// null, which can start the next tutorial waiting in StartAllTutorials.
	/// </summary>
	public bool EndCurrent()
	{
		if (current.Value == null) { return false; }

		logger.LogFormatLazy("complete tutorial, id={0}", this.current.Value.ItemType.Id);

		current.Value = null;

		return true;
	}

	void Initialize()
	{
		current = new ReactivePropertyLate<TutorialModel>().AddTo(Disposables);
		// Logs only changes made after subscribing, because the value held at subscription is
		// skipped.
		current.SkipLatestValueOnSubscribe().Subscribe(tutorial =>
		{
			if (tutorial != null)
			{
				logger.LogFormatLazy("tutorial started, id={0}", tutorial.ItemType.Id);
			}
			else
			{
				logger.Log("tutorial is null");
			}
		}).AddTo(Disposables);

		StartAllTutorials(parent).AddTo(Disposables);

		// When tutorial_2 completes, enemy respawning is switched on.
		parent.TutorialInventory.ItemsForIds["tutorial_2"].IsCompleted
			.Where(x => x)
			.Subscribe(x => parent.EnemyRespawner.Enabled.Value = true)
			.AddTo(Disposables);
	}

	/// <summary>
	/// Returns one CompositeDisposable that owns the subscription driving all the tutorials;
	/// Initialize attaches it to this object's Disposables.
	/// </summary>
	IDisposable StartAllTutorials(GameModel parent)
	{
		var disposables = new CompositeDisposable();
		var startableTutorials = new List<IObservable<TutorialModel>>();
		var tutorial_1 = parent.TutorialInventory.ItemsForIds["tutorial_1"];

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_1,
			Observable.Timer(TimeSpan.FromSeconds(1))
			));

		var tutorial_2 = parent.TutorialInventory.ItemsForIds["tutorial_2"];
		// Each of tutorials 2 and 3 waits for the one before it to be completed.
		var tutorial_2_Trigger = tutorial_1.IsCompleted.TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_2,
			tutorial_2_Trigger
			));

		var tutorial_3 = parent.TutorialInventory.ItemsForIds["tutorial_3"];
		var tutorial_3_Trigger = tutorial_2.IsCompleted.TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_3,
			tutorial_3_Trigger
			));

		var tutorial_4 = parent.TutorialInventory.ItemsForIds["tutorial_4"];
		var tutorial_4_Hero = parent.HeroInventory.ItemsForIds["hero_takuto"];
		// Tutorial 4 needs tutorial 3 completed and enough gold for hero_takuto's level-up cost.
		var tutorial_4_TriggerWithConditions = parent.MoneyInventory.GoldWallet.CanSpendReactive(tutorial_4_Hero.LevelUpCost);
		var tutorial_4_Trigger = tutorial_3.IsCompleted
			.CombineLatestAllTrue(tutorial_4_TriggerWithConditions)
			.TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_4,
			tutorial_4_Trigger
			));

		var tutorial_5 = parent.TutorialInventory.ItemsForIds["tutorial_5"];
		var mary = parent.HeroTypeProvider.Get("hero_mary");
		var maryCost = parent.HeroInventory.HeroCost(mary);
		var unlocked = parent.HeroInventory.ItemsForIds.ContainsKeyAsReactiveProperty("hero_mary");
		var canSpend = parent.MoneyInventory.GoldWallet.CanSpendReactive(maryCost);
		var condition2 = parent.HeroInventory.ItemsForIds["hero_takuto"].Level.Select(lv => lv >= 2);
		// Tutorial 5 needs four things at once: tutorial 4 completed, hero_mary not yet in the
		// hero inventory, enough gold for her cost, and hero_takuto at level 2 or above.
		var tutorial_5_Trigger = tutorial_4.IsCompleted
			.CombineLatestAllTrue(unlocked.Select(x => !x), canSpend, condition2)
			.TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_5,
			tutorial_5_Trigger
			));

		var tutorial_6 = parent.TutorialInventory.ItemsForIds["tutorial_6"];
		// This reads the SpawnInfo of the enemy that is current when this code runs, and waits for
		// a spawn tagged "boss".
		var tutorial_6_Trigger = parent.BattleTarget.CurrentEnemy.Value.SpawnInfo
			.TakeOne(info => info != null && info.Tag == "boss");

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_6,
			tutorial_6_Trigger
		));

		var tutorial_7 = parent.TutorialInventory.ItemsForIds["tutorial_7"];
		// Fires the first time offline gold is at least 1.
		var tutorial_7_Trigger = parent.OfflineGold
			.TakeOne(x => x >= new BigInteger(1));

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_7,
			tutorial_7_Trigger
		));

		var tutorial_9 = parent.TutorialInventory.ItemsForIds["tutorial_9"];
		// Fires the first time an Egg reward is added to the drop inbox.
		var tutorial_9_Trigger = parent.DropInbox.Rewards.ObserveAdd()
			.TakeOne(e => e.Value is Rewards.Egg);

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_9,
			tutorial_9_Trigger
		));

		var tutorial_10 = parent.TutorialInventory.ItemsForIds["tutorial_10"];
		var tutorial_10_Trigger = parent.Prestige.ActivateCommand.CanExecute.TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_10,
			tutorial_10_Trigger
		));

		var tutorial_12 = parent.TutorialInventory.ItemsForIds["tutorial_12"];
		// notifyCurrentCount makes a monster already held count at once, so this does not wait for
		// a new one to be added.
		var tutorial_12_TriggerForMonsterAdd = parent.MonsterInventory.Items.ObserveCountChanged(notifyCurrentCount:true)
			.Where(x => x >= 1)
			.TakeOne();
		var openDialogFlag = MessageBroker.Default.Receive<Tutorial.PrestigeResultDialogEvent>().Select(e => e.IsOpen);
		var tutorial_12_TriggerForCloseDialog = openDialogFlag.Where(x => !x).TakeOne();
		// Zip fires only after both a monster is held and the prestige result dialog has been
		// reported closed, in either order.
		var tutorial_12_Trigger = Observable.Zip(
			tutorial_12_TriggerForMonsterAdd.AsUnitObservable(),
			tutorial_12_TriggerForCloseDialog.AsUnitObservable()
		).TakeOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_12,
			tutorial_12_Trigger
		));

		var tutorial_13 = parent.TutorialInventory.ItemsForIds["tutorial_13"];
		var tutorial_13_TriggerFirstSkillLevel = parent.HeroInventory.ItemsForIds["hero_takuto"].Level.Select(x => x >= 10);
		var tutorial_13_TriggerFirstSkill = parent.Statistics.FirstSkill.Select(x => !x);
		// Needs hero_takuto at level 10 or more while Statistics.FirstSkill is still false.
		var tutorial_13_Trigger = tutorial_13_TriggerFirstSkillLevel.CombineLatestAllTrue(tutorial_13_TriggerFirstSkill).TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_13,
			tutorial_13_Trigger
		));

		var tutorial_14 = parent.TutorialInventory.ItemsForIds["tutorial_14"];
		// True only while the wave is exactly 10 and it is not a boss wave.
		var tutorial_14_TriggerWaveLength = parent.StageProgress.Wave.Select(x => x == 10);
		var tutorial_14_TriggerNotBoss = parent.StageProgress.IsBoss.Select(x => !x);
		var tutorial_14_Trigger = tutorial_14_TriggerWaveLength.CombineLatestAllTrue(tutorial_14_TriggerNotBoss).TakeTrueOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_14,
			tutorial_14_Trigger
		));

		var tutorial_15 = parent.TutorialInventory.ItemsForIds["tutorial_15"];
		// Fires on the first change of BossCanceled from false to true.
		var tutorial_15_Trigger = parent.StageProgress.BossCanceled.ObserveFalseToTrue().TakeOne();

		startableTutorials.Add(StartableTutorial(
			parent.Ticker,
			tutorial_15,
			tutorial_15_Trigger
		));

		var autoCompleted = Observable.Merge(startableTutorials);
		// Emits each time the current tutorial is null, so that a waiting tutorial can be let
		// through.
		var noTutorial = current.GetLateObservable(false).Where(x => x == null);

		//modelそのものが変更を受け取るようにする
		autoCompleted.ZipIntoTuple(noTutorial)
			.Subscribe(tuple => {
				var tutorial = tuple.Item1;
				tutorial.IsCompleted.Value = true;
				current.Value = tutorial;
			}
		)
		.AddTo(disposables);

		return disposables;
	}

	/// <summary>
	/// Builds one tutorial's stream. It first waits for a single value from ticker, and only then
	/// subscribes to trigger. Each value from the trigger is mapped to the tutorial. The stream
	/// ends as soon as IsCompleted yields true.
	/// </summary>
	static IObservable<TutorialModel> StartableTutorial<T>(IObservable<TimeSpan> ticker, TutorialModel tutorial, IObservable<T> trigger)
	{
		return ticker.Take(1)
			.ContinueWith(_ => trigger)
			.TakeUntil(tutorial.IsCompleted.Where(x => x))
			.Select(_ => tutorial);
	}
}
