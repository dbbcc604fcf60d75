/*
 * Attribute that tags a skill type class with the name it uses in serialized data and the
 * converter type for that class, as SkillTypes does with names like nop.
 */
using UnityEngine;
using System;
using ScottGarland;

public class ConvertibleSkillTypeAttribute : System.Attribute, IDynamicConvertibleAttribute
{
    public ConvertibleSkillTypeAttribute(string className, Type converterType)
    {
        this.className = className;
        this.converterType = converterType;
    }

    public string ClassName
    {
        get
        {
            return className;
        }
    }

    public Type ConverterType
    {
        get
        {
            return converterType;
        }
    }


    private string className;
    private Type converterType;
}
