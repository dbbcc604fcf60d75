/*
 * Ties the game model's login status and clock to the app lifecycle. Once the first model arrives
 * it is cached, every save stamps a logout time, and login begins after a clock fetch. Pausing
 * logs out and revokes the clock, resuming fetches and logs in again, and quitting logs out and
 * revokes.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;

public class LogInOutPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger(nameof(LogInOutPresenter));

    GameModel cachedModel;

    protected override IPresenter[] Children
    {
        get
        {
            return EmptyChildren;
        }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        gameModel
            .TakeNotNullOne()
            .Subscribe(model =>
            {
                // Cached for the lifecycle callbacks, which do nothing until it is set.
                cachedModel = model;

                model.ObserveSaving()
                    .Subscribe(_ =>
                    {
                        model.LoginStatus.SetLogoutAt();
                    })
                    .AddTo(gameObject);

                // The clock is fetched before login begins, the same order used on resume.
                model.Clock.Fetch();
                model.LoginStatus.BeginLogin();
            })
            .AddTo(gameObject);
    }

    void OnApplicationQuit()
    {
        if (cachedModel == null)
        {
            return;
        }

        logger.LogFormatLazy("quit");

        cachedModel.LoginStatus.Logout();
        cachedModel.Clock.Revoke();

        logger.LogFormatLazy("saved");
    }

    void OnApplicationPause(bool pause)
    {
        if (cachedModel == null)
        {
            return;
        }

        logger.Log(pause ? "pause" : "unpause");

        if (!pause)
        {
            cachedModel.Clock.Fetch();
            cachedModel.LoginStatus.BeginLogin();
        }
        else
        {
            // Logout runs before Revoke, the reverse of the resume order.
            cachedModel.LoginStatus.Logout();
            cachedModel.Clock.Revoke();
        }
    }
}
