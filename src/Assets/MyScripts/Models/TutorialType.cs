/*
 * A tutorial definition made of an id and an optional dictionary of extra data. Its Converter
 * builds one from a dictionary but cannot turn it back.
 */
using System;
using System.Collections.Generic;

public class TutorialType : IIdedObject
{
	public class Converter : IValueConverter<object, TutorialType>
	{
		public Converter()
		{
			
		}

		public TutorialType Convert(object value)
		{
			var kvs = (Dictionary<string, object>)value;

			var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(kvs["id"]);
			// A missing "user_info" becomes a new empty dictionary, so UserInfo is not null for
			// converted types.
			var userInfo = (Dictionary<string, object>)kvs.GetValueOrDefaultLazy("user_info", () => new Dictionary<string, object>());

			return new TutorialType(id, userInfo);
		}

		public object ConvertBack(TutorialType value)
		{
			// Conversion is one way; turning a type back into data always throws.
			throw new NotSupportedException();
		}
	}

	string id;
	Dictionary<string, object> userInfo;

	public TutorialType(string id, Dictionary<string, object> userInfo)
	{
		this.id = id;
		this.userInfo = userInfo;
	}

	public string Id
	{
		get { return this.id; }
	}

	public Dictionary<string, object> UserInfo
	{
		get { return this.userInfo; }
	}
}
