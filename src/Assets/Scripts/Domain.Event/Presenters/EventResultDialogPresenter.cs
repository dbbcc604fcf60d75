/*
 * Submits a tap sprint score and then shows the result dialog. For each TapSprintCompleteEvent it
 * fetches a user token and saves the score, and Switch keeps only the latest submission. On
 * success the event is marked submitted and scored, the model is saved and the dialog opens. OK or
 * next publishes TapSprintResultCompleteEvent. Watch plays a video ad, and a successful play
 * grants a retry. A failed save raises a confirm dialog and never reaches the result dialog.
 */
using UnityEngine;
using UniRx;
using System;
using UniRx.Diagnostics;

public class EventResultDialogPresenter : GameModelPresenterBase {

	static readonly Logger logger = new Logger ("EventResultDialogPresenter");

	public EventResultDialogView dialog;

	/// <summary>
	/// Holds both whether the dialog is shown and which event it shows, so the subscriber can read
	/// RetryCount.
	/// </summary>
	ReactiveProperty<VisibleInfo> visible;

	SerialDisposable dialogDisposable;

	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		if (!dialog) {
			logger.Warning ("dialog is null");
			return;
		}

		visible = new ReactiveProperty<VisibleInfo> (VisibleInfo.False())
			.AddTo (gameObject);
		visible.Subscribe (info => {
			if (info.Value) {
				// RetryCount grows after a successful video below, so 0 selects the first-result
				// layout.
				bool isFirst = info.Event.RetryCount.Value == 0;
				dialog.Show (isFirst);		
			} else {
				dialog.Hide ();
			}
		}).AddTo (gameObject);

		dialogDisposable = new SerialDisposable ().AddTo( gameObject);

		// Runs after visible and dialogDisposable exist, because OnLoaded's handlers use both.
		base.Initialize (gameModel);
	}

	class VisibleInfo {

		bool value;
		TapMonster.EventModel ev;

		public VisibleInfo(bool value, TapMonster.EventModel ev){
			this.value = value;
			this.ev = ev;
		}

		/// <summary>
		/// VisibleInfo compares by reference. Hiding twice is not re-emitted, but each True(ev) is
		/// a new object and always re-shows the dialog.
		/// </summary>
		static readonly VisibleInfo falseInstance = new VisibleInfo (false, null);

		public bool Value {
			get {
				return this.value;
			}
		}

		public TapMonster.EventModel Event {
			get {
				return this.ev;
			}
		}

		public static VisibleInfo True(TapMonster.EventModel ev){
			return new VisibleInfo (true, ev);
		}

		public static VisibleInfo False(){
			return falseInstance;
		}
	}

	class SubmitFailureDialogRequest : IConfirmDialogRequest {

		public static readonly SubmitFailureDialogRequest Default = new SubmitFailureDialogRequest();

		public string Message {
			get{
				return Localization.Get ("event_result_submit_failure");
			}
		}

		public ConfirmDialogView.DialogBtnType DialogButtonType {
			get {
				return ConfirmDialogView.DialogBtnType.Message; 
			}
		}

		public string YesButtonName {
			get {
				return "OK";
			}
		}

		public string NoButtonName {
			get {
				return string.Empty;
			}
		}

		/// <summary>
		/// Ignores the answer and publishes the completion event at once, so listeners still hear
		/// of completion after a failed submit.
		/// </summary>
		public IDisposable Response(IObservable<bool> result){
			MessageBroker.Default
				.Publish (TapSprintResultCompleteEvent.Default);
			return Disposable.Empty;
		}

	}

	protected override System.IDisposable OnLoaded (GameModel model)
	{

		return MessageBroker.Default
			.Receive<TapSprintCompleteEvent>()
			.Select(tapSprintEvent => {
				return model.User.FetchUserToken (false)
					.ContinueWith (userToken => {
						var eventId = int.Parse (tapSprintEvent.Event.ItemType.Id);
						return model.EventApi.SaveAsyncParsed(userToken.UserId ,userToken.Token, eventId, tapSprintEvent.TapCount)
							.CatchIgnore<ApiExtensions.EventScore, Exception>(e => {
								OnSubmitFailure();
							});
					})
					.Select(_ => tapSprintEvent);
			})
			.Switch ()
			.Subscribe (tapSprintEvent => {

				// Dropping the previous result's button subscriptions keeps one set of handlers
				// when results arrive back to back.
				dialogDisposable.Disposable = null;
				tapSprintEvent.Event.IsSubmitted.Value = true;
				tapSprintEvent.Event.HasScore.Value = true;
				model.SaveImmediate ();

				Show (tapSprintEvent.Event);
				dialog.SetTapCount (tapSprintEvent.TapCount.ToString ());

				var disposable = new CompositeDisposable ();

				dialog.ObserveFirstResultOkClick ().Merge(dialog.ObserveResultNextClick())
					.Subscribe (_ => {
						Hide ();
						OnResultComplete();
					})
					.AddTo (disposable);

				var videoDisposable = new SerialDisposable ().AddTo (disposable);
				dialog.ObserveFirstResultWatchClick ()
					.Subscribe (_ => {
						Hide ();
						videoDisposable.Disposable = null;
						// Finally publishes completion whatever the video outcome. Only success
						// increments RetryCount and clears IsSubmitted.
						videoDisposable.Disposable = VideoAdHelper.PlayVideoAsync ()
							.Finally (() => OnResultComplete())
							.Subscribe (success => {
								if (success) {
									tapSprintEvent.Event.RetryCount.Value += 1;
									tapSprintEvent.Event.IsSubmitted.Value = false;
								}
							});
					})
					.AddTo (disposable);

				dialogDisposable.Disposable = StableCompositeDisposableReverse.Create(disposable);

			});
	}

	void Show(TapMonster.EventModel ev){
		visible.Value = VisibleInfo.True (ev);
	}

	void Hide(){
		visible.Value = VisibleInfo.False ();
	}

	void OnSubmitFailure()
	{
		MessageBroker.Default
			.Publish<IConfirmDialogRequest> (SubmitFailureDialogRequest.Default);
	}

	void OnResultComplete()
	{
		MessageBroker.Default
			.Publish (TapSprintResultCompleteEvent.Default);
	}

}
