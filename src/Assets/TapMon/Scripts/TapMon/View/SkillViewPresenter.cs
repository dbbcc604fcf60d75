/*
 * Shows one skill button for the current hero. The button is locked when there is no hero or skill
 * slot, and enabled only while the hero is alive and the slot is not Unavailable. While the slot
 * runs or cools down, it draws a countdown from the slot's timers. A click that can execute
 * publishes an agreed SkillVote and activates the slot, and ActivateContext withdraws the vote
 * when activation reports a value or an error. Agreed votes for this skillId start and end the
 * button's skill effect.
 */
using System;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using Logger = UniRx.Diagnostics.Logger;

public class SkillViewPresenter : PresenterBase<SkillViewPresenterArgs>
{
    public SkillView view;
    public SkillId skillId;

    static readonly Logger logger = new Logger("SkillViewPresenter");

    protected override IPresenter[] Children
    {
        get { return EmptyChildren; }
    }

    protected override void OnAwake()
    {
        view.SetEnabled(false);
    }

    protected override void BeforeInitialize(SkillViewPresenterArgs args)
    {
    }

    protected override void Initialize(SkillViewPresenterArgs args)
    {
        if (!view)
        {
            logger.Warning("view is null", this);
            return;
        }

        // DistinctUntilChanged makes OnBeginSkill and OnEndSkill run only when the state switches
        // between having an agreed vote for this skill and having none.
        MessageBroker.Default.ObserveAgreedVotes<SkillVote>()
        .Select(votes => votes.Any(v => v.SkillId == skillId))
        .DistinctUntilChanged()
        .Subscribe(x =>
        {
            if (x) {
                view.OnBeginSkill();
            } else {
                view.OnEndSkill();
            }
        })
        .AddTo(gameObject);

        var stateDisposable = new SerialDisposable().AddTo(gameObject);
        var heroDisposable = new SerialDisposable().AddTo(gameObject);
        // The stream stops once this component is destroyed, because the Unity null check on this
        // then fails.
        args.Hero
        .TakeWhile(_ => this)
        .Subscribe(heroObj =>
        {
            var heroSubscriptions = new CompositeDisposable();
            // Assigning disposes the previous hero's subscriptions, and the next line drops its
            // countdown, so nothing from an old hero keeps updating the view.
            heroDisposable.Disposable = heroSubscriptions;
            stateDisposable.Disposable = null;
            if (heroObj == null)
            {
                view.SetUnlocked(false);
                return;
            }

            var skillSlot = heroObj.HeroPower.Slot;
            if (skillSlot == null)
            {
                view.SetUnlocked(false);
                return;
            }

            heroObj.IsAlive
            .CombineLatest(skillSlot.ActivateState, (alive, state) => Tuple.Create(alive, state))
            .Subscribe(tuple => {
                var alive = tuple.Item1;
                var state = tuple.Item2;
                if (!alive)
                {
                    view.SetEnabled(false);
                    return;
                }

                if (state == SkillSlotActivateState.Unavailable)
                {
                    view.SetEnabled(false);
                    return;
                }

                view.SetEnabled(true);
                if (state == SkillSlotActivateState.Running)
                {
                    // The remaining time when Running begins counts as the full duration, so the
                    // bar falls from 1: with 10 s total and 4 s left it shows 0.4 and 00:04.
                    var totalDurationTimeSpan = skillSlot.TimeRemaining.Value;
                    stateDisposable.Disposable = null;
                    stateDisposable.Disposable =
                        skillSlot.TimeRemaining
                        .TakeWhile(x => x > TimeSpan.Zero)
                        .Subscribe(x => view.SetUseTimeLeft((float)(x.TotalSeconds / totalDurationTimeSpan.TotalSeconds), ToString(x)));
                }
                else if (state == SkillSlotActivateState.CooldownRemaining)
                {
                    stateDisposable.Disposable = null;
                    view.SetUseTimeLeft(1.0f, ToString(TimeSpan.Zero));

                    // The cooldown bar is measured against the slot's current Cooldown value and
                    // stops updating when it reaches zero.
                    stateDisposable.Disposable =
                        skillSlot.CooldownRemaining
                        .TakeWhile(x => x > TimeSpan.Zero)
                        .Subscribe(x => view.SetWaitTimeLeft((float)(x.TotalSeconds / skillSlot.Cooldown.Value.TotalSeconds), ToString(x)));
                }
                else if (state == SkillSlotActivateState.Available)
                {
                    stateDisposable.Disposable = null;
                    view.SetUseTimeLeft(1.0f, ToString(TimeSpan.Zero));
                    view.SetWaitTimeLeft(0.0f, ToString(TimeSpan.Zero));
                    view.OnAvailable();
                }
            })
            .AddTo(heroSubscriptions);

            view.ObserveClick()
            .Subscribe(_ => {
                if (skillSlot.ActivateCommand.CanExecute.Value) {
                    // The vote is published before Execute, so the skill effect begins before the
                    // slot can report back.
                    MessageBroker.Default.Publish(new SkillVote(skillId, this, true));

                    skillSlot.ActivateCommand.Execute(new ActivateContext(this));
                }
            })
            .AddTo(heroSubscriptions);

            view.SetUnlocked(true);
            view.OnAvailable();
        })
        .AddTo(gameObject);
    }

    /// <summary>
    /// Passed to ActivateCommand: OnNext or OnError publishes a disagreeing vote that withdraws
    /// this presenter's agreement, and GetService supplies nothing.
    /// </summary>
    class ActivateContext : IServiceProvider, IObserver<Unit>, ISkillSlotActivateContext
    {
        SkillViewPresenter parent;
        public ActivateContext(SkillViewPresenter parent)
        {
            this.parent = parent;
        }

        public object GetService(Type type)
        {
            return null;
        }

        public void OnNext(Unit _)
        {
            MessageBroker.Default.Publish(new SkillVote(parent.skillId, parent, false));
        }

        public void OnError(Exception e)
        {
            MessageBroker.Default.Publish(new SkillVote(parent.skillId, parent, false));
        }

        public void OnCompleted()
        {
        }
    }

    /// <summary>
    /// Formats as minutes:seconds with the seconds rounded up and capped at 59: 90.5 s gives 01:31,
    /// and 59.5 s gives 00:59 rather than 00:60.
    /// </summary>
    string ToString(TimeSpan time)
    {
        return string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, (int)Math.Ceiling(Math.Min(time.TotalSeconds % 60, 59.0)));
    }
}
