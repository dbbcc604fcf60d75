/*
 * Binds one AchievementListModel to a row and forwards reward-button taps to the parent
 * AchievementScrollUI. The row shows one of three states: already done, reward claimable, or not
 * yet earned. SetModel must run before OnRemunerationClick, because the click handler reads the
 * stored model.
 */
using UnityEngine;

public class AchievementCell : MonoBehaviour
{
		[SerializeField]
		public UISprite icon;
		[SerializeField]
		public UILabel nameLabel;
		[SerializeField]
		public UILabel rate;
		[SerializeField]
		public UISprite done;
		[SerializeField]
		public GameObject buttonActive;
		[SerializeField]
		public UILabel diamondsActive;
		[SerializeField]
		public GameObject newSpriteActive;
		[SerializeField]
		public GameObject buttonInactive;
		[SerializeField]
		public UILabel diamondsInactive;
		[SerializeField]
		public GameObject newSpriteInactive;

		AchievementListModel model;

		public void SetModel (AchievementListModel model)
		{
				this.model = model;

				// Activity is sampled before the visibility change so the parent grid is
				// repositioned only when this row actually appears or disappears, not on every
				// refresh.
				var wasActive = gameObject.activeInHierarchy;

				if ( model.visible )
				{
						gameObject.SetActive ( true );

						icon.spriteName = model.spriteName;
						nameLabel.text = model.name;
						rate.text = model.rate;


						if ( model.isDone )
						{
								done.gameObject.SetActive ( true );
								buttonActive.SetActive ( false );
								buttonInactive.SetActive ( false );
						}
						else
						{
								// Achieved but not done means the reward can be claimed, so the
								// active button and its diamond label show; otherwise the inactive
								// variant does.
								if ( model.isAchieved )
								{
										done.gameObject.SetActive ( false );
										buttonActive.SetActive ( true );
										buttonInactive.SetActive ( false );
										diamondsActive.text = model.remuneration;
										newSpriteActive.SetActive ( model.isNew );
								}
								else
								{
										done.gameObject.SetActive ( false );
										buttonActive.SetActive ( false );
										buttonInactive.SetActive ( true );
										diamondsInactive.text = model.remuneration;
										newSpriteInactive.SetActive ( model.isNew );
								}
						}
				}
				else
				{
						gameObject.SetActive ( false );
				}

				if ( wasActive != gameObject.activeInHierarchy )
				{
						var grid = GetComponentInParent<UIGrid> ();
						if ( grid )
						{
								grid.Reposition ();
						}
				}
		}

		public void OnRemunerationClick ()
		{
				var view = GetComponentInParent<AchievementScrollUI> ();
				// Taps go through only for achieved, unclaimed rows, which is the same state in
				// which SetModel shows the active button.
				if ( view && model.isAchieved && !model.isDone )
				{
						view.OnCellClick ( model );
				}
		}
}
