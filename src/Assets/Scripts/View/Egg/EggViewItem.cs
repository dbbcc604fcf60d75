/*
 * Display row for the egg view, holding a sprite name and a preformatted count.
 */
using UnityEngine;
using UniRx;

public class EggViewItem
{
	public string spriteName;
	public string count;
}
