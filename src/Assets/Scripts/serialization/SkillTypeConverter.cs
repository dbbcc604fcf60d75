/*
 * Binds DynamicConverterBase to ISkillType classes tagged with ConvertibleSkillTypeAttribute,
 * passing null to the base.
 */
using UnityEngine;
using ScottGarland;

public class SkillTypeConverter : DynamicConverterBase<ISkillType, ConvertibleSkillTypeAttribute>
{
    public SkillTypeConverter()
        : base(null)
    {
    }
}
