/*
 * Sent to a caller still waiting on a video result when a newer play request replaces it.
 */
using System;

public class VideoAbortException : Exception
{
}
