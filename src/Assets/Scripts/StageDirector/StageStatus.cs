/*
 * Computes waves per round. The value starts at 10, is reduced by DecreaseWavesPerRound talents of
 * the given owner, and is held in a RangeProperty bounded by 5 and 10.
 */
using UniRx;
using Thing.Normal2D.Talent;
using Thing.Normal2D.Talent.SimpleCalcurators;
using UnityGameMasterpiece.Thing.Normal2D.Talent;
using Thing.Normal2D.Talent.UnityGameMasterpiece;
public class StageStatus : DisposableBase {
    private const int MIN_WAVES_PER_ROUND = 5;
    private const int MAX_WAVES_PER_ROUND = 10;
    private RangeProperty<int> wavesPerRound;

    public StageStatus(ITalentOwner talentOwner) {
        wavesPerRound = new RangeProperty<int>(MAX_WAVES_PER_ROUND, MIN_WAVES_PER_ROUND, MAX_WAVES_PER_ROUND).AddTo(Disposables);
        ScalarTalent.SubstractTalents<Talents.DecreaseWavesPerRound>(MAX_WAVES_PER_ROUND.ToConstantProperty(), talentOwner)
            .SubscribeToProperty<int>(wavesPerRound)
            .AddTo(Disposables);
    }

    public IReadOnlyReactiveProperty<int> WavesPerRound {
        get { return wavesPerRound; }
    }
}
