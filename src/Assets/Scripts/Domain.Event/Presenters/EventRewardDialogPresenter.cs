/*
 * Shows a ranking reward dialog whenever an EventRewardDialogRequest is published. It fills in
 * rank, diamonds, mana and an optional egg row, and OK hides it. No game model is involved.
 */
using UnityEngine;
using UniRx;
using System;
using UniRx.Diagnostics;

/// <summary>
/// Values for the dialog. An EggCount of 0 or less hides the egg row and ignores EggSpriteName.
/// </summary>
public class EventRewardDialogRequest {
	public int Rank{ get; set; }
	public int Diamonds{ get; set; }
	public int Mana{ get; set; }
	public string EggSpriteName{ get; set; }
	public int EggCount{ get; set; }
}

public class EventRewardDialogPresenter : PresenterBase {

	static readonly Logger logger = new Logger ("EventRewardDialogPresenter");

	public EventRankingDialogView dialog;

	ReactiveProperty<bool> visible;

	SerialDisposable dialogDisposable;

	protected override IPresenter[] Children {
		get {
			return EmptyChildren;
		}
	}

	protected override void BeforeInitialize ()
	{
		
	}

	protected override void Initialize ()
	{
		if (!dialog) {
			logger.Warning ("dialog is null");
			return;
		}

		visible = new ReactiveProperty<bool> (false)
			.AddTo (gameObject);
		visible.Subscribe (x => {
			if( x ) dialog.Show ();
			else dialog.Hide ();
		}).AddTo (gameObject);

		dialogDisposable = new SerialDisposable ().AddTo( gameObject);

		MessageBroker.Default.Receive<EventRewardDialogRequest> ()
			.Subscribe (request => {
				// Dropping the previous OK subscription keeps a single listener when requests
				// repeat while the dialog is open.
				dialogDisposable.Disposable = null;

				visible.Value = true;

				// For example, rank 3 becomes "3位", and 120 diamonds become "x120".
				dialog.SetRanking(string.Format("{0}位", request.Rank));

				dialog.SetDiamondNum( string.Format("x{0}", request.Diamonds));
				dialog.SetManaNum( string.Format("x{0}", request.Mana));

				if ( request.EggCount > 0) {
					dialog.SetEggSpriteName( request.EggSpriteName );
					dialog.SetEggNum( string.Format("x{0}", request.EggCount));
					dialog.SetEggVisible( true );
				} else {
					dialog.SetEggSpriteName( string.Empty );
					dialog.SetEggNum( string.Empty );
					dialog.SetEggVisible( false );
				}

				dialogDisposable.Disposable = dialog.ObserveRankingOkClick()
					.Subscribe(__ => visible.Value = false);

			})
			.AddTo (gameObject);
	}
}
