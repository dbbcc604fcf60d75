/*
 * Attribute pairing a class name with a converter type; both are set once in the constructor and
 * exposed read-only.
 */
using System;
using UnityEngine;

public class ConvertibleTalentTypeAttribute: Attribute, IDynamicConvertibleAttribute
{
    string className;
    Type converterType;
    public ConvertibleTalentTypeAttribute(string className, Type converterType) {
        this.className = className;
        this.converterType = converterType;
    }
    public string ClassName => className;

    public Type ConverterType => converterType;
}
