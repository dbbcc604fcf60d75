/*
 * Root presenter of the scene's presenter tree: it names its child presenters through Children,
 * creates the game model in BeforeInitialize and passes it down before the children initialize.
 * Most children receive the container's Model observable directly. Hero and skill presenters
 * instead get an argument object that pairs that model with a per-hero property selected by a hero
 * id. The model must be created before any propagation, because every argument is built from
 * gameModelContainer.Model. Initialize then makes a single call to KillAppOnException.Enable.
 */
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class MockPresenter : PresenterBase
{
    /// <summary>
    /// Container class of GameModel.
    /// </summary>
    public GameModelContainer gameModelContainer;
    /// <summary>
    /// Child presenters are public fields set from the Unity inspector. Nothing here checks them
    /// for null, so BeforeInitialize dereferences each one it propagates to and fails on an
    /// unassigned field.
    /// </summary>
    public NotificationPresenter notificationPresenter;
    public GameCenterPresenter gameCenterPresenter;
    public ReviewRequestPresenter reviewRequestPresenter;
    public LogInOutPresenter logInOutPresenter;
    public HeaderViewPresenter headerViewPresenter;
    public	FooterViewPresenter footerViewPresenter;
    public DpsViewPresenter dpsViewPresenter;
    public PartyViewPresenter partyViewPresenter;
    public	MonsterViewPresenter monsterViewPresenter;
    public	WeaponViewPresenter weaponViewPresenter;
    public WeaponListViewPresenter weaponListViewPresenter;
    public ShopViewPresenter shopViewPresenter;
    public	AchievementViewPresenter achievementViewPresenter;
    public	EventViewPresenter eventViewPresenter;
    public	EnemyPresenter enemyPresenter;
    public	DropViewPresenter dropViewPresenter;
    /// <summary>
    /// The seven hero presenters pair up by position with ability1 to ability7: BeforeInitialize
    /// gives mainHero and ability1 the same hero id, hero1 and ability2 the next one, and so on
    /// through hero6 and ability7.
    /// </summary>
    public	HeroViewPresenter mainHero;
    public	HeroViewPresenter hero1;
    public	HeroViewPresenter hero2;
    public	HeroViewPresenter hero3;
    public	HeroViewPresenter hero4;
    public	HeroViewPresenter hero5;
    public	HeroViewPresenter hero6;
    public	TapAttackerPresenter tapAttackerPresenter;
    public	SkillViewPresenter ability1;
    public	SkillViewPresenter ability2;
    public	SkillViewPresenter ability3;
    public	SkillViewPresenter ability4;
    public	SkillViewPresenter ability5;
    public	SkillViewPresenter ability6;
    public	SkillViewPresenter ability7;
    public	PrestigeViewPresenter prestigeViewPresenter;
    public	PrestigeResultDialogPresenter prestigeResultDialogPresenter;
    public	ConfirmDialogPresenter confirmDialogPresenter;
    public	PartyDialogPresenter partyDialogPresenter;
    public	EggViewPresenter eggViewPresenter;
    public	OfflineGoldViewPresenter offlineGoldViewPresenter;
    public ContinueDialogPresenter continueDialogPresenter;
    public FairyViewPresenter fairyViewPresenter;
    public FairySkillPresenter fairySkillPresenter;
    public TutorialPresenter tutorialPresenter;
    public UserPresenter userPresenter;
    public DiamondConsumerPresenter diamondConsumerPresenter;
    public AreaViewPresenter areaViewPresenter;
    public GoldRushViewPresenter goldRushViewPresenter;
    public SplashViewPresenter splashViewPresenter;
    public InterstitialAdPresenter insterstitialAdPresenter;
    public SettingsDialogPresenter settingsDialogPresenter;
    public GoogleAnalyticsPresenter googleAnalyticsPresenter;
    public EventRewardListDialogPresenter eventRewardListDialogPresenter;
    public EventResultDialogPresenter eventResultDialogPresenter;
    public EventRewardDialogPresenter eventRewardDialogPresenter;
    public InfoDialogPresenter infoDialogPreseter;
    public WeaponGachaViewPresenter weaponGachaViewPresenter;
    public ScreenEffectViewPresenter screenEffectViewPresenter;
	
    public MockPresenter()
    {
    }

    /// <summary>
    /// PresenterBase uses this list to find the presenters it initializes together with this one; a
    /// new array is built from the current field values on every get.
    /// </summary>
    protected override IPresenter[] Children
    {
    	get
    	{
            return new IPresenter[]
			{
			    notificationPresenter,
			    gameCenterPresenter,
			    reviewRequestPresenter,
			    logInOutPresenter,
			    headerViewPresenter,
			    footerViewPresenter,
			    dpsViewPresenter,
			    partyViewPresenter,
			    monsterViewPresenter,
			    weaponViewPresenter,
				weaponListViewPresenter,
				shopViewPresenter,
				achievementViewPresenter,
				eventViewPresenter,
			    enemyPresenter,
			    dropViewPresenter,
                mainHero,
                hero1,
                hero2,
                hero3,
                hero4,
                hero5,
                hero6,
                tapAttackerPresenter,
			    ability1,
			    ability2,
			    ability3,
			    ability4,
			    ability5,
			    ability6,
			    ability7,
			    prestigeViewPresenter,
                prestigeResultDialogPresenter,
                confirmDialogPresenter,
                partyDialogPresenter,
			    eggViewPresenter,
			    offlineGoldViewPresenter,
			    continueDialogPresenter,
			    fairyViewPresenter,
                fairySkillPresenter,
			    tutorialPresenter,
			    userPresenter,
				diamondConsumerPresenter,
				areaViewPresenter,
				goldRushViewPresenter,
			    splashViewPresenter,
			    insterstitialAdPresenter,
			    settingsDialogPresenter,
			    googleAnalyticsPresenter,
			    eventRewardListDialogPresenter,
                eventResultDialogPresenter,
				eventRewardDialogPresenter,
				infoDialogPreseter,
			    weaponGachaViewPresenter,
			    screenEffectViewPresenter
        	};
    	}
    }

    /// <summary>
    /// PresenterBase runs a parent's BeforeInitialize before its children initialize, so
    /// propagating here gives each child its argument in time; moving these calls into Initialize
    /// would leave the children starting without a model.
    /// </summary>
    protected override void BeforeInitialize()
    {
        // load game model
        // NOTE: model creation is delayed until BeforeInitialize method is called!
        gameModelContainer.CreateModel();

        // propagate game model to child views
        notificationPresenter.PropagateArgument(gameModelContainer.Model);
        // Each call passes the same Model observable rather than a snapshot, so a child sees any
        // later value the container publishes.
        gameCenterPresenter.PropagateArgument(gameModelContainer.Model);
        reviewRequestPresenter.PropagateArgument(gameModelContainer.Model);
        logInOutPresenter.PropagateArgument(gameModelContainer.Model);
        headerViewPresenter.PropagateArgument(gameModelContainer.Model);
        footerViewPresenter.PropagateArgument(gameModelContainer.Model);
        dpsViewPresenter.PropagateArgument(gameModelContainer.Model);
        partyViewPresenter.PropagateArgument(gameModelContainer.Model);
        monsterViewPresenter.PropagateArgument(gameModelContainer.Model);
        weaponViewPresenter.PropagateArgument(gameModelContainer.Model);
        weaponListViewPresenter.PropagateArgument(gameModelContainer.Model);
        shopViewPresenter.PropagateArgument(gameModelContainer.Model);
        achievementViewPresenter.PropagateArgument(gameModelContainer.Model);
        eventViewPresenter.PropagateArgument(gameModelContainer.Model);
        enemyPresenter.PropagateArgument(gameModelContainer.Model);
        dropViewPresenter.PropagateArgument(gameModelContainer.Model);
        // Hero presenters take a HeroViewPresenterArgs instead of the bare model; the helper below
        // narrows the model to the one hero with the given id.
        PropagateArgumentToHeroViewPresenter(mainHero, "hero_takuto");
        PropagateArgumentToHeroViewPresenter(hero1, "hero_mary");
        PropagateArgumentToHeroViewPresenter(hero2, "hero_josef");
        PropagateArgumentToHeroViewPresenter(hero3, "hero_phynn");
        PropagateArgumentToHeroViewPresenter(hero4, "hero_sylvia");
        PropagateArgumentToHeroViewPresenter(hero5, "hero_ken");
        PropagateArgumentToHeroViewPresenter(hero6, "hero_yaito");
        tapAttackerPresenter.PropagateArgument(gameModelContainer.Model);
        // Skill presenters get the same narrowing, wrapped in SkillViewPresenterArgs.
        PropagateArgumentToSkillViewPresenter(ability1, "hero_takuto");
        PropagateArgumentToSkillViewPresenter(ability2, "hero_mary");
        PropagateArgumentToSkillViewPresenter(ability3, "hero_josef");
        PropagateArgumentToSkillViewPresenter(ability4, "hero_phynn");
        PropagateArgumentToSkillViewPresenter(ability5, "hero_sylvia");
        PropagateArgumentToSkillViewPresenter(ability6, "hero_ken");
        PropagateArgumentToSkillViewPresenter(ability7, "hero_yaito");
        prestigeViewPresenter.PropagateArgument(gameModelContainer.Model);
        eggViewPresenter.PropagateArgument(gameModelContainer.Model);
        offlineGoldViewPresenter.PropagateArgument(gameModelContainer.Model);
        continueDialogPresenter.PropagateArgument(gameModelContainer.Model);
        fairyViewPresenter.PropagateArgument(gameModelContainer.Model);
        fairySkillPresenter.PropagateArgument(gameModelContainer.Model);
        tutorialPresenter.PropagateArgument(gameModelContainer.Model);
        userPresenter.PropagateArgument(gameModelContainer.Model);
        diamondConsumerPresenter.PropagateArgument(gameModelContainer.Model);
        areaViewPresenter.PropagateArgument(gameModelContainer.Model);
        goldRushViewPresenter.PropagateArgument(gameModelContainer.Model);
        splashViewPresenter.PropagateArgument(gameModelContainer.Model);
        insterstitialAdPresenter.PropagateArgument(gameModelContainer.Model);
        settingsDialogPresenter.PropagateArgument(gameModelContainer.Model);
        eventRewardListDialogPresenter.PropagateArgument(gameModelContainer.Model);
        eventResultDialogPresenter.PropagateArgument(gameModelContainer.Model);
        infoDialogPreseter.PropagateArgument(gameModelContainer.Model);
        weaponGachaViewPresenter.PropagateArgument(gameModelContainer.Model);
        screenEffectViewPresenter.PropagateArgument(gameModelContainer.Model);
	}
	
    /// <summary>
    /// Runs after the children have initialized with the arguments propagated above.
    /// </summary>
    protected override void Initialize()
	{
        KillAppOnException.Enable();
	}

    /// <summary>
    /// Builds an observable for one hero. For each non-null model, SelectMany subscribes to that
    /// model's HeroInventory.ItemsForIds entry for heroId and flattens it into a single read-only
    /// reactive property. The presenter gets both this property and the raw Model, so it can react
    /// to the hero and to the rest of the game state.
    /// </summary>
    void PropagateArgumentToHeroViewPresenter(HeroViewPresenter presenter, string heroId)
    {
	    // Where(x => x != null) skips null values of Model, so HeroInventory is never read from a
	    // null model.
	    var hero = gameModelContainer.Model
            .Where(x => x != null)
            .SelectMany(model => model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty(heroId))
            .ToReadOnlyReactivePropertySafe();

        presenter.PropagateArgument(new HeroViewPresenterArgs
        {
            Hero = hero, 
            GameModel = gameModelContainer.Model
        });
    }

    /// <summary>
    /// Same pipeline as PropagateArgumentToHeroViewPresenter; only the argument type the skill
    /// presenter expects differs.
    /// </summary>
    void PropagateArgumentToSkillViewPresenter(SkillViewPresenter presenter, string heroId)
    {
	    var hero = gameModelContainer.Model
            .Where(x => x != null)
            .SelectMany(model => model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty(heroId))
            .ToReadOnlyReactivePropertySafe();
	    
	    presenter.PropagateArgument(new SkillViewPresenterArgs
        {
            Hero = hero, 
            GameModel = gameModelContainer.Model
        });
    }
}
