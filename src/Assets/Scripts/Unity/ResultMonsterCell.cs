/*
 * Shows one result monster with its egg and switches between a plain monster sprite and a mana
 * variant that draws the same monster.
 */
using UnityEngine;

public class ResultMonsterCell : MonoBehaviour
{
		[SerializeField]
		public UISprite manaSprite;
		[SerializeField]
		public UISprite manaMonsterSprite;
		[SerializeField]
		public UISprite monsterSprite;
		[SerializeField]
		public UISprite eggSprite;

		public void SetSpriteName ( string spriteName , string eggSpriteName )
		{
				monsterSprite.spriteName = spriteName;
				manaMonsterSprite.spriteName = spriteName;
				eggSprite.spriteName = eggSpriteName;
				// Resizes the plain monster sprite to its atlas entry's size so it appears at
				// native size; the mana copy keeps its own dimensions.
				var data = monsterSprite.GetAtlasSprite ();
				monsterSprite.SetDimensions ( data.width , data.height );
		}

		public void SetMana ( bool isMana )
		{
				manaSprite.enabled = isMana;
				manaMonsterSprite.enabled = isMana;
				monsterSprite.enabled = !isMana;
		}

}
