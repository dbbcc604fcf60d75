/*
 * Concrete splash screen base with empty show, hide, code panel, loading and downloading hooks.
 * Its click, takeover, close-code and input-code streams never emit by default; the input-code
 * stream would carry a string.
 */
using UnityEngine;
using UniRx;

public class SplashView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}
	
	public virtual void ShowCodeView ()
	{
	}

	public virtual void HideCodeView ()
	{
	}

	public virtual void SetLoading (bool loading)
	{
	}

	public virtual void SetDownloading (bool value)
	{
	}

	public virtual IObservable<Unit> ObserveClick ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveTakeoverData ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveCloseCode ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<string> ObserveInputCode ()
	{
		return Observable.Never<string>();
	}
}
