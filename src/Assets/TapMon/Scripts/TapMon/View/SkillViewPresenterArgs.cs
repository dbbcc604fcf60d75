/*
 * Inputs for a skill presenter: the current hero and game model, both reactive.
 */
using UniRx;

public class SkillViewPresenterArgs
{
    public IReadOnlyReactiveProperty<HeroModel> Hero { get; set; }
    public IReadOnlyReactiveProperty<GameModel> GameModel { get; set; }
}
