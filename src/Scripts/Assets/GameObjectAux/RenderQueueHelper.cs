/*
 * Sets a render queue value on renderers, either on their shared materials or on per-renderer
 * material copies, and returns a disposable that destroys any copies it made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class RenderQueueHelper
{
	public static IDisposable SetRenderQueue(Renderer target, int renderQueue, bool useSharedMaterial = false)
	{
		return SetRenderQueue(new[] { target }, renderQueue, useSharedMaterial);
	}

	public static IDisposable SetRenderQueue(this Renderer[] targets, int renderQueue, bool useSharedMaterial = false)
	{
		// Shared materials are changed in place for every renderer using them, so nothing is
		// created and there is nothing to release.
		if (useSharedMaterial) {
			foreach(var renderer in targets) {
				renderer.sharedMaterial.renderQueue = renderQueue;
			}
			return Disposable.Empty;
		}

		var cloneList = new List<Material>();
		foreach(var renderer in targets) {
			var clone = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
			clone.renderQueue = renderQueue;
			renderer.material = clone;
			cloneList.Add(clone);
		}
		// Nulling the list makes a second Dispose do nothing.
		return Disposable.Create(() => {
			if (cloneList != null) {
				foreach(var clone in cloneList) {
					GameObject.Destroy(clone);
				}
				cloneList.Clear();
				cloneList = null;
			}
		});
	}
}
