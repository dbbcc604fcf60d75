/*
 * Fills one event row from an EventListModel and forwards taps to the parent EventScrollView
 * unless the event is inactive; SetModel must run before OnCellClick.
 */
using UnityEngine;

public class EventCell : MonoBehaviour
{
		[SerializeField]
		public UISprite bg;
		[SerializeField]
		public UILabel info;
		[SerializeField]
		public new UILabel name;
		[SerializeField]
		public UISprite aggregate;
		[SerializeField]
		public UISprite receivable;

		EventListModel model;

		public void SetModel ( EventListModel model )
		{
				this.model = model;

				name.text = model.name;
				info.text = model.info;

				// The name is raised 10 units only when both name and info are non-empty;
				// otherwise it goes back to y 0, so a reused cell does not keep an earlier offset.
				if ( !string.IsNullOrEmpty ( model.name ) && !string.IsNullOrEmpty ( model.info ) )
				{
						var pos = name.transform.localPosition;
						pos.y = 10;
						name.transform.localPosition = pos;
				}
				else
				{
						var pos = name.transform.localPosition;
						pos.y = 0;
						name.transform.localPosition = pos;
				}

				aggregate.enabled = model.isAggregate;
				receivable.enabled = model.isReceivable;

				bg.spriteName = model.inactive ? "event_btn_eventlist_inactive" : "event_btn_eventlist_enable_insentive";
		}


		public void OnCellClick ()
		{
				var view = GetComponentInParent<EventScrollView> ();
				if ( !model.inactive && view != null )
				{
						view.OnCellClick ( model );
				}
		}
}
