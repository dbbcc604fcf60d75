/*
 * Declares a shared IFormula converter built on DynamicConverterBase and keyed by
 * ConvertibleFormulaAttribute. It also declares that attribute, which pairs a class name with a
 * converter type.
 */
using System;

public class FormulaConverter : DynamicConverterBase<IFormula, ConvertibleFormulaAttribute>
{
    public FormulaConverter()
        : base(null)
    {
    }

    public static readonly FormulaConverter Default = new FormulaConverter();
}

public class ConvertibleFormulaAttribute : Attribute, IDynamicConvertibleAttribute
{
    string className;
    Type converterType;

    public ConvertibleFormulaAttribute(string className, Type converterType)
    {
        this.className = className;
        this.converterType = converterType;
    }

    public string ClassName
    {
        get
        {
            return this.className;
        }
    }

    public Type ConverterType
    {
        get
        {
            return this.converterType;
        }
    }
}
