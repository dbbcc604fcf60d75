/*
 * Binds a MonsterListModel to a monster row that has a level-up mode and a pair mode, in which the
 * pair button equips or removes a partner. SetModel fills the widgets and then reapplies the
 * current mode through ChangeMode, so a row keeps its mode across model updates. Taps go to the
 * parent MonsterScrollUI, and every handler reads the stored model, so SetModel must run first.
 */
using UnityEngine;

public class MonsterCell : MonoBehaviour
{
		[SerializeField]
		public UISprite locked;
		[SerializeField]
		public UISprite icon;
		[SerializeField]
		public UISprite glay;
		[SerializeField]
		public UILabel time;
		[SerializeField]
		public UISprite pairIcon;
		[SerializeField]
		public new UILabel name;
		[SerializeField]
		public UILabel level;
		[SerializeField]
		public UILabel partyInfo;
		[SerializeField]
		public UILabel leaveInfo;

		[SerializeField]
		public UISprite button;
		[SerializeField]
		public UILabel buttonName;
		[SerializeField]
		public UILabel cost_one;
		[SerializeField]
		public UISprite oneButton;
		[SerializeField]
		public UISprite pairButton;
		[SerializeField]
		public GameObject max;
		[SerializeField]
		public UISprite newSprite;

		/// <summary>
		/// Survives SetModel calls so a refreshed model keeps the last mode set by ChangeMode;
		/// false until ChangeMode is first called.
		/// </summary>
		bool isPairMode;

		MonsterListModel model;

		public void SetModel ( MonsterListModel model )
		{
				this.model = model;
				locked.gameObject.SetActive ( false );
				buttonName.text = "レベルアップ";
				// The grey tint only signals a disabled level-up; OnButtonClick checks enable_one
				// itself.
				button.color = model.enable_one ? Color.white : Color.grey;

				icon.spriteName = model.spriteName;
				time.text = model.time;

				time.gameObject.SetActive ( model.sleep );
				glay.gameObject.SetActive ( model.sleep );

				// The partner icon stays hidden while the monster sleeps, even when a partner is
				// set.
				pairIcon.gameObject.SetActive ( model.partner != null && !model.sleep );

				max.SetActive ( model.isMaxLevel );

				// This and the max marker are set again by ChangeMode at the end of SetModel.
				oneButton.gameObject.SetActive ( !model.isMaxLevel );

				newSprite.gameObject.SetActive ( model.isNew );

				name.text = model.name;
				level.text = model.level;
				partyInfo.text = model.partyInfo;
				leaveInfo.text = model.otomoInfo;
				cost_one.text = model.cost_one;

				ChangeMode ( isPairMode );
		}

		public void SetButtonTag ( string tag , string pairBtnTag )
		{
				button.tag = tag;
				pairButton.tag = pairBtnTag;
		}

		public void ChangeMode ( bool isPair )
		{
				isPairMode = isPair;
				pairButton.gameObject.SetActive ( isPair );
				// In pair mode both the level-up button and the max marker are hidden; outside it
				// exactly one of them shows, chosen by isMaxLevel.
				oneButton.gameObject.SetActive ( !isPair && !model.isMaxLevel );
				max.gameObject.SetActive ( !isPair && model.isMaxLevel );

				if ( isPair )
				{
						// With a partner the button offers removal and is always white; without
						// one it offers equipping and is greyed when can_pair is false.
						if ( model.partner != null )
						{
								pairButton.spriteName = "monst_btn_otomo_remove";
								pairButton.color = Color.white;
						}
						else
						{
								pairButton.spriteName = "monst_btn_otomo_equip";
								pairButton.color = model.can_pair ? Color.white : Color.grey;
						}

						pairIcon.gameObject.SetActive ( model.partner != null && !model.sleep );
						glay.gameObject.SetActive ( model.sleep );
				}
				else
				{
						pairIcon.gameObject.SetActive ( model.partner != null && !model.sleep );
						glay.gameObject.SetActive ( model.sleep );
				}
		}

		public void OnButtonClick ()
		{
				var view = GetComponentInParent<MonsterScrollUI> ();
				if (view != null && model.enable_one ) 
				{
					view.OnCellClick ( model );
			}
		}

		public void OnClickPairMonster ()
		{
				// Outside pair mode the tap does nothing; with a partner the view gets a Pair
				// wrapper for removal, and otherwise can_pair must be true before an add request
				// is sent.
				if ( isPairMode )
				{
						if ( model.partner != null )
						{
								var view = GetComponentInParent<MonsterScrollUI> ();
								if ( view != null )
								{
										var viewModel = new MonsterView.Pair ();
										viewModel.monster = model;
										view.OnClickLeftPair ( viewModel );
								}
						}
						else if ( model.can_pair )
						{
								var view = GetComponentInParent<MonsterScrollUI> ();
								if ( view != null )
								{
										view.OnClickAddPair ( model );
								}
						}
				}

		}

		public void OnShowAddPairView ( MonsterListModel model )
		{
				// Compared by reference, so only the row holding the same model instance shows the
				// cancel sprite.
				if ( this.model == model )
				{
						pairButton.spriteName = "monst_btn_otomo_cancel";
						pairButton.color = Color.white;
				}
				else
				{
						// Every other row keeps its equip or remove sprite but is greyed.
						if(this.model.partner == null)
						{
								pairButton.spriteName = "monst_btn_otomo_equip";
								pairButton.color = Color.grey;
						}
						else
						{
								pairButton.spriteName = "monst_btn_otomo_remove";
								pairButton.color = Color.grey;
						}
				}
		}

		public void OnHideAddPairView ()
		{
				if ( model.partner == null )
				{
						pairButton.spriteName = "monst_btn_otomo_equip";
						pairButton.color = Color.white;
				}
				else
				{
						pairButton.spriteName = "monst_btn_otomo_remove";
						pairButton.color = Color.white;
				}
		}

}
