/*
 * Applies a render queue value to chosen renderers on Awake, either on their shared materials or
 * on per-renderer copies that it destroys in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	public int renderQueue;
	public Renderer[] targetRenderers;
	public bool useSharedMaterial;

	List<Material> cloneList;

	void Reset()
	{
		// The editor calls this when the component is added or reset; it defaults the targets to
		// all renderers on this object and its children.
		targetRenderers = GetComponentsInChildren<Renderer>();
	}

	void Awake()
	{
		if (useSharedMaterial) {
			foreach(var renderer in targetRenderers) {
				renderer.sharedMaterial.renderQueue = renderQueue;
			}
		} else {
			cloneList = new List<Material>();
			foreach(var renderer in targetRenderers) {
				var clone = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
				clone.renderQueue = renderQueue;
				renderer.material = clone;
				cloneList.Add(clone);
			}
		}
	}
	
	void OnDestroy()
	{
		if (cloneList != null) {
			foreach(var clone in cloneList) {
				UnityEngine.Object.Destroy(clone);
			}
			cloneList.Clear();
			cloneList = null;
		}
	}
}
