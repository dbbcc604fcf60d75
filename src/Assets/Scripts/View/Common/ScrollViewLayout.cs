/*
 * Places a scroll view once, in Awake, a fixed distance below its header, which is anchored using
 * the screen aspect ratio.
 */
using UnityEngine;

public class ScrollViewLayout : MonoBehaviour
{
	public UISprite header;

	void Awake ()
	{
		int screenY = UIUtil.GetScrollViewAnchorTop ();
		header.topAnchor.absolute = screenY;
		// Resets and updates the anchors right away so that the header's worldCorners below
		// already use the new offset.
		header.ResetAnchors ();
		header.UpdateAnchors ();

		Vector3 position = transform.position;
		position.y = header.worldCorners [1].y - transform.parent.lossyScale.y * 110;
		transform.position = position;
	}
}
