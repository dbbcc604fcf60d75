/*
 * Base for diamond drops that carry an opaque key. Add methods take a Drop, Collect and Discard
 * take its key, and every default does nothing.
 */
using UnityEngine;
using UniRx;

public abstract class DiamondDropView : MonoBehaviour
{
	public class Drop
	{
		public object key;
		public string amount;
	}

	public virtual void Add (Drop drop)
	{
	}

	public virtual void AddFromFairyBox (Drop drop)
	{
	}

	public virtual void Collect (object key)
	{
	}

	public virtual void Discard (object key)
	{
	}

	public virtual IObservable<Drop> ObserveReceived ()
	{
		return Observable.Never<Drop>();
	}
}
