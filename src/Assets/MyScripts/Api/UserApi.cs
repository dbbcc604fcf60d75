/*
 * Builds requests for the user endpoints of the server API. Each method turns a path into a URL
 * with ApiHelper.ToUrl and packs its arguments into name/value tuples. It then returns the
 * observable from ApiHelper.PostText or ApiHelper.Get, which yields the reply as a string. Apart
 * from the account-creation and login calls, each call sends the user id as "u" and the token as
 * "t".
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class UserApi : IUserApi
{
	/// <summary>
	/// Account creation sends only the chosen name, under "un"; it takes no id or token.
	/// </summary>
	public IObservable<string> CreateUserAsync(string userName)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/setup/user");

		var param = Tuple.Create<string, string>("un", userName);

		var parameters = new Tuple<string, string>[] { param };

		return ApiHelper.PostText(apiPostUrl, parameters);
	}

	/// <summary>
	/// Login sends the user id alone under "u", without the "t" token that the later calls need.
	/// </summary>
	public IObservable<string> LoginAsync(string userId)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/setup/login");

		var param = Tuple.Create<string, string>("u", userId);

		var parameters = new Tuple<string, string>[] { param };

		return ApiHelper.PostText(apiPostUrl, parameters);
	}

	/// <summary>
	/// This is the only user call sent as a GET, with the id and token passed as parameters.
	/// </summary>
	public IObservable<string> FindUserAsync(string userId, string token)
	{
		string output = ApiHelper.ToUrl(@"/user/find");

		var param = new Tuple<string, string>[]
		{
			Tuple.Create<string, string>("u", userId),
			Tuple.Create<string, string>("t", token)
		};

		return ApiHelper.Get(output, param);
	}

	public IObservable<string> ChangeUserNameAsync(string userName, string userId, string token)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/user/save/name");

		var param = new Tuple<string, string>[]
		{
			Tuple.Create<string, string>("un", userName),
			Tuple.Create<string, string>("u", userId),
			Tuple.Create<string, string>("t", token)
		};

		return ApiHelper.PostText(apiPostUrl, param);
	}

	/// <summary>
	/// Unlike the other calls, the payload goes to PostText as a separate third argument rather
	/// than as a named parameter.
	/// </summary>
	public IObservable<string> UploadDataAsync(string data, string userId, string token)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/user/up/data");

		var param = new Tuple<string, string>[]
		{
			Tuple.Create<string, string>("u", userId),
			Tuple.Create<string, string>("t", token)
		};

		return ApiHelper.PostText(apiPostUrl, param, data);
	}

	/// <summary>
	/// exId is sent under "e" next to the caller's own id and token.
	/// </summary>
	public IObservable<string> DownloadDataAsync(string exId, string userId, string token)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/user/dl/data");

		var param = new Tuple<string, string>[]
		{
			Tuple.Create<string, string>("e", exId),
			Tuple.Create<string, string>("u", userId),
			Tuple.Create<string, string>("t", token)
		};

		return ApiHelper.PostText(apiPostUrl, param);
	}

	public IObservable<string> UpdateExIdAsync(string userId, string token)
	{
		var apiPostUrl = ApiHelper.ToUrl(@"/user/ch/excode");

		var param = new Tuple<string, string>[]
		{
			Tuple.Create<string, string>("u", userId),
			Tuple.Create<string, string>("t", token)
		};

		return ApiHelper.PostText(apiPostUrl, param);
	}
}
