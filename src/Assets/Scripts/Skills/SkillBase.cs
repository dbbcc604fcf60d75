/*
 * Abstract skill: subclasses report availability reactively and start an instance through
 * Activate.
 */
using System;
using UniRx;

public abstract class SkillBase : ISkill
{
    /// <summary>
    /// Shared constant for skills that can always be activated.
    /// </summary>
    protected static readonly ConstantProperty<bool> AlwaysTrue = true.ToConstantProperty();

    public abstract IReadOnlyReactiveProperty<bool> CanActivate
    {
        get;
    }

    public abstract ISkillInstance Activate(IServiceProvider services);
}
