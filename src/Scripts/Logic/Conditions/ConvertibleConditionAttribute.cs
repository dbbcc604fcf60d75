/*
 * Tags a class with a class name and a converter type; both are stored at construction and read
 * back through read-only properties.
 */
using System;
using UnityEngine;

public class ConvertibleConditionAttribute : Attribute, IDynamicConvertibleAttribute
{
    public ConvertibleConditionAttribute(string className, Type converterType)
    {
        this.className = className;
        this.converterType = converterType;
    }

    public string ClassName { get { return className; } }
    public Type ConverterType { get { return converterType; } }

    private string className;
    private Type converterType;
}
