/*
 * Parent presenter of the debug menu. Before initialization it passes the container's model to
 * each child presenter, and it switches the menu to the Prestige page when a PrestigeViewRequest
 * arrives.
 */
using System;
using UniRx;
using UniRx.Diagnostics;

public class DebugMenuPresenter : PresenterBase
{
	public DebugMenu debugMenu;

	public GameModelContainer gameModelContainer;
	public LogInOutPresenter logInOutPresenter;
    public GameCenterPresenter gameCenterPresenter;
	public PartyViewPresenter partyViewPresenter;
	public MonsterViewPresenter monsterViewPresenter;
	public WeaponListViewPresenter weaponListViewPresenter;
	public AchievementViewPresenter achievementViewPresenter;
	public ShopViewPresenter shopViewPresenter;
	public PrestigeViewPresenter prestigeViewPresenter;

	/// <summary>
	/// Builds a new array on each access, listing the eight child presenters that BeforeInitialize
	/// feeds.
	/// </summary>
	protected override IPresenter[] Children
	{
		get
		{
			return new IPresenter[]
			{
				logInOutPresenter,
                gameCenterPresenter,
				partyViewPresenter,
				monsterViewPresenter,
				weaponListViewPresenter,
				achievementViewPresenter,
				shopViewPresenter,
				prestigeViewPresenter,
			};
		}
	}

	/// <summary>
	/// Each of the eight children receives the same model from the container.
	/// </summary>
	protected override void BeforeInitialize ()
	{
		logInOutPresenter.PropagateArgument(gameModelContainer.Model);
        gameCenterPresenter.PropagateArgument(gameModelContainer.Model);
		partyViewPresenter.PropagateArgument(gameModelContainer.Model);
		monsterViewPresenter.PropagateArgument(gameModelContainer.Model);
		weaponListViewPresenter.PropagateArgument(gameModelContainer.Model);
		achievementViewPresenter.PropagateArgument(gameModelContainer.Model);
		shopViewPresenter.PropagateArgument(gameModelContainer.Model);
		prestigeViewPresenter.PropagateArgument (gameModelContainer.Model);
	}

	protected override void Initialize()
	{
		// Bound to this game object, so the page switch stops when the object is destroyed.
		MessageBroker.Default.Receive<PrestigeViewRequest> ().Subscribe (_ => debugMenu.CurrentPage = DebugMenu.Page.Prestige).AddTo (gameObject);
	}
}
