/*
 * Concrete base with empty SetBg and ChangeBg, each taking background, ground and area resources
 * plus an area name.
 */
using UnityEngine;

public class NextLevelView : MonoBehaviour
{
	public virtual void SetBg (string resouceNameBg, string resouceNameGround, string resouceNameArea, string areaName)
	{
	}

	public virtual void ChangeBg (string resouceNameBg, string resouceNameGround, string resouceNameArea, string areaName)
	{
	}
}
