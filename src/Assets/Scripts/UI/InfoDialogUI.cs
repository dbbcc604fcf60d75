/*
 * Shows or removes an info dialog built from InfoDialogUIInstance and fills its title, message and
 * button text. The setters and the click observer work on the current instance only. With no
 * instance they log a warning and do nothing, or return an empty stream.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;
using NguiTriggers;

public class InfoDialogUI : InfoDialogView {

	static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("WeaponListUI");

	private InfoDialogUIInstance instance;

	public override bool GetVisible()
	{
		// Uses Unity's bool conversion, which is false for a null or destroyed instance.
		return instance;
	}

	public override void SetVisible(bool value)
	{
		// Any current dialog is removed first, so SetVisible(true) twice gives a new instance with
		// blank text.
		if (instance)
		{
			UIHelper.Destroy(instance.gameObject);
			instance = null;
		}

		if (value)
		{
			var prefab = (InfoDialogUIInstance)Resources.Load("Dialogs/InfoDialogUIInstance", typeof(InfoDialogUIInstance));
			instance = (InfoDialogUIInstance)UIHelper.InstantiatePrefab(prefab);
			instance.transform.SetParent(transform, false);
		}
	}

	public override void SetTitle(string text)
	{
		if (!instance)
		{
			logger.Warning ("instance is null");
			return;
		}

		var title = instance.title;
		title.text = text;
	}

	public override void SetMessage(string text)
	{
		if (!instance)
		{
			logger.Warning ("instance is null");
			return;
		}

		var message = instance.message;
		message.text = text;
	}

	public override void SetOKButtonText(string text)
	{
		if (!instance)
		{
			logger.Warning ("instance is null");
			return;
		}

		var button = instance.okButtonText;
		button.text = text;
	}

	public override IObservable<Unit> ObserveOKButtonClick()
	{
		if (!instance)
		{
			logger.Warning ("instance is null");
			// Empty completes at once, so a subscription made while hidden never sees a click.
			return Observable.Empty<Unit>();
		}

		// The stream is bound to this instance's button, so after a rebuild callers must subscribe
		// again.
		return instance.okButton.OnClickAsObservable();
	}
}
