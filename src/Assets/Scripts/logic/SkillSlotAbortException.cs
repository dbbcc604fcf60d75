/*
 * Signals to an activation context that a skill run ended unfinished.
 */
using System;

public class SkillSlotAbortException : Exception
{
    public SkillSlotAbortException()
    {
    }
}
