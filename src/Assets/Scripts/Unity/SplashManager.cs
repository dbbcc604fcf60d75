/*
 * Runs the splash screen: Awake picks a splash texture to fit the screen, and Show fades a white
 * overlay in and out over it before destroying the texture object. Two reactive flags, loading and
 * downloading, drive the status label: downloading takes priority, loading shows its own animated
 * text, and when neither is set the tap-to-start prompt and code button appear. Button handlers
 * push into subjects that exist only after the matching Observe method has been called, so earlier
 * taps are dropped.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

/// <summary>
/// Splash manager
/// </summary>
public class SplashManager : SplashView
{
		#region const
		#endregion

		#region SerializeField
		[SerializeField] public UITexture tortelio;
		[SerializeField] public Texture2D[] tortelioTextrues;
		[SerializeField] public UISprite white;
		[SerializeField] public UIBasicSprite tapToStart;
		[SerializeField] public UILabel loadingLabel;
		[SerializeField] public GameObject exCodeButton;
		[SerializeField] public GameObject codeView;
		[SerializeField] public UILabel codeLabel;



		#endregion

		#region static

		#endregion

		#region public


		#endregion

		#region private

		Subject<Unit> click;
		Subject<Unit> takeover;
		Subject<Unit> closeTakeover;
		Subject<string> inputCode;


		#endregion

		#region SplashView override

		public override void Show()
		{
				gameObject.SetActive( true );
				StartCoroutine ( StartSplash() );
		}

		public override void Hide()
		{
				Destroy ( gameObject );
		}

		public override void ShowCodeView ()
		{
				codeView.gameObject.SetActive ( true );
		}

		public override void HideCodeView ()
		{
				codeView.gameObject.SetActive ( false );
		}

		public override void SetLoading(bool loading)
		{
				isLoading.Value = loading;
		}

		public override void SetDownloading(bool value)
		{
				isDownloading.Value = value;
		}

		SerialDisposable loadingDisposable;
		ReactiveProperty<bool> isLoading;
		ReactiveProperty<bool> isDownloading;

		#endregion
		#region mono behaviour

		void Awake()
		{
				// A width of at most 640 uses texture 0; otherwise a height-to-width ratio above
				// 4:3 uses 1, and anything else uses 2. A 1080 by 1920 screen has a ratio of about
				// 1.78 and gets texture 1.
				float ratio = (float)Screen.height/(float)Screen.width;
				if ( Screen.width <= 640 )
				{
						tortelio.mainTexture = tortelioTextrues [ 0 ];
				}
				else if ( 4f/3f < ratio )
				{
						tortelio.mainTexture = tortelioTextrues [ 1 ];
				}
				else
				{
						tortelio.mainTexture = tortelioTextrues [ 2 ];
				}

				int offset = 4;
				var widget = tortelio.GetComponent <UIWidget> ();
				// The rect is 750 units wide and 750 times the ratio high, so it follows the
				// screen's aspect; a ratio of 1.78 gives a height of 1333 plus the offset of 4.
				widget.SetScreenRect ( 0, 0, 750 + offset, ( int )( 750 * ratio ) + offset );//なんか小さく切れるのでoffset足しました。

				// Every disposable created here is tied to the game object's lifetime through
				// AddTo.
				loadingDisposable = new SerialDisposable ().AddTo ( gameObject );
				isLoading = new ReactiveProperty<bool> ( false ).AddTo ( gameObject );
				isDownloading = new ReactiveProperty<bool> ( false ).AddTo ( gameObject );


				// Emits true only while both flags are false, which shows the prompt and code
				// button; any loading or downloading hides them.
				Observable.ObserveAllFalse ( new IObservable<bool>[] { isLoading, isDownloading } ).Subscribe ( x =>
				{
						tapToStart.enabled = x;

						exCodeButton.SetActive ( x );

				}
				).AddTo ( gameObject );


				//ロード中ならloadingLabelを表示し、ロード終わってたらdisable
				Observable.CombineLatestIntoTuple ( isLoading, isDownloading ).Subscribe ( tuple =>
				{
						bool loading = tuple.Item1;
						bool downloading = tuple.Item2;
						// SerialDisposable keeps at most one text animation alive, and assigning a
						// new one disposes the one before it.
						if ( downloading )
						{
								loadingLabel.enabled = true;
								loadingDisposable.Disposable = null;
								loadingDisposable.Disposable = Observable.FromCoroutine ( UpdateDownloading ).Subscribe ();
						}
						else
						{
								if ( loading )
								{
										loadingLabel.enabled = true;
										loadingDisposable.Disposable = null;
										loadingDisposable.Disposable = Observable.FromCoroutine ( UpdateLoading ).Subscribe ();
								}
								else
								{
										loadingLabel.enabled = false;
										loadingDisposable.Disposable = null;
								}
						}
				} ).AddTo ( gameObject );


				//なぜかuuumが強制スライドされてまったく見当違いの所で鳴り出したので回避
				isLoading.Subscribe ( x =>
				{
						// A ReactiveProperty sends its current value on subscription, so the sound
						// also plays once here for the initial false and then each time loading
						// ends.
						if ( !x )
						{
								SE.Play ( "se_monster" );
						}
				} ).AddTo ( gameObject );
		}



		IEnumerator StartSplash()
		{
				float speed = 2.0f;
				float alpha = 0;

				white.alpha = alpha;

				yield return new WaitForSeconds ( 1f );

				// At speed 2, each fade takes about half a second after the one-second wait; the
				// splash texture is turned off at full white, so the switch is hidden.
				while ( alpha < 1f )
				{
						alpha += Time.deltaTime * speed;
						white.alpha = alpha;
						yield return null;
				}

				alpha = 1f;
				white.alpha = alpha;
				tortelio.enabled = false;

				while ( alpha > 0 )
				{
						alpha -= Time.deltaTime * speed;
						white.alpha = alpha;
						yield return null;
				}

				// Once the object is destroyed, the tortelio checks in UpdateLoading and
				// UpdateDownloading fail, which lets their text animation start.
				Destroy ( tortelio.gameObject );
		}


		IEnumerator UpdateLoading()
		{
				// Waits until the splash texture is gone before animating the text.
				while ( tortelio )
				{
						yield return null;
				}

				while ( true )
				{
						// Shows zero to three dots for one second each; with the extra 2-second
						// pause, three dots stay for three seconds before the cycle repeats.
						for ( int i = 0 ; i < 4 ; i++ )
						{
								loadingLabel.text = "初期化しています" + new string ( '.', i );

								yield return new WaitForSeconds ( 1f );
						}

						yield return new WaitForSeconds ( 2f );
				}

		}



		IEnumerator UpdateDownloading()
		{
				while ( tortelio )
				{
						yield return null;
				}

				while ( true )
				{
						for ( int i = 0 ; i < 4 ; i++ )
						{
								loadingLabel.text = "データをダウンロードしています" + new string ( '.', i );

								yield return new WaitForSeconds ( 1f );
						}

						yield return new WaitForSeconds ( 2f );
				}

		}

		public override IObservable<Unit> ObserveClick()
		{
				// Creates the subject lazily on the first call and returns the same one
				// afterwards; the same pattern holds for the other Observe methods.
				return click ?? ( click = new Subject<Unit> ().AddTo ( gameObject ) );
		}


		public override IObservable<Unit> ObserveTakeoverData()
		{
				return takeover ?? ( takeover = new Subject<Unit> ().AddTo ( gameObject ) );
		}

		public override IObservable<Unit> ObserveCloseCode()
		{
				return closeTakeover ?? ( closeTakeover = new Subject<Unit> ().AddTo ( gameObject ) );
		}

		public override IObservable<string> ObserveInputCode()
		{
				return inputCode ?? ( inputCode = new Subject<string> ().AddTo ( gameObject ) );
		}

		public void OnTapScreen()
		{
				// Before ObserveClick has been called there is no subject, so the tap is dropped.
				if ( click != null )
				{
						click.OnNext ( Unit.Default );
				}
		}

		public void OnTapData()
		{
				if ( takeover != null )
				{
						takeover.OnNext ( Unit.Default );
				}
		}

		public void OnCloseCode()
		{
				if ( closeTakeover != null )
				{
						closeTakeover.OnNext ( Unit.Default );
				}
		}

		public void OnInputCode()
		{
				if ( inputCode != null )
				{
						// Sends whatever text the code label holds at the moment of the tap.
						inputCode.OnNext ( codeLabel.text );
				}
		}

		#endregion

}
