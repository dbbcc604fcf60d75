/*
 * Runs a one-time install flow on device builds. A single persistent instance first asks a server
 * whether to proceed, then opens an install page and waits for the app to be reopened through a
 * URL ending in "installed". The server call succeeds only when its JSON has data.result equal to
 * 1, and any other reply becomes an error that is logged. Once that URL arrives, a saved flag is
 * set so later launches skip the flow. Both subscriptions are kept so OnDestroy can cancel
 * whichever is still pending.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class InstallChecker : MonoBehaviour 
{
	const string InstallUrl = "https://app.games.example/jump/install?app=com.tapmonster";
	const string CheckRunUrl = "https://app.games.example/startup/checkRun";

	static readonly Logger logger = new Logger("InstallChecker");

	static InstallChecker current = null;
	public static InstallChecker Current { 
		get {
			return current;
		}
	}

	IDisposable checkRunDisposable;

	IDisposable urlReceiverConnection;

	bool isDestroyed;

	/// <summary>
	/// Persisted through PlayerPrefs under the key "installed", so it survives restarts; it
	/// defaults to false.
	/// </summary>
	static bool IsInstalled {
		get {
			return PlayerPrefsHelper.GetBool ("installed", false);
		}
		set {
			PlayerPrefsHelper.SetBool ("installed", value);
		}
	}
	

	static IObservable<Unit> ObserveCheckRun()
	{
		return ObservableWWW.Get(CheckRunUrl)
			.ContinueWith(json => {
				logger.LogFormatLazy("check run, json={0}", json);
				var dictionary = MiniJsonHelper.ParseToDictionary(json);
				if (dictionary != null) {
					var data = MiniJsonHelper.GetDictionary(dictionary, "data");
					if (data != null) {
						var result = MiniJsonHelper.GetInt(data, "result");
						if (result == 1 && result != null) return Observable.Return(Unit.Default);
					}
				}
				return Observable.Throw<Unit>(new InvalidOperationException("Invalid JSON: " + json));
			});
	}

	/// <summary>
	/// Keeps only the first instance: later copies destroy their own GameObject, and the survivor
	/// persists across scene loads.
	/// </summary>
	void Awake()
	{
		if (current) {
			Destroy (gameObject);
			return;
		}
		current = this;
		DontDestroyOnLoad (gameObject);
	}
	
	void Start ()
	{
		if (Application.isEditor) return;
		if (IsInstalled) return;
		
		checkRunDisposable = ObserveCheckRun()
			.Subscribe(_ => {
				var connection = new SingleAssignmentDisposable();
				urlReceiverConnection = connection;
				connection.Disposable = UrlReceiver.Current.LastUrl.Subscribe(lastUrl => {
					if (lastUrl != null) {
						if (lastUrl.EndsWith("installed")) {
							connection.Dispose();
							urlReceiverConnection = null;
							IsInstalled = true;
						}
					}
				});
				Application.OpenURL(InstallUrl);
			}, ex => logger.ErrorFormatLazy("check run failure, exception={0}", ex));
	}

	void OnDestroy()
	{
		if (isDestroyed) return;
		isDestroyed = true;
		
		if (checkRunDisposable != null) {
			checkRunDisposable.Dispose();
			checkRunDisposable = null;
		}
		if (urlReceiverConnection != null) {
			urlReceiverConnection.Dispose();
			urlReceiverConnection = null;
		}
	}
}
