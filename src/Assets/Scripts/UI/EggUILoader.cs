/*
 * Loads the egg list prefab as soon as this component wakes and forwards SetItems and the close
 * stream to it. Because Awake calls Show, callers can use the other members without calling Show
 * first.
 */
using UnityEngine;
using System;
using UniRx;

public class EggUILoader : EggView
{
	private EggUI obj = null;

	void Awake()
	{
		Show();
	}

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_egg_list"));
			obj = o.GetComponent<EggUI>();
			obj.transform.SetParent(transform, false);
		}
	}

	public override void Hide()
	{
		if (obj != null)
		{
			Destroy(obj.gameObject);
		}
	}

	public override void SetItems(EggViewItem[] items)
	{
		obj.SetItems(items);
	}

	public override IObservable<Unit> ObserveCloseClick()
	{
		return obj.ObserveCloseClick();
	}
}
