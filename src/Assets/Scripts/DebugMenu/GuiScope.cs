/*
 * Each method makes one IMGUI state change or opens a layout group, and returns a disposable that
 * undoes it. Nested using blocks therefore close the scopes in the reverse order of opening, which
 * IMGUI's begin/end pairs need.
 */
using System;
using UniRx;
using UnityEngine;

/// <summary>IMGUI begin/end pairs and GUI state changes as scopes for using blocks.</summary>
public static class GuiScope
{
    public static IDisposable Horizontal()
    {
        GUILayout.BeginHorizontal();
        return Disposable.Create(GUILayout.EndHorizontal);
    }

    public static IDisposable Enabled(bool enabled)
    {
        var previous = GUI.enabled;
        // ANDed with the outer state, so Enabled(true) inside a disabled scope still leaves
        // controls disabled.
        GUI.enabled = previous && enabled;
        return Disposable.Create(() => GUI.enabled = previous);
    }

    public static IDisposable Color(UnityEngine.Color color)
    {
        var previous = GUI.color;
        GUI.color = color;
        return Disposable.Create(() => GUI.color = previous);
    }

    public static IDisposable Area(Rect screenRect)
    {
        GUILayout.BeginArea(screenRect);
        return Disposable.Create(GUILayout.EndArea);
    }

    public static IDisposable ScrollView(ref Vector2 scrollPosition)
    {
        // The new position comes back through ref, so the caller must keep it between frames.
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        return Disposable.Create(GUILayout.EndScrollView);
    }
}
