/*
 * Registers converters under their closed IValueConverter<T, TR> type, so GetService returns one
 * only for that exact type and null otherwise; adding a second converter for the same T, TR pair
 * throws.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ValueConverterContainer : System.IServiceProvider
{
    Dictionary<object, object> dict = new Dictionary<object, object>();

    public void AddConverter<T, TR>(IValueConverter<T, TR> converter)
    {
        dict.Add(typeof(IValueConverter<T, TR>), converter);
    }

    public object GetService(Type type)
    {
        object converter;
        if (dict.TryGetValue(type, out converter))
        {
            return converter;
        }
        else
        {
            return null;
        }
    }
}
