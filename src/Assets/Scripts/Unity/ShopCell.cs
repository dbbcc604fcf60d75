/*
 * Fills one shop row from a ShopListModel and forwards purchase taps to ShopScrollUI.OnClick only
 * when the item is enabled. Diamond items hide the diamond icon and right-align the price; other
 * items show the icon and centre the icon and price together.
 */
using UnityEngine;

public class ShopCell : MonoBehaviour
{
		[SerializeField]
		public UISprite icon;
		[SerializeField]
		public new UILabel name;
		[SerializeField]
		public UILabel info;
		[SerializeField]
		public UISprite buttonSprite;

		[SerializeField]
		public UISprite bgSprite;
		[SerializeField]
		public UISprite diaIcon;
		[SerializeField]
		public UILabel num;
		[SerializeField]
		public UISprite newSprite;


		ShopListModel model;

		public void SetModel ( ShopListModel model )
		{
				this.model = model;

				icon.spriteName = model.spriteName;
				name.text = model.name;
				info.text = model.info;
				num.text = model.cost;

				num.alignment = model.isDiamond ? NGUIText.Alignment.Right : NGUIText.Alignment.Center;

				newSprite.gameObject.SetActive ( model.isNew );


				if ( model.isDiamond )
				{
						buttonSprite.spriteName = model.enable ? "shop_btn_buy_diamond" : "shop_btn_buy_inactive";
						diaIcon.gameObject.SetActive ( false );
				}
				else
				{
						buttonSprite.spriteName = model.enable ? "shop_btn_buy" : "shop_btn_buy_inactive";
						diaIcon.gameObject.SetActive ( true );

						int iconWidth = diaIcon.width;
						int numWidth = num.width;

						var iconPos = diaIcon.transform.localPosition;
						var numPos = num.transform.localPosition;
						// With icon width 30 and label width 50, integer maths gives icon x = -(40
						// - 15) = -25 and label x = -25 + 15 + 25 = 15; with centre pivots the
						// pair spans -40 to 40.
						iconPos.x = -( ( iconWidth + numWidth ) / 2 - iconWidth / 2 );
						diaIcon.transform.localPosition = iconPos;

						numPos.x = iconPos.x + ( iconWidth / 2 ) + ( numWidth / 2 );
						num.transform.localPosition = numPos;
				}

				bgSprite.spriteName = model.isDiamond ? "shop_listtip_base_diamond" : "comn_footer_listtip_base";
		}

		public void OnButtonClick ()
		{
				// A disabled item ignores taps even though its button remains visible.
				if ( model.enable )
				{
						var view = GetComponentInParent<ShopScrollUI> ();
						if ( view != null )
						{
								view.OnClick ( model );
						}
				}
		}
}
