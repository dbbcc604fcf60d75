/*
 * Holds serialized panel, widget and depth settings; the class declares no methods.
 */
using UnityEngine;

public class NormalizeDepth : MonoBehaviour {

	public UIPanel panel;

	public int start = 0;

	public int step;

	public UIWidget[] targetWidgets;
	public bool recollectWidgets;

	public bool apply;
}
