/*
 * Hooks Unity's log stream so that any logged exception halts the game. Enable subscribes
 * LogMessageReceived to Application.logMessageReceived, and Disable removes it. In a player build
 * an exception kills the process; in the editor it pauses play with Debug.Break.
 */
using System;
using UnityEngine;

public static class KillAppOnException
{
    static bool enabled;

    static KillAppOnException()
    {
    }

    public static void Enable()
    {
        // The flag keeps the handler from being attached twice, which would leave one copy still
        // subscribed after a single Disable.
        if (enabled)
        {
            return;
        }

        enabled = true;
        Application.logMessageReceived += LogMessageReceived;
    }

    public static void Disable()
    {
        if (!enabled)
        {
            return;
        }

        enabled = false;
        Application.logMessageReceived -= LogMessageReceived;
    }

    static void LogMessageReceived(string message, string stackTrace, LogType logType)
    {
        if (logType == LogType.Exception)
        {
            if (!Application.isEditor)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            else
            {
                Debug.Break();
            }
        }
    }
}
