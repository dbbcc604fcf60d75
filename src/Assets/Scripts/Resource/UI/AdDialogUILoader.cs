/*
 * Lazily loads the ad dialog: Show instantiates the dialog prefab from Resources once and parents
 * it here, and every other member forwards to that instance. Without a live instance, setters log
 * a warning and do nothing, and click streams come back empty, so subscribers get completion and
 * no clicks.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;

public class AdDialogUILoader : AdDialogView
{
    private static readonly Logger logger = new Logger("AdDialogUILoader");

    private AdDialogUI instance;

    public AdDialogUILoader()
    {
    }

    public override void Show()
    {
        // Unity's null check treats a destroyed instance as null, so a Show after Hide's
        // destruction has taken effect loads a fresh copy; repeated Shows otherwise reuse one
        // instance.
        if (this.instance == null)
        {
            var prefab = Resources.Load("Dialogs/Dialog_ad", typeof(AdDialogUI));
            this.instance = (AdDialogUI)UnityEngine.Object.Instantiate(prefab);
            // Passing false keeps the prefab's local position, rotation and scale under this
            // parent.
            this.instance.transform.SetParent(this.transform, false);
        }
    }

    public override void Hide()
    {
        if (this.instance)
        {
            UnityEngine.Object.Destroy(this.instance.gameObject);
        }
    }

    public override void SetIconType(AdDialogView.IconType value)
    {
        if (!this.instance)
        {
            logger.Warning("instance is null");
            return;
        }
        this.instance.SetIconType(value);
    }

    public override void SetMessage(string value)
    {
        if (!this.instance)
        {
            logger.Warning("instance is null");
            return;
        }
        this.instance.SetMessage(value);
    }

    public override void SetWatched(bool value)
    {
        if (!this.instance)
        {
            logger.Warning("instance is null");
            return;
        }
        this.instance.SetWatched(value);
    }

    public override IObservable<Unit> ObserveVideoClick()
    {
        if (!this.instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Unit>();
        }
        return this.instance.ObserveVideoClick();
    }

    public override IObservable<Unit> ObserveCancelClick()
    {
        if (!this.instance) {
            logger.Warning("instance is null");
            return Observable.Empty<Unit>();
        }
        return this.instance.ObserveCancelClick();
    }

	public override IObservable<Unit> ObservePresentClick()
	{
		if (!this.instance) {
			logger.Warning("instance is null");
			return Observable.Empty<Unit>();
		}
		return this.instance.ObservePresentClick();
	}
}
