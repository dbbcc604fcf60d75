/*
 * ITalentType converter tied to ConvertibleTalentTypeAttribute; its behaviour comes entirely from
 * the base.
 */
using UnityEngine;

public class TalentTypeConverter : DynamicConverterBase<ITalentType, ConvertibleTalentTypeAttribute>
{
    public TalentTypeConverter() : base(null) {
    }
}
