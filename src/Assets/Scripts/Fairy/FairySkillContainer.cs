/*
 * Holds the active fairy skill in a reactive property that owns the skill instance. Assigning a
 * new FairySkillInfo disposes the previous value's SkillInstance before storing the new one.
 * Disposing the container disposes the current instance as well. Subscribers see each assignment
 * through the wrapped ReactiveProperty.
 */
using System;
using UniRx;

public class FairySkillContainer : DisposableBase
{
    SkillInfoProperty skill;

    public FairySkillContainer()
    {
        skill = new SkillInfoProperty().AddTo(Disposables);
    }

    public IReactiveProperty<FairySkillInfo> SkillInfo
    {
        get
        {
            return skill;
        }
    }

    class SkillInfoProperty : IDisposable, IReactiveProperty<FairySkillInfo>
    {
        ReactiveProperty<FairySkillInfo> inner;

        public SkillInfoProperty()
        {
            inner = new ReactiveProperty<FairySkillInfo>();
        }

        public FairySkillInfo Value
        {
            get
            {
                return inner.Value;
            }

            set
            {
                // The old instance is disposed before the assignment, so subscribers are notified
                // only after it has been released. Assigning null disposes the old instance and
                // leaves the slot empty.
                if (inner.Value != null)
                {
                    inner.Value.SkillInstance.Dispose();
                }
                inner.Value = value;
            }
        }

        public bool HasValue
        {
            get
            {
                return inner.HasValue;
            }
        }

        bool isDisposed;

        public System.IDisposable Subscribe(IObserver<FairySkillInfo> observer)
        {
            return inner.Subscribe(observer);
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls do nothing, so the current instance is disposed only
            // once.
            if (isDisposed) return;
            isDisposed = true;

            if (inner.Value != null)
            {
                inner.Value.SkillInstance.Dispose();
            }
            inner.Dispose();
        }
    }
}

/// <summary>
/// Pairs a skill with the running instance that SkillInfoProperty disposes on replacement.
/// </summary>
public class FairySkillInfo
{
    ISkill skill;
    ISkillInstance skillInstance;

    public FairySkillInfo(ISkill skill, ISkillInstance skillInstance)
    {
        this.skill = skill;
        this.skillInstance = skillInstance;
    }

    public ISkill Skill
    {
        get
        {
            return skill;
        }
    }

    public ISkillInstance SkillInstance
    {
        get
        {
            return skillInstance;
        }
    }
}
