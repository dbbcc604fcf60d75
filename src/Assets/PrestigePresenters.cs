/*
 * Drives the prestige flow and three other view presenters from broker messages. Opening the
 * prestige view shows round and hero-level bonuses; confirming it runs the prestige command,
 * records the eggs hatched during that call and publishes a result-dialog request, which the
 * result dialog renders with share buttons. A rating prompt is scheduled by stage round, with its
 * state kept in player prefs, and a screen effect plays on skill refresh. Each dialog keeps its
 * per-open subscriptions in a SerialDisposable, so opening it again disposes the previous set
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SocialPlatforms;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class PrestigeResultDialogPresenter : PresenterBase
{
    public Texture2D postImage;
    public PrestigeResultView view;

    /// <summary>
    /// Set in Initialize: the Android helper outside the editor and the stub inside it; every share
    /// button goes through its Line method.
    /// </summary>
    SnsHelper.ISnsPlatform sns;

    protected override IPresenter[] Children
    {
    	get { return EmptyChildren; }
    }

    protected override void BeforeInitialize()
    {
    }

    protected override void Initialize()
    {
    	if (!Application.isEditor) {
    		sns = new SnsHelper.Android();
    	} else {
    		sns = new SnsHelper.Stub();
    	}

    	// Bound to the game object, so the current dialog's subscriptions are also disposed when
    	// the object is destroyed.
    	var dialogDisposable = new SerialDisposable().AddTo(gameObject);
    	MessageBroker.Default.Receive<IPrestigeResultDialogRequest>().Subscribe(request =>
    	{
    		// Clearing first stops the button handlers of an earlier request before new ones are
    		// attached.
    		dialogDisposable.Disposable = null;

    		view.Show();

	        MessageBroker.Default.Publish(new Tutorial.PrestigeResultDialogEvent(true));

    		// View組み立て
    		var hasMana = request.MonsterEggPairs.Select(x => x.Mana).ToArray();
    		var monsters = request.MonsterEggPairs.Select(x => x.MonsterSpriteName).ToArray();
    		var eggs = request.MonsterEggPairs.Select(x => x.EggSpriteName).ToArray();

    		// The three arrays are projected from the same pairs in the same order, so index i in
    		// each describes the same hatch.
    		view.SetMonsters(hasMana, monsters, eggs);
    		view.SetHatching(request.ManaFromEggs);
    		view.SetAllBonus(request.ManaFromPrestige);
    		view.SetTotalBonus(request.TotalMana);
    		// Share lets the close handler below and the request's Response observe one click
    		// stream.
    		var ok = view.ObserveClick().Share();
    		var okDisposable = ok.Subscribe(_ =>
    		{
    			view.Hide();

    			MessageBroker.Default.Publish(new Tutorial.PrestigeResultDialogEvent(false));
    		});
    		var twitter = view.ObserveTwitter().Subscribe(_ =>
    		{
    			sns.Line(postImage, Localization.Get("twitter_message"), Localization.Get("twitter_title"));
    		});
    		var facebook = view.ObserveFacebook().Subscribe(_ =>
    		{
    			sns.Line(postImage, Localization.Get("facebook_message"), Localization.Get("facebook_title"));
    		});
    		var line = view.ObserveLine().Subscribe(_ =>
    		{
    			sns.Line(postImage, Localization.Get("line_message"), Localization.Get("line_title"));
    		});

    		// The returned disposable joins the dialog set, so it is disposed on the next request
    		// or on destroy.
    		var response = request.Response(ok);

    		dialogDisposable.Disposable = StableCompositeDisposable.Create(okDisposable, twitter, facebook, line, response);
    	}).AddTo(gameObject);
    }
}

public class PrestigeViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
	static readonly Logger logger = new Logger("PrestigeViewPresenter");

	public PrestigeView view;

	/// <summary>
	/// Shows or hides the view. PrestigeViewRequest sets it to true, and any result from the view
	/// sets it back to false.
	/// </summary>
	ReactiveProperty<bool> visible;

	protected override IPresenter[] Children
	{
		get { return EmptyChildren; }
	}

	protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
	{
	}

	protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		// With no view, nothing is wired, including OnLoaded.
		if (!view) {
			logger.Warning("view is null");
			return;
		}

		visible = new ReactiveProperty<bool>(false).AddTo(gameObject);
		visible.Subscribe(x =>
			{
				if (x) {
					view.Show();
				} else {
					view.Hide();
				}
			}).AddTo(gameObject);

		MessageBroker.Default.Receive<PrestigeViewRequest>().Subscribe(_ =>
			{
				visible.Value = true;
			}).AddTo(gameObject);

		// Each model passed by TakeNotNullOne goes to OnLoaded, whose disposable lives as long as
		// the game object.
		gameModel.TakeNotNullOne().Subscribe(x => OnLoaded(x).AddTo(gameObject)).AddTo(gameObject);
	}

	IDisposable OnLoaded(GameModel model)
	{
		var dialogDisposable = new SerialDisposable().AddTo(gameObject);

		// A ReactiveProperty replays its value on subscribe. Every emission clears the previous
		// open's bindings, and only true rebinds them.
		var subscription = visible
			.Subscribe(show =>
				{
					dialogDisposable.Disposable = null;
					if (!show)
						return;

					// Bonus labels are read once per open, so later changes appear only after
					// reopening.
					view.SetStageBonus("x" + model.Prestige.ManaFromRound.Value);
					view.SetLevelBonus("x" + model.Prestige.ManaFromHeroLevel.Value);
					var ok = view.ObserveResult().Subscribe(result =>
								{
									// Every result closes the view; only true goes on to run the
									// prestige command.
									visible.Value = false;
									if (!result)
										return;

									var eggHatchEvents = new List<EggHatchEvent>();
										
									// Hatch events are recorded only while this using block is
									// open, that is, during the Execute call.
									using (var __ = model.EggHatchery.ObserveHatch().Subscribe(e => eggHatchEvents.Add(e))) {
										// The result request is built in OnNext; errors and
										// completion are ignored.
										var activateDisposable = model.Prestige.ActivateCommand.Execute(Observer.Create<Unit>(_ =>
											{

												// 孵化結果の取得とイベント送信
												var mana = model.PrestigeInbox.Rewards.OfType<Rewards.Mana>().Where(x => x.From == "PRESTIGE").Select(x => x.Amount.Value).Sum();
												
												// Each hatch becomes one pair. Sprite names come
												// from the type providers' UserInfo, falling back to
												// an empty string, and the flag tells whether that
												// hatch produced mana.
												var monsterEggPairs = eggHatchEvents.Select(item =>
												{
													var egg = model.EggTypeProvider.Get(item.EggId);
													var monster = model.MonsterTypeProvider.Get(item.BabyId);

													return new MonsterEggPair
													{
														MonsterSpriteName = (string)monster.UserInfo.GetValueOrDefault("otomo_sprite", String.Empty),
														EggSpriteName = (string)egg.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
														Mana = item.Mana.HasValue
													};
												}).ToArray();
												
												// Mana is nullable, and Sum skips nulls. For
												// example, hatches of 2, null and 3 give 5; with 10
												// prestige mana the labels read x5, x10 and x15.
												var baseMana = eggHatchEvents.Select(item => item.Mana).Sum();

												MessageBroker.Default.Publish<IPrestigeResultDialogRequest>(new PrestigeResultDialogRequest(
												    monsterEggPairs,
									                "x" + baseMana,
									                "x" + mana,
									                "x" + (baseMana + mana)));

												// Inbox rewards are received only after their
												// amounts were summed for the dialog.
												model.PrestigeInbox.ReceiveAll();
											}, _ => { }, () => { }));
									}
		
								});

						var eggClick = view.ObserveEggClick().Subscribe(__ =>
							{
								MessageBroker.Default.Publish<EggViewRequest>(EggViewRequest.Default);
							});

						dialogDisposable.Disposable = StableCompositeDisposable.Create(ok, eggClick);
				});
		
		// Disposing this removes both the visibility subscription and the current per-open set.
		return StableCompositeDisposable.Create(dialogDisposable, subscription);
	}


	/// <summary>
	/// Carries preformatted labels. Response returns an empty disposable, so the close stream it is
	/// given is not observed here.
	/// </summary>
	public class PrestigeResultDialogRequest : IPrestigeResultDialogRequest
	{
		private MonsterEggPair[] monsterEggPairs;

		private string manaFromEggs;

		private string manaFromPrestige;

		private string totalMana;

		public PrestigeResultDialogRequest(MonsterEggPair[] monsterEggPairs, string manaFromEggs, string manaFromPrestige, string totalMana)
		{
			this.monsterEggPairs = monsterEggPairs;
			this.manaFromEggs = manaFromEggs;
			this.manaFromPrestige = manaFromPrestige;
			this.totalMana = totalMana;
		}

		public MonsterEggPair[] MonsterEggPairs { get { return this.monsterEggPairs; } }

		public string ManaFromEggs { get { return this.manaFromEggs; } }

		public string ManaFromPrestige { get { return this.manaFromPrestige; } }

		public string TotalMana { get { return this.totalMana; } }

		public IDisposable Response(IObservable<Unit> close)
		{
			return Disposable.Empty;
		}
	}
}

/// <summary>
/// Has no data; publishing Default opens the prestige view.
/// </summary>
public class PrestigeViewRequest
{
	public static readonly PrestigeViewRequest Default = new PrestigeViewRequest();
}

public class ReviewRequestPresenter : GameModelPresenterBase
{
	const string NEXT_REVIEW_STAGE_KEY = "review_next_stage";
	/// <summary>
	/// Spacing, in rounds, between prompts.
	/// </summary>
	const int INTERVAL = 20;

	static readonly Logger logger = new Logger("ReviewRequestPresenter");

	AndroidRateUsPopUp popup;
	IDisposable popupDisposable;

	static string GetReviewedKey()
	{
		return "reviewed";
	}

	static bool Reviewed
	{
		set { PlayerPrefsHelper.SetBool(GetReviewedKey(), value); }
		get { return PlayerPrefsHelper.GetBool(GetReviewedKey(), false); }
	}

	static bool Declined
	{
		get { return PlayerPrefsHelper.GetBool("review_declined", false); }
		set { PlayerPrefsHelper.SetBool("review_declined", value); }
	}

	/// <summary>
	/// Round at which the prompt fires. Until a value is saved it reads as INTERVAL; the setter
	/// saves at once.
	/// </summary>
	static int NextStage
	{
		get
		{
			if (PlayerPrefs.HasKey(NEXT_REVIEW_STAGE_KEY)) {
				return PlayerPrefs.GetInt(NEXT_REVIEW_STAGE_KEY);
			}

			return INTERVAL;
		}
		set
		{
			PlayerPrefs.SetInt(NEXT_REVIEW_STAGE_KEY, value);
			PlayerPrefs.Save();

			logger.LogFormatLazy("next stage={0}", value);
		}
	}

	protected override IDisposable OnLoaded(GameModel model)
	{
		// A decline or a rating is stored permanently, and either one stops all later scheduling.
		if(Declined)
		{
			logger.LogFormatLazy("review request is NOT scheduled (already declined)");
			return Disposable.Empty;
		}

		if(Reviewed)
		{
			logger.LogFormatLazy("review request is NOT scheduled (already reviewed)");
			return Disposable.Empty;
		}

		// A target already passed is moved to the next multiple of INTERVAL above the current
		// round. For example, round 45 with target 20 gives (45/20+1)*20 = 60, and round 40 also
		// gives 60.
		if(NextStage < model.StageProgress.Round.Value)
		{
			NextStage = ((model.StageProgress.Round.Value/INTERVAL) + 1) * INTERVAL;
		}

		logger.LogFormatLazy("review request is scheduled, next stage={0}", NextStage);

		var triggers = new List<IObservable<Unit>>();
		// NextStage is read again on every round emission, so a REMIND bump applies without
		// resubscribing.
		triggers.Add(model.StageProgress.Round
			.Where((round) => round >= NextStage)
			.AsUnitObservable());

		popupDisposable = Observable.Merge(triggers)
			.Subscribe((_) => {
				// Only one prompt is shown at a time; triggers that arrive while it is open are
				// dropped.
				if(popup != null)
				{
					logger.Log("review request failed. popup already exists");
					return;
				}

				logger.Log("show review request");

				string title = Localization.Get("review_request_title")
				       , message = Localization.Get("review_request_description")
				       , yes = Localization.Get("review_request_rate")
				       , remind = Localization.Get("review_request_remind")
				       , decline = Localization.Get("review_request_declined");
				const string url = "market://details?id=YOUR_PACKAGE_NAME";

				popup = AndroidRateUsPopUp.Create(title, message, url, yes, remind, decline);
				popup.ActionComplete += OnRatePopupClose;
			});

		return popupDisposable;
	}

	void OnRatePopupClose(AndroidDialogResult result)
	{
		// Detaching and clearing the popup lets the next trigger create a new one.
		popup.ActionComplete -= OnRatePopupClose;
		popup = null;

		switch (result)
		{
		case AndroidDialogResult.RATED:
			Reviewed = true;

			if (popupDisposable != null)
			{
				popupDisposable.Dispose();
			}
			break;

		case AndroidDialogResult.DECLINED:
			Declined = true;

			if (popupDisposable != null)
			{
				popupDisposable.Dispose();
			}
			break;

		case AndroidDialogResult.REMIND:
			// Moves the target one interval further from the stored value, e.g. 60 to 80. The
			// round subscription stays active.
			NextStage += INTERVAL;
			break;
		}
	}
}

/// <summary>
/// Plays the skill refresh effect on each SkillRefreshEvent.
/// </summary>
public class ScreenEffectViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
	static readonly Logger logger = new Logger("ScreenEffectViewPresenter");

	public ScreenEffectView view;

	protected override IPresenter[] Children
	{
		get { return EmptyChildren; }
	}

	protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
	{
	}

	protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		if (!view) {
			logger.Warning("view is null");
			return;
		}

		MessageBroker.Default.Receive<SkillRefreshEvent>().Subscribe(e =>
			{
				view.PlaySkillRefresh();
			}).AddTo(gameObject);
	}
}
