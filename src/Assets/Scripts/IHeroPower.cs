// A hero's power: its skill slot and the texts that describe it (HeroPowers.* implement it).
using UniRx;

public interface IHeroPower : IDisposable
{
    SkillSlot Slot { get; }
    string Name { get; }
    IReadOnlyReactiveProperty<string> Description { get; }
    string DescriptionForGrade(int grade);
}
