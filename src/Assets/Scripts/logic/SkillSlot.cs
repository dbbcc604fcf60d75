/*
 * Runs one skill's activation cycle. Executing ActivateCommand calls the skill's Activate, keeps
 * the returned instance in SkillInstance, mirrors its remaining time and starts the cooldown
 * timer. When the instance's time reaches zero, the instance is cleared and disposed.
 * ActivateState is derived from the instance, the cooldown timer and the skill's CanActivate, and
 * it gates the command. The context passed to the command learns the outcome: OnNext then
 * OnCompleted on a normal finish, or OnError with SkillSlotAbortException if the run ends any
 * other way.
 */
using System;
using UniRx;

public class SkillSlot : DisposableBase
{
    /// <summary>
    /// Shared zero cooldown for slots built without one, so each activation starts the timer at
    /// zero.
    /// </summary>
    private static readonly ConstantProperty<TimeSpan> noCooldown =
        TimeSpan.Zero.ToConstantProperty();

    public SkillSlot(IObservable<TimeSpan> ticks, ISkill skill)
        : this(ticks, skill, noCooldown)
    {
    }

    public SkillSlot(IObservable<TimeSpan> ticks, ISkill skill,
        IReadOnlyReactiveProperty<TimeSpan> cooldown)
        : this(ticks, skill, cooldown, TimeSpan.Zero)
    {
    }

    public SkillSlot(IObservable<TimeSpan> ticks, ISkill skill,
        IReadOnlyReactiveProperty<TimeSpan> cooldown,
        TimeSpan initialCooldownRemaining)
    {
        this.skill = skill;
        this.cooldown = cooldown;
        cooldownTimer =
            CountdownTickTimer.StartNew(
                ticks,
                initialCooldownRemaining)
            .AddTo(Disposables);
        timeRemaining = new ReactiveProperty<TimeSpan>().AddTo(Disposables);
        skillInstance = new ReactiveProperty<ISkillInstance>();
        timeRemainingDisposable = new SerialDisposable().AddTo(Disposables);
        var skillInstanceDisposable = new SerialDisposable().AddTo(Disposables);
        
        // Replacing or clearing SkillInstance disposes the previous instance. The last one is
        // disposed along with the slot.
        skillInstance.Subscribe(x =>
            {
                skillInstanceDisposable.Disposable = null;
                skillInstanceDisposable.Disposable = x;
            })
            .AddTo(Disposables);
        
        // Priority order: a live instance gives Activating even while cooldown runs, then any
        // cooldown left gives CooldownRemaining, then CanActivate picks Available or Unavailable.
        // For example, no instance, 3 s of cooldown left and CanActivate true give
        // CooldownRemaining. DistinctUntilChanged keeps cooldown ticks from re-emitting the same
        // state.
        activateState =
            skillInstance
                .CombineLatest(cooldownTimer.TimeRemaining, skill.CanActivate,
                (skillObj, timeRem, canActivate) =>
                    skillObj != null ?
                        SkillSlotActivateState.Activating :
                        timeRem > TimeSpan.Zero ?
                            SkillSlotActivateState.CooldownRemaining :
                            canActivate ?
                                SkillSlotActivateState.Available :
                                SkillSlotActivateState.Unavailable)
                .DistinctUntilChanged()
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);
        // The command can execute only while the state is Available, so a second activation cannot
        // start while a run is live.
        activateCommand =
            activateState.Select(state => state == SkillSlotActivateState.Available)
                .ToReactiveCommand<ISkillSlotActivateContext>()
                .AddTo(Disposables);

        activateCommand.Subscribe(context =>
            {
                var skillObj = skill.Activate(context);
                // Set before SkillInstance, so observers reacting to the Activating state already
                // see the instance's starting time.
                timeRemaining.Value = skillObj.TimeRemaining.Value;
                skillInstance.Value = skillObj;
                // Per-activation flag that Finally reads to tell a normal finish from an abort.
                var finished = false;
                timeRemainingDisposable.Disposable = null;
                timeRemainingDisposable.Disposable =
                    skillInstance.Value.TimeRemaining
                        .Finally(() =>
                        {
                            // Finally also runs when the subscription is disposed, for example by
                            // the slot's disposal or by the zero-time branch below. Only a run
                            // that set finished first counts as completed.
                            if (finished)
                            {
                                context.OnCompleted();
                            }
                            else
                            {
                                context.OnError(new SkillSlotAbortException());
                            }
                        })
                        .Subscribe(x =>
                        {
                            timeRemaining.Value = x;
                            
                            // Order matters here: finished must be set before the subscription is
                            // disposed, because that disposal triggers Finally, which then calls
                            // OnCompleted.
                            if (x <= TimeSpan.Zero)
                            {
                                finished = true;
                                context.OnNext(Unit.Default);
                                skillInstance.Value = null;
                                timeRemaining.Value = TimeSpan.Zero;
                                timeRemainingDisposable.Disposable = null;
                            }
                        });
                // The timer starts at activation, not at the end of the run. cooldown.Value is
                // read now, so later changes to it only apply to the next activation.
                cooldownTimer.Start(cooldown.Value);
            })
            .AddTo(Disposables);
    }

    public ISkill Skill
    {
        get
        {
            return skill;
        }
    }

    public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining
    {
        get
        {
            return timeRemaining;
        }
    }

    public IReadOnlyReactiveProperty<TimeSpan> Cooldown
    {
        get
        {
            return cooldown;
        }
    }

    /// <summary>
    /// Exposed as writable, so outside code can set the remaining cooldown directly.
    /// </summary>
    public IReactiveProperty<TimeSpan> CooldownRemaining
    {
        get
        {
            return cooldownTimer.TimeRemaining;
        }
    }

    public IReactiveProperty<ISkillInstance> SkillInstance
    {
        get
        {
            return skillInstance;
        }
    }

    public IReadOnlyReactiveProperty<SkillSlotActivateState> ActivateState
    {
        get
        {
            return activateState;
        }
    }

    public IReactiveCommand<ISkillSlotActivateContext> ActivateCommand
    {
        get
        {
            return activateCommand;
        }
    }

    public void ResetCooldown()
    {
        cooldownTimer.Reset();
    }


    private ISkill skill;
    private IReadOnlyReactiveProperty<TimeSpan> cooldown;
    private CountdownTickTimer cooldownTimer;
    private ReactiveProperty<TimeSpan> timeRemaining;
    private ReactiveProperty<ISkillInstance> skillInstance;
    private SerialDisposable timeRemainingDisposable;
    private ReadOnlyReactiveProperty<SkillSlotActivateState> activateState;
    private IReactiveCommand<ISkillSlotActivateContext> activateCommand;
}
