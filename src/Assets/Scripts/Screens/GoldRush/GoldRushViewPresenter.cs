/*
 * Forwards gold-rush begin and end messages from the global MessageBroker to the view. The game
 * model argument is not used.
 */
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using Logger = UniRx.Diagnostics.Logger;

public class GoldRushViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    private static Logger logger = new Logger("GoldRushViewPresenter");

    public GoldRushView view;

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without an assigned view, neither message is subscribed. Initialization only logs a
        // warning and does nothing else.
        if (!view)
        {
            logger.Warning("view is null");
            return;
        }

        MessageBroker.Default.Receive<GoldRushBeginEvent>()
            .Subscribe(e =>
            {
                view.OnGoldRush();
            })
            .AddTo(gameObject);

        MessageBroker.Default.Receive<GoldRushEndEvent>()
            .Subscribe(e =>
            {
                view.OnEndGoldRush();
            })
            .AddTo(gameObject);
    }
}
