/*
 * A hero power in a skill slot, with live and per-grade descriptions.
 */
using UniRx;

public interface IHeroPower : IDisposable
{
    SkillSlot Slot { get; }
    string Name { get; }
    IReadOnlyReactiveProperty<string> Description { get; }
    string DescriptionForGrade(int grade);
}
