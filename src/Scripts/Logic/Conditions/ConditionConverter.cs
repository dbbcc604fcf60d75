/// <summary>
/// Dynamic converter for ICondition types marked with ConvertibleConditionAttribute, passing null
/// to its base.
/// </summary>
public class ConditionConverter : DynamicConverterBase<ICondition, ConvertibleConditionAttribute>
{
    public ConditionConverter() : base(null)
    {
    }
}
