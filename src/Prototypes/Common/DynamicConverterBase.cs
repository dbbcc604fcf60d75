/*
 * Converts dictionaries to TBase by dispatching on their "class" key. The constructor scans the
 * executing assembly for types carrying TAttribute and creates each attribute's converter type
 * with the given arguments, keyed by ClassName. A duplicate ClassName makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public abstract class DynamicConverterBase<TBase, TAttribute> : IValueConverter<object, TBase> where TAttribute : IDynamicConvertibleAttribute
{
	private Dictionary<string, object> dict;

	public DynamicConverterBase(params object[] converterArguments)
	{
		this.dict = new Dictionary<string, object>();
		foreach (var type in Assembly.GetExecutingAssembly().GetTypes()) {
			var attr = type.GetCustomAttributes(false).OfType<TAttribute>().FirstOrDefault();
			if (attr != null) {
				this.dict.Add(attr.ClassName, Activator.CreateInstance(attr.ConverterType, converterArguments));
			}
		}
	}

	public TBase Convert(object value)
	{
		var dict = (Dictionary<string, object>)value;
		var className = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["class"]);
		object converter;
		if (this.dict.TryGetValue(className, out converter)) {
			// Converters are stored as object, so Convert is found and called by reflection.
			return (TBase)converter.GetType().GetMethod("Convert").Invoke(converter, new object[] { value });
		}
		// An unregistered class name always throws rather than returning null.
		throw new InvalidOperationException(string.Format("No converter for class {0}.", className));
	}

	public object ConvertBack(TBase value)
	{
		// Uses the runtime type's attribute. First throws when the type has none, and the indexer
		// below throws for an unregistered name.
		var className = value.GetType().GetCustomAttributes(false).OfType<TAttribute>().First().ClassName;
		var converter = this.dict[className];
		var result = (Dictionary<string, object>)converter.GetType().GetMethod("ConvertBack").Invoke(converter, new object[] { value });
		// Stamps the class name so Convert can dispatch the result again.
		result["class"] = className;
		return result;
	}
}
