/*
 * Definition of an egg type: its id, the weighted babies it can hatch, and free-form user info. It
 * is read from a dictionary with keys "id", "babies" (a list converted item by item with EggBaby's
 * converter) and "user_info".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EggType : IIdedObject
{
	public class Converter : IValueConverter<object, EggType>
	{
		public EggType Convert(object value)
		{
			var dict = (Dictionary<string, object>)value;
			var id = dict.GetString("id");
			// A missing "babies" or "user_info" key makes the indexer throw. A value of the wrong
			// type makes the cast throw.
			var babies = ((List<object>)dict["babies"]).Select(x => EggBaby.Converter.Default.Convert(x)).ToArray();
			var userInfo = (Dictionary<string, object>)dict["user_info"];
			return new EggType(id, babies, userInfo);
		}

		public object ConvertBack(EggType value)
		{
			// Egg types are read-only definitions: converting back always throws.
			throw new NotSupportedException();
		}
	}

	private string id;

	private EggBaby[] babies;

	private Dictionary<string, object> userInfo;

	public string Id
	{
		get { return this.id; }
	}

	public EggBaby[] Babies
	{
		get { return this.babies; }
	}

	public Dictionary<string, object> UserInfo
	{
		get { return this.userInfo; }
	}

	public EggType(string id, EggBaby[] babies, Dictionary<string, object> userInfo)
	{
		this.id = id;
		this.babies = babies;
		this.userInfo = userInfo;
	}
}
