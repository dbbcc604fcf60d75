/*
 * Shows the prestige entry as usable or locked and forwards taps to PartyScrollUI.OnPrestigeClick
 * only while it is enabled.
 */
using UnityEngine;

public class PrestigeCell : MonoBehaviour
{
		[SerializeField]
		public UISprite locked;
		[SerializeField]
		public UISprite prestigeBtn;
		[SerializeField]
		public UISprite icon;


		bool enable;

		public void OnClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view != null && enable )
				{
						view.OnPrestigeClick ();
				}
		}

		public void SetEnable ( bool enable )
		{
				this.enable = enable;

				prestigeBtn.color = enable ? Color.white : Color.grey;
				locked.gameObject.SetActive  ( !enable );
				icon.alpha = enable ? 1 : 0.5f;
				// The tag is applied on every call, whatever the enable state.
				prestigeBtn.tag = "rebirth_btn";
		}

		public bool Enable ()
		{
				return enable;
		}
}
