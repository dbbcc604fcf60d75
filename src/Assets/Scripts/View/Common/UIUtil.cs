/*
 * Static layout helpers: a scroll-view top anchor scaled by screen aspect, and ground heights for
 * coins.
 */
using UnityEngine;

public class UIUtil
{
	private const int SquareAnchor = 534;
	private const float AnchorT = 42.5f;
	private const int ViewWidth = 750;

	public static int GetScrollViewAnchorTop ()
	{
		// Example: at 750x1334 the ratio is 1.7787, so 534 + 42.5 * 0.7787 * 10 ≈ 864.9, which is
		// truncated and negated to -864.
		return - (int)(SquareAnchor + AnchorT * (Screen.height / (float)Screen.width - 1) * 10);
	}

	private static float GetCoinGroundY ()
	{
		int groundY = 143;
		return -groundY;
	}

	public static float GetCoinGroindY (UISprite sprite)
	{
		return GetCoinGroundY () + sprite.CalculateBounds ().max.y / 2;
	}

	public static float GetCoinGroindY (float size)
	{
		return GetCoinGroundY () + size;
	}
}
