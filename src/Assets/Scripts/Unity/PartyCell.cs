/*
 * Drives one party-member row: SetModel chooses among the max-level, dead, grade-up and level-up
 * layouts, and the click handlers forward to the parent PartyScrollUI. The ten and hundred
 * level-up buttons open when the level-up button is tapped quickly enough or held longer than half
 * a second. WaitForCloseButton then closes them once waitTime, set to 3 seconds, counts down. Any
 * later reveal, extra-button tap or release sets waitTime back to 3, and isPlayCoroutine keeps a
 * second countdown from starting while one is running.
 */
using UnityEngine;
using System.Collections;

public class PartyCell : MonoBehaviour
{
		[SerializeField]
		public UISprite bg;

		[SerializeField]
		public UISprite locked;
		[SerializeField]
		public UISprite icon;
		[SerializeField]
		public new UILabel name;
		[SerializeField]
		public UILabel level;
		[SerializeField]
		public UILabel grade;
		[SerializeField]
		public UILabel attack;
		[SerializeField]
		public UISprite infoIcon;
		[SerializeField]
		public UILabel info;

		[SerializeField]
		public UILabel buttonName;
		[SerializeField]
		public UILabel cost_one;
		[SerializeField]
		public UILabel attack_one;
		[SerializeField]
		public UILabel cost_ten;
		[SerializeField]
		public UILabel cost_hundred;
		[SerializeField]
		public UISprite oneButton;
		[SerializeField]
		public UISprite tenButton;
		[SerializeField]
		public UISprite hundredButton;
		[SerializeField]
		public UISprite gradeButton;
		[SerializeField]
		public UILabel grade_grade;
		[SerializeField]
		public UILabel cost_grade;
		[SerializeField]
		public GameObject max;

		[SerializeField]
		public UISprite newSprite;

		[SerializeField]
		public UISprite resurrection_btn;
		[SerializeField]
		public UILabel cost_resurrection;
		[SerializeField]
		public UILabel resurrection_time;

		[SerializeField]
		public GameObject nomalCell;

		PartyListModel model;

		public void SetModel ( PartyListModel model )
		{
				this.model = model;
				icon.spriteName = model.spriteName;
				// Alpha, background and info icon are reset on every call because the dead layout
				// changes them and the cell may next show a living member.
				icon.alpha = 1;
				name.text = model.name;
				level.text = model.level;
				grade.text = model.grade;
				attack.text = model.attack;
				infoIcon.spriteName = model.infoIconSpriteName;
				info.text = model.info;
				cost_one.text = model.cost_one;
				attack_one.text = model.attack_one;
				cost_ten.text = model.cost_ten;
				cost_hundred.text = model.cost_hundred;

				grade_grade.text = model.nextGrade;
				// The grade-up cost label reuses cost_one.
				cost_grade.text = model.cost_one;

				bg.spriteName = "comn_footer_listtip_base";	//仕様変更によりbronzeカードはもう無い。

				newSprite.gameObject.SetActive ( model.isNew );

				infoIcon.gameObject.SetActive ( true );

				max.SetActive ( model.isMaxLevel );

				// At max level every action button and the revive timer are hidden, leaving only
				// the max marker.
				if ( model.isMaxLevel )
				{
						gradeButton.gameObject.SetActive ( false );
						oneButton.gameObject.SetActive ( false );
						tenButton.gameObject.SetActive ( false );
						hundredButton.gameObject.SetActive ( false );
						resurrection_btn.gameObject.SetActive ( false );
						// The revive timer is toggled through its parent object, the same object
						// the dead layout turns on.
						resurrection_time.transform.parent.gameObject.SetActive ( false );
				}
				else
				{
						// A dead member gets a dimmed icon, the diamond background and the revive
						// button, whose sprite shows whether reviveEnabled is set; all level and
						// grade buttons are hidden.
						if ( model.isDead )
						{
								icon.alpha = 0.3f;

								bg.spriteName = "shop_listtip_base_diamond";

								infoIcon.gameObject.SetActive ( false );
								resurrection_btn.gameObject.SetActive ( true );
								resurrection_btn.spriteName = model.reviveEnabled ? "party_btn_revive" : "party_btn_revive_inactive";
								resurrection_time.transform.parent.gameObject.SetActive ( true );
								cost_resurrection.text = model.reviveCost;
								resurrection_time.text = model.timeToRespawn;

								gradeButton.gameObject.SetActive ( false );
								oneButton.gameObject.SetActive ( false );
								tenButton.gameObject.SetActive ( false );
								hundredButton.gameObject.SetActive ( false );

								locked.gameObject.SetActive ( false );
						}
						else
						{
								if ( model.isGradeUp )
								{
										gradeButton.gameObject.SetActive ( true );
										oneButton.gameObject.SetActive ( false );
										tenButton.gameObject.SetActive ( false );
										hundredButton.gameObject.SetActive ( false );
										resurrection_btn.gameObject.SetActive ( false );
										resurrection_time.transform.parent.gameObject.SetActive ( false );

										gradeButton.spriteName = model.enable_one ? "party_btn_gradeup" : "party_btn_gradeup_inactive";
										locked.gameObject.SetActive ( false );
								}
								else
								{
										oneButton.gameObject.SetActive ( true );
										oneButton.spriteName = model.enable_one ? "party_btn_levelup" : "party_btn_levelup_inactive";
										tenButton.spriteName = model.enable_ten ? "party_btn_levelup_plus" : "party_btn_levelup_plus_inactive";
										hundredButton.spriteName = model.enable_hundred ? "party_btn_levelup_plus" : "party_btn_levelup_plus_inactive";
										gradeButton.gameObject.SetActive ( false );
										resurrection_btn.gameObject.SetActive ( false );
										resurrection_time.transform.parent.gameObject.SetActive ( false );
										// Only this layout can show the lock; the dead and
										// grade-up layouts hide it.
										locked.gameObject.SetActive ( model.isLocked );
										if ( model.isLocked )
										{
												buttonName.text = "アンロック";
										}
										else
										{
												buttonName.text = "レベルアップ";
										}

										//10の表示、100の表示処理
										if ( !model.enable_ten && !model.enable_hundred )
										{
												// Only when both are disabled does SetModel hide the
												// extra buttons; otherwise it leaves their
												// visibility alone, so buttons already open stay
												// open across refreshes.
												tenButton.gameObject.SetActive ( false );
												hundredButton.gameObject.SetActive ( false );
										}
								}
						}
				}
		}

		public void SetButtonTag ( string tag )
		{
				// Only the single level-up button gets the tag.
				oneButton.tag = tag;
		}



		public void OnLevelUpClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view )
				{
						// While enable_one is false a tap is ignored entirely and is not recorded
						// in the tap history.
						if ( model.enable_one )
						{
								view.OnCellLevelUpClick ( model );
								if ( ContinuousTapIndex >= 5 )	//5回タップされてないと右クリック出さない
								{
										// Once the array is full, each tap shifts the times left
										// and writes its own time into the last slot, so the slots
										// hold the five latest taps, oldest first.
										for ( int i = 0 ; i < ContinuousTapTime.Length - 1 ; i++ )
										{
												ContinuousTapTime [ i ] = ContinuousTapTime [ i + 1 ];
										}

										ContinuousTapTime [ 4 ] = Time.time;
										// Taps at 10.0, 10.2, 10.4, 10.6 and 10.8 only fill the
										// array; a sixth tap at 11.0 leaves 10.2 to 11.0 in it,
										// 0.8 seconds apart, which is under 1, so the buttons
										// open.
										if ( ( ContinuousTapTime [ 4 ] - ContinuousTapTime [ 0 ] ) < 1 )
										{
												tenButton.gameObject.SetActive ( true );
												hundredButton.gameObject.SetActive ( true );
												// Setting waitTime again lengthens a countdown that
												// is already running instead of starting a second
												// one.
												waitTime = 3;
												if ( !isPlayCoroutine )
												{
														StartCoroutine ( WaitForCloseButton () );
												}
										}
								}
								else //今までの記録を記録する
								{
										// The first five taps only fill the array, so tapping can
										// open the buttons at the sixth tap at the earliest.
										ContinuousTapTime [ ContinuousTapIndex ] = Time.time;
										ContinuousTapIndex++;
								}
						}
				}
		}

		/// <summary>
		/// レベルアップ10が押されたとき
		/// </summary>
		public void OnLevelUpTenHundredClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view )
				{
						if ( model.enable_ten )
						{
								// Each tap on this button pushes the close countdown back to a
								// full 3 seconds.
								waitTime = 3;
								view.OnCellLevelUpTenClick ( model );
						}
				}
		}

		/// <summary>
		/// レベルアップ100が押されたとき
		/// </summary>
		public void OnLevelUpHundredClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view )
				{
						if ( model.enable_hundred )
						{
								waitTime = 3;
								view.OnCellLevelUpHundredClick ( model );
						}
				}
		}

		public void OnPrestigeClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view )
				{
						view.OnPrestigeClick ();
				}
		}

		/// <summary>
		/// グレードアップボタンが押された
		/// </summary>
		public void OnGradeClick ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				// These checks match SetModel: grade-up must be the shown layout and enable_one
				// must be true.
				if ( view != null && model.isGradeUp && model.enable_one )
				{
						view.OnGradeClick ( model );
				}
		}

		/// <summary>
		/// 復活ボタンがおされた
		/// </summary>
		public void OnResurrection ()
		{
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view != null && model.isDead && model.reviveEnabled )
				{
						view.OnResurrection ( model );
				}
		}

		public void OnDetailClick ()
		{
				// Locked members open no detail view.
				if ( model.isLocked )
				{
						return;
				}
				var view = GetComponentInParent<PartyScrollUI> ();
				if ( view != null )
				{
						view.OnDetailClick ( model );
				}
		}

		public void OnPressedLevelUp ()
		{
				// A hold counts only for unlocked members, while a release always clears the
				// state.
				if ( !model.isLocked )
				{
						pressedLevelUp = true;
						pressedLevelUpTime = 0f;
				}
		}

		public void OnReleasedLevelUp ()
		{
				pressedLevelUp = false;
				pressedLevelUpTime = 0f;
			
				//クリック後、待つコルーチン
				if ( tenButton.gameObject.activeInHierarchy == true )
				{
						waitTime = 3;
						if ( !isPlayCoroutine )
						{
								StartCoroutine ( WaitForCloseButton () );
						}
				}

		}

		bool pressedLevelUp;
		float pressedLevelUpTime;

		void Update ()
		{
			
				if ( pressedLevelUp )
				{
						pressedLevelUpTime += Time.deltaTime;

						// Past half a second, every frame of the hold opens the buttons again and
						// sets waitTime back to 3, so they cannot close while the button is held.
						if ( pressedLevelUpTime > 0.5f )
						{
								tenButton.gameObject.SetActive ( true );
								hundredButton.gameObject.SetActive ( true );
								waitTime = 3;
								if ( !isPlayCoroutine )
								{
										StartCoroutine ( WaitForCloseButton () );
								}
						}
				}
		}

		// 非アクティブになって止まった閉じ待ちのコルーチンを、戻ったときに続ける
		void OnEnable ()
		{
				if ( isPlayCoroutine )
				{
						StartCoroutine ( WaitForCloseButton () );
				}
		}

		/// <summary>
		/// 10倍ボタンを待ち時間が過ぎたら閉じる
		/// </summary>
		IEnumerator WaitForCloseButton ()
		{
				isPlayCoroutine = true;

				// Counts down by frame time; because handlers only reset waitTime, a reset during
				// this loop stretches the current wait.
				while ( waitTime > 0 )
				{
						waitTime -= Time.deltaTime;
						yield return null;
				}

				tenButton.gameObject.SetActive ( false );
				hundredButton.gameObject.SetActive ( false );

				// The sound plays at the moment the buttons close.
				SE.Play ( "se_multiple_levelup" );

				isPlayCoroutine = false;
		}

		/// <summary>
		/// True from the start of WaitForCloseButton until it ends; Unity stops coroutines when the
		/// object is disabled, so the flag stays true, and OnEnable checks it.
		/// </summary>
		bool isPlayCoroutine;
		float waitTime;

		// ContinuousTapTime配列の要素数が5なのは10倍ボタンが3秒間(大体実測で1秒程度)で5回は押されたかどうかの判定のため
		// 5より小さくなると10倍ボタンが表示されないので小さくしたらだめです
		float[] ContinuousTapTime = new float[ 5 ];
		/// <summary>
		/// Counts recorded taps up to 5 and then stays at 5, which switches OnLevelUpClick from
		/// filling the array to sliding it.
		/// </summary>
		int ContinuousTapIndex;

}
