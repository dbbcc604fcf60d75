/*
 * Shows a screenshot share dialog. Each broadcast prestige result dialog request captures the
 * screen at the end of the frame into a texture, shows it under a screen blocker and scales the
 * panel in. The share buttons pass that texture and a fixed post text to the platform share
 * helper. Cancel reverses the scale tween and hides the blocker once it finishes. Only the latest
 * capture is kept, because the previous texture is destroyed before a new one is made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using SnsHelper;
using Logger = UniRx.Diagnostics.Logger;

public class Sns : MonoBehaviour
{
	[SerializeField] private UITexture target;
	[SerializeField] private TweenScale scale;
	[SerializeField] private UIButton button;
	[SerializeField] private GameObject screenBlocker;
	EventDelegate scaleFinished;

	void Awake()
	{
		// Starts hidden at zero scale until a capture is shown.
		transform.localScale = Vector3.zero;
		screenBlocker.SetActive (false);
	}

	void Start()
	{
		MessageBroker.Default.Receive<IPrestigeResultDialogRequest>()
			.Subscribe(request => {
				StartCoroutine(GetScreenShot());
			}).AddTo (this);
	}

	Texture2D texture;

	IEnumerator GetScreenShot()
	{
		// ReadPixels needs the frame to be fully rendered, so the capture waits for the end of the
		// frame.
		yield return new WaitForEndOfFrame();
		
		var width = Screen.width;
		var height = Screen.height;
		if (texture) Destroy (texture);
		texture = new Texture2D (width, height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		texture.Apply();

		target.mainTexture = texture;
		target.MakePixelPerfect();
		// 500px
		var sc = 500.0f / height;
		var newWidth = sc * width / width;
		target.transform.localScale = new Vector3(newWidth, sc, 1);

		// Show
		screenBlocker.SetActive(true);
		scale.PlayForward();
	}

	ISnsPlatform sns = new Android();

	const string POST_TEXT = "タップモンスターでたまごが孵化した！このモンスターは仲間になった！";

	Logger logger = new Logger("Sns");

	public void OnTwitter() 
	{
		logger.Log("OnTwitter");
		sns.Twitter(texture, POST_TEXT, string.Empty);
	}
	
	public void OnFacebook() 
	{
		logger.Log("OnFacebook");
		sns.Facebook(texture, POST_TEXT, string.Empty);
	}
	
	public void OnLine() 
	{
		logger.Log("OnLine");
		sns.Line(texture, POST_TEXT, string.Empty);
	}

	public void OnCancel()
	{
		scale.PlayReverse();
		scaleFinished = new EventDelegate(ScaleFinished);
		scale.AddOnFinished (scaleFinished);
	}

	void ScaleFinished()
	{
		scale.RemoveOnFinished (scaleFinished);
		screenBlocker.SetActive (false);
	}
}
