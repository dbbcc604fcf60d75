/*
 * Runs the settings dialog. Three toggles (BGM, sound effects and notifications) live in reactive
 * properties that start from player prefs; every change writes back to prefs and applies its
 * effect: the BGM source's mute, the SE mute flag and notification permission. A
 * SettingsDialogRequest opens the dialog. Each time visible turns true, OnLoaded builds a fresh
 * CompositeDisposable that binds view buttons and model values, then swaps it into a
 * SerialDisposable. Initialize creates all these properties before calling base.Initialize.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Diagnostics;

public class SettingsDialogRequest
{
	public static readonly SettingsDialogRequest Default = new SettingsDialogRequest();
}

public class SettingsDialogPresenter : GameModelPresenterBase
{
	static readonly Logger logger = new Logger("PrestigeViewPresenter");

	public SettingDialogView view;

	public AudioSource bgmAudio;

	ReactiveProperty<bool> visible;

	ReactiveProperty<bool> bgm;

	ReactiveProperty<bool> se;

	ReactiveProperty<bool> notifications;

	protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		if (!view) {
			logger.Warning("view is null");
			return;
		}

		visible = new ReactiveProperty<bool>(false).AddTo(gameObject);
		visible.Subscribe(x =>
			{
				if (x) {
					view.Show();
				} else {
					view.Hide();
				}
			}).AddTo(gameObject);

		// The replay on subscribe applies the stored mute state and rewrites prefs right away.
		bgm = new ReactiveProperty<bool>(PrefsBgm).AddTo(gameObject);
		bgm.Subscribe(x =>
			{
				PrefsBgm = x;
				bgmAudio.mute = !x;
			}).AddTo(gameObject);

		se = new ReactiveProperty<bool>(PrefsSE).AddTo(gameObject);
		se.Subscribe(x =>
			{
				PrefsSE = x;
				SE.Mute = !x;
			}).AddTo(gameObject);

		notifications = new ReactiveProperty<bool>(PrefsNotifications).AddTo(gameObject);
		notifications.Subscribe(x =>
			{
				PrefsNotifications = x;
				NotificationPresenter.AllowNotifications = x;
			}).AddTo(gameObject);

		MessageBroker.Default.Receive<SettingsDialogRequest>().Subscribe(_ =>
			{
				visible.Value = true;
			}).AddTo(gameObject);
		
		base.Initialize(gameModel);
	}

	/// <summary>
	/// Each toggle is stored as 1 or 0 and defaults to 1, so it starts on.
	/// </summary>
	static bool PrefsBgm
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt("settings_bgm", 1)); }
		set { PlayerPrefs.SetInt("settings_bgm", Convert.ToInt32(value)); }
	}

	static bool PrefsSE
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt("settings_se", 1)); }
		set { PlayerPrefs.SetInt("settings_se", Convert.ToInt32(value)); }
	}

	static bool PrefsNotifications
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt("settings_notifications", 1)); }
		set { PlayerPrefs.SetInt("settings_notifications", Convert.ToInt32(value)); }
	}

	protected override IDisposable OnLoaded(GameModel model)
	{
		var dialogDisposable = new SerialDisposable();

		var subscription = visible
			.Subscribe(show =>
				{
					// Closing leaves the bindings in place; they are replaced on the next open.
					if (!show)
						return;

					dialogDisposable.Disposable = null;

					var cd = new CompositeDisposable();

					// Each property replays its value, so the toggles show the current state at
					// once. Clicks only flip the property, and the Initialize subscriptions
					// persist the change.
					bgm.Subscribe(x =>
					{
						view.SetBGM(x);
					}).AddTo(cd);
					view.ObserveBGMClick().Subscribe(_ =>
					{
						bgm.Value = !bgm.Value;
					}).AddTo(cd);

					se.Subscribe(x =>
					{
						view.SetSE(x);
					}).AddTo(cd);
					view.ObserveSEClick().Subscribe(_ =>
					{
						se.Value = !se.Value;
					}).AddTo(cd);

					notifications.Subscribe(x =>
					{
						view.SetPush(x);
					}).AddTo(cd);
					view.ObservePushClick().Subscribe(_ =>
					{
						notifications.Value = !notifications.Value;
					}).AddTo(cd);

					model.MoneyInventory.DiamondWallet.Subscribe(amount =>
					{
						view.SetCompensationDiamond(amount.PurchasedAmount.ToString());
						view.SetFreeDiamond(amount.FreeAmount.ToString());
					}).AddTo(cd);

					// Without a user id, a placeholder text is shown.
					view.SetUserId(model.User.UserId.Value ?? "(ユーザー未登録です)");

					view.ObserveFundSettlementLawClick().Subscribe(_ =>
					{
						Application.OpenURL("http://tap-monster.example/policy/funds.html");
					}).AddTo(cd);
					view.ObserveSpecificTradeLawClick().Subscribe(_ =>
					{
						Application.OpenURL("http://tap-monster.example/policy/trade.html");
					}).AddTo(cd);

					model.User.ExId.Subscribe(exCode =>
					{
						view.SetTransferCode(exCode ?? "データなし");
					}).AddTo(cd);

					model.User.UploadTime.Subscribe(time =>
					{
						// UploadTime is nullable. Time parts are padded to two digits, so hour 9
						// and minute 5 show as 09:05.
						if (time != null)
						{
							var t = (DateTimeOffset) time;
							view.SetCodeDateTime(string.Format("データ更新日時: {0}/{1}/{2} {3:D02}:{4:D02}:{5:D02}", t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second));
						}
						else
						{
							view.SetCodeDateTime("データ更新日時: なし");
						}
					}).AddTo(cd);

					view.ObserveCodeClick().Subscribe(_ =>
					{
						view.ShowTransferCode();
					}).AddTo(cd);


					view.ObserveUpdateClick().Subscribe(_ =>
					{
						// TakeWhile uses Unity's object bool, so results stop once the presenter
						// is destroyed. This subscription is not added to cd, and only an error
						// hides the transfer code.
						model.User.Upload().TakeWhile(__ => this)
							.Subscribe(__ => { }, e =>
							{
								view.HideTransferCode();
							});
					}).AddTo(cd);

					view.ObserveCodeCloseClick().Subscribe(_ =>
					{
						view.HideTransferCode();
					}).AddTo(cd);

					view.ObserveCopyClick().Subscribe(_ =>
						{
							// Copies the current exchange ID to the clipboard.
							UniClipboard.SetText(model.User.ExId.Value);
						}).AddTo(cd);

					view.ObserveInqueryClick().Subscribe(_ =>
					{
                        Inquiry.OpenMailer(model.User.UserId.Value);
					}).AddTo(cd);

					// Hides the view; the bindings stay until the next open.
					view.ObserveCloseClick().Subscribe(_ =>
					{
						visible.Value = false;
					}).AddTo(cd);

					dialogDisposable.Disposable = cd;
				});

		return StableCompositeDisposable.Create(dialogDisposable, subscription);
	}
}
