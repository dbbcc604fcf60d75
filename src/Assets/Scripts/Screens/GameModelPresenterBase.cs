/*
 * Base for presenters that wait for the first non-null GameModel, then call OnLoaded exactly once.
 */
using System;
using UniRx;
using UniRx.Diagnostics;

/// <summary>
/// <see cref="GameModel"/>を購読して表示等を行うクラスのベースクラス
/// </summary>
public abstract class GameModelPresenterBase : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    protected abstract IDisposable OnLoaded(GameModel model);

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // The subscription OnLoaded returns is bound to the GameObject, so it lives until the
        // object is destroyed.
        gameModel.TakeNotNullOne().Subscribe(model => { OnLoaded(model).AddTo(gameObject); })
            .AddTo(gameObject);
    }
}
