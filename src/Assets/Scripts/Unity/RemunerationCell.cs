/*
 * Fills one ranking reward row; index 0 gets the red marker and larger text with a yellow range,
 * and every other index gets the green marker.
 */
using UnityEngine;

public class RemunerationCell : MonoBehaviour
{
		[SerializeField]
		public UISprite icon;
		[SerializeField]
		public UISprite egg;
		[SerializeField]
		public UILabel range;
		[SerializeField]
		public UILabel diamondNum;
		[SerializeField]
		public UILabel manaNum;
		[SerializeField]
		public UILabel eggNum;

		public void SetModel ( RankingRemunerationModel model , int index )
		{
				icon.spriteName = index == 0 ? "event_listmarker_red" : "event_listmarker_green";

				// A null egg sprite name hides both egg widgets, and the other branch does not
				// reactivate them, so they stay hidden if this object later gets a model that has
				// an egg.
				if ( model.eggSpriteName == null )
				{
						egg.gameObject.SetActive ( false );
						eggNum.gameObject.SetActive ( false );
				}
				else
				{
						egg.spriteName = model.eggSpriteName;
						eggNum.text = model.eggNum;
				}

				range.text = model.range;
				diamondNum.text = model.diamondNum;
				manaNum.text = model.manaNum;

				// Font sizes and colour change only for index 0 and are never set back here.
				if ( index == 0 )
				{
						range.fontSize = 35;
						range.color = Color.yellow;					

						diamondNum.fontSize = 45;
						manaNum.fontSize = 45;
						eggNum.fontSize = 45;
				}

		}
}
