/*
 * Concrete toast base; sprite, text, show and hide all have empty bodies.
 */
using UnityEngine;
using UniRx;

public class FairyToastView : MonoBehaviour
{
	public virtual void ShowToast ()
	{
	}

	public virtual void SetSpriteName (string spriteName)
	{
	}

	public virtual void SetText (string text)
	{
	}

	public virtual void Hide ()
	{
	}
}
