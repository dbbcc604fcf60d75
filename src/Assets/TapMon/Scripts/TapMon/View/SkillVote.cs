/// <summary>
/// A Vote that also names the skill it concerns, set once by the constructor.
/// </summary>
public class SkillVote : Vote
{
    SkillId skillId;
    public SkillId SkillId {
        get { return skillId; }
    }

    public SkillVote(SkillId skillId, object voter, bool isAgreed)
        : base(voter, isAgreed)
    {
        this.skillId = skillId;
    }
}
