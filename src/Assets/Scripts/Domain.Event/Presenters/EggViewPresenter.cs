/*
 * Shows an egg inventory dialog when an EggViewRequest is published. A visible flag drives the
 * view's Show and Hide. Once the first non-null model arrives, each switch to visible fills the
 * view from the egg inventory and binds the close button, which clears the flag.
 */
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using System.Linq;

public class EggViewRequest {
	public static readonly EggViewRequest Default = new EggViewRequest ();
}

public class EggViewPresenter : PresenterBase<IReadOnlyReactiveProperty<GameModel>> {

	static readonly Logger logger = new Logger ("EggViewPresenter");

	public EggView view;

	ReactiveProperty<bool> visible;

	protected override IPresenter[] Children {
		get {
			return EmptyChildren;
		}
	}

	protected override void BeforeInitialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		
	}

	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		// With no view nothing is wired up, so later requests and model loads are ignored.
		if (!view) {
			logger.Warning ("view is null");
			return;
		}

		visible = new ReactiveProperty<bool> (false)
			.AddTo (gameObject);
		visible.Subscribe (x => {
			if( x ) view.Show ();
			else view.Hide ();
		}).AddTo (gameObject);

		// ReactiveProperty does not re-emit an equal value, so a request while the dialog is
		// already open does not refresh the items.
		MessageBroker.Default.Receive<EggViewRequest> ()
			.Subscribe (_ => visible.Value = true)
			.AddTo (gameObject);

		gameModel.TakeNotNullOne ()
			.Subscribe (x => OnLoaded (x).AddTo (gameObject))
			.AddTo (gameObject);
	}

	System.IDisposable OnLoaded(GameModel model)
	{
		var dialogDisposable = new SerialDisposable ();

		var binder = visible.Subscribe (show => {
			if( show ){
				dialogDisposable.Disposable = null;

				// Each item becomes a thumbnail sprite name, empty if the type has none, and a
				// count label. For example, 3 eggs gives "x3".
				var items = model.EggInventory.Items
					.Select (egg => new EggViewItem {
						spriteName = (string)egg.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
						count = string.Format("x{0}", egg.Count.Value.ToString()),
					})
					.ToArray ();				
				view.SetItems (items);

				dialogDisposable.Disposable = view.ObserveCloseClick ()
					.Subscribe (_ => {
						visible.Value = false;
					});

			} else {
				dialogDisposable.Disposable = null;
			}
		});

		return StableCompositeDisposable.Create(dialogDisposable, binder);
	}

}
