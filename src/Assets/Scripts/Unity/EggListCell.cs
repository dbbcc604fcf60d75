/*
 * Shows an egg sprite with its count and places the two side by side around the cell's origin.
 */
using UnityEngine;

public class EggListCell : MonoBehaviour
{
		[SerializeField]
		public UISprite egg;
		[SerializeField]
		public UILabel num;


		public void SetModel ( EggViewItem item )
		{
				egg.spriteName = item.spriteName;
				num.text = item.count;

				var eggWidth = egg.width;
				var numWidth = num.width;

				var eggPos = egg.transform.localPosition;
				var numPos = num.transform.localPosition;

				// With integer widths egg 40 and label 60, the egg x is -50 + 20 = -30 and the
				// label x is 10.
				eggPos.x = -( eggWidth + numWidth ) / 2 + eggWidth / 2;
				numPos.x = eggPos.x + eggWidth;

				egg.transform.localPosition = eggPos;
				num.transform.localPosition = numPos;
		}
}
