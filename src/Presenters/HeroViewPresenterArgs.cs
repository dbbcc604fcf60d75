/*
 * Carries the reactive hero and game model that HeroViewPresenter binds to its view.
 */
using UniRx;

public class HeroViewPresenterArgs
{
    public IReadOnlyReactiveProperty<HeroModel> Hero
    {
        set;
        get;
    }

    public IReadOnlyReactiveProperty<GameModel> GameModel
    {
        set;
        get;
    }
}
