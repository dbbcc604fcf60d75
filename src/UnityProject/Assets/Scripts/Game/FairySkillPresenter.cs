/*
 * Drives one shared toast for six fairy skills from the game model's fairy skill container.
 * Initialize subscribes to the game model and runs OnLoaded with it. OnLoaded builds one
 * subscription set per skill type and ties them to the GameObject's lifetime. For each skill, the
 * remaining time of the active skill (or zero when another skill or none is active) decides
 * whether the toast shows. It also publishes a SkillVote on MessageBroker when that visibility
 * flips, and it keeps the toast text updated. All six skills write to the same toastView.
 */
using System;
using UniRx;

public class FairySkillPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>>
{
    public SkillView glareBloomView;
    public SkillView deadlyChopView;
    public SkillView songOfSpiritsView;
    public SkillView cureEtoileView;
    public SkillView ragingPowerView;
    public SkillView goldSteelView;
    public FairyToastView toastView;

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void BeforeInitialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
    }

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // The IDisposable from OnLoaded is also added to gameObject, so the per-skill
        // subscriptions end together with the object.
        gameModel
            .TakeNotNullOne()
            .Subscribe(x => OnLoaded(x).AddTo(gameObject))
            .AddTo(gameObject);
    }

    private IDisposable OnLoaded(GameModel model)
    {
        var group = new CompositeDisposable();

        InitSkillView<Skills.GlareBloom>(model, SkillId.GlareBloom, "グレアブルーム", "comn_icon_skill_B")
            .AddTo(group);
        InitSkillView<Skills.DeadlyChop>(model, SkillId.DeadlyChop, "デッドリーチョップ", "comn_icon_skill_C")
            .AddTo(group);
        InitSkillView<Skills.SongOfSpirits>(model, SkillId.SongOfSpirits, "精霊の詩", "comn_icon_skill_D")
            .AddTo(group);
        InitSkillView<Skills.CureEtoile>(model, SkillId.CureEtoile, "キュアエトワール", "comn_icon_skill_E")
            .AddTo(group);
        InitSkillView<Skills.RagingPower>(model, SkillId.RagingPower, "レージングパワー", "comn_icon_skill_F")
            .AddTo(group);
        InitSkillView<Skills.GoldSteel>(model, SkillId.GoldSteel, "ゴールドスティール", "comn_icon_skill_G")
            .AddTo(group);

        return group;
    }

    private IDisposable InitSkillView<TSkill>(GameModel model, SkillId skillId, string skillName, string iconSpriteName)
        where TSkill : ISkill
    {
        // Switch drops the previous skill's TimeRemaining stream whenever SkillInfo changes. A
        // null info or a skill of another type yields a single zero, which hides this skill's
        // toast. Share lets both subscriptions below use one upstream subscription.
        var timeRemaining = model.FairySkillContainer.SkillInfo
            .Select(x =>
            {
                if (x != null && x.Skill is TSkill)
                    return x.SkillInstance.TimeRemaining;
                else
                    return Observable.Return(TimeSpan.Zero);
            })
            .Switch()
            .Share();

        // 表示/非表示を切り替える
        var visibleDisposable = timeRemaining
            .Select(x => x > TimeSpan.Zero)
            .DistinctUntilChanged()
            .Subscribe(timeNotZero =>
            {
                // Because of DistinctUntilChanged above, the vote and the show or hide happen only
                // on a transition, not on every remaining-time tick.
                if (timeNotZero)
                {
                    MessageBroker.Default.Publish(new SkillVote(skillId, this, true));
                    toastView.ShowToast();
                    toastView.SetSpriteName(iconSpriteName);
                }
                else
                {
                    MessageBroker.Default.Publish(new SkillVote(skillId, this, false));
                    toastView.Hide();
                }
            });

        // スキル名と残り時間を表示し続ける
        var textDisposable = timeRemaining
            .Subscribe(x =>
            {
                // A zero value is skipped, so hiding does not overwrite the text. Example: 1h 5m
                // 7s gives (int)TotalMinutes 65 and Seconds 7, which reads as 残り65:07. Minutes are
                // not wrapped at 60.
                if (x > TimeSpan.Zero)
                    toastView.SetText($"{skillName} 残り{(int)x.TotalMinutes:00}:{x.Seconds:00}");
            });

        // Disposing this ends both subscriptions but publishes no false vote and leaves the toast
        // as it is.
        return StableCompositeDisposable.Create(visibleDisposable, textDisposable);
    }
}
