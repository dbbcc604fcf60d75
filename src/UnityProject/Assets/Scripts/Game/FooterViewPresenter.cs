/*
 * Wires six footer buttons to a shared FooterButtonClickMessage on MessageBroker. It also shows
 * new-item flags for heroes, monsters and achievements. Initialize disables every button and
 * clears every flag before calling the base Initialize. OnLoaded enables the buttons and wires
 * their clicks, flags and read marking once the model is available. Tap-sprint start and complete
 * events disable and re-enable all six buttons together. Items are marked as read when the player
 * leaves a tab, judged from pairs of consecutive footer messages.
 */
using System;
using System.Linq;
using UniRx;

public class FooterViewPresenter : GameModelPresenterBase
{
    public FooterView heroes;
    public FooterView monsters;
    public FooterView weapons;
    public FooterView perks;
    public FooterView achievements;
    public FooterView events;

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        heroes.SetEnable(false);
        heroes.SetNewFlag(false);
        monsters.SetEnable(false);
        monsters.SetNewFlag(false);
        weapons.SetEnable(false);
        weapons.SetNewFlag(false);
        perks.SetEnable(false);
        perks.SetNewFlag(false);
        achievements.SetEnable(false);
        achievements.SetNewFlag(false);
        events.SetEnable(false);
        events.SetNewFlag(false);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var group = new CompositeDisposable();

        // Buttons become usable only here, once the loaded model is available.
        heroes.SetEnable(true);
        heroes.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Heroes)))
            .AddTo(group);
        model.BadgeModel.AnyHeroNew
            .TakeWhileObjectExists(heroes)
            .Subscribe(x => heroes.SetNewFlag(x))
            .AddTo(group);
        // Pairwise emits once per message after the first, and here yields true when the previous
        // message was Heroes. For example, Heroes then Weapons gives (Heroes, Weapons), so heroes
        // are marked read when leaving that tab; Heroes twice also marks them. The first message
        // after subscribing produces nothing.
        MessageBroker.Default.Receive<FooterButtonClickMessage>()
            .Pairwise((old, next) => old.ButtonType == FooterButtonType.Heroes)
            .Where(x => x)
            .Subscribe(_ => model.BadgeModel.MarkHeroesAsRead(model.HeroTypeProvider.AllObjects<HeroType>()))
            .AddTo(group);

        monsters.SetEnable(true);
        monsters.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Monsters)))
            .AddTo(group);
        model.BadgeModel.AnyMonsterNew
            .TakeWhileObjectExists(monsters)
            .Subscribe(x => monsters.SetNewFlag(x))
            .AddTo(group);
        // Same leave-the-tab pattern as heroes. The monster types are read from the inventory at
        // the moment of marking.
        MessageBroker.Default.Receive<FooterButtonClickMessage>()
            .Pairwise((old, next) => old.ButtonType == FooterButtonType.Monsters)
            .Where(x => x)
            .Subscribe(_ => model.BadgeModel.MarkMonstersAsRead(model.MonsterInventory.Items.Select(monster => monster.ItemType)))
            .AddTo(group);

        weapons.SetEnable(true);
        weapons.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Weapons)))
            .AddTo(group);

        perks.SetEnable(true);
        perks.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Perks)))
            .AddTo(group);

        achievements.SetEnable(true);
        achievements.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Achievements)))
            .AddTo(group);
        model.BadgeModel.AnyAchievementNew
            .TakeWhileObjectExists(achievements)
            .Subscribe(x => achievements.SetNewFlag(x))
            .AddTo(group);
        // Same pattern again for achievements, using the achievement inventory's current item
        // types.
        MessageBroker.Default.Receive<FooterButtonClickMessage>()
            .Pairwise((old, next) => old.ButtonType == FooterButtonType.Achievements)
            .Where(x => x)
            .Subscribe(_ => model.BadgeModel.MarkAchivementsAsRead(model.AchievementInventory.Items.Select(achievement => achievement.ItemType)))
            .AddTo(group);

        events.SetEnable(true);
        events.ObserveClick()
            .Subscribe(_ => MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Events)))
            .AddTo(group);

        // Every button is disabled regardless of its earlier state. The complete event below
        // re-enables all six unconditionally.
        MessageBroker.Default.Receive<TapSprintStartEvent>()
            .Subscribe(_ =>
            {
                heroes.SetEnable(false);
                monsters.SetEnable(false);
                weapons.SetEnable(false);
                perks.SetEnable(false);
                achievements.SetEnable(false);
                events.SetEnable(false);
            })
            .AddTo(group);

        MessageBroker.Default.Receive<TapSprintCompleteEvent>()
            .Subscribe(_ =>
            {
                heroes.SetEnable(true);
                monsters.SetEnable(true);
                weapons.SetEnable(true);
                perks.SetEnable(true);
                achievements.SetEnable(true);
                events.SetEnable(true);
            })
            .AddTo(group);

        return StableCompositeDisposableReverse.Create(group);
    }
}

/// <summary>
/// Carries which footer button was clicked. It is published on each footer click and consumed by
/// the Pairwise read marking in OnLoaded.
/// </summary>
public class FooterButtonClickMessage
{
    private FooterButtonType buttonType;

    public FooterButtonClickMessage(FooterButtonType buttonType)
    {
        this.buttonType = buttonType;
    }

    public FooterButtonType ButtonType
    {
        get { return buttonType; }
    }
}
