/*
 * Inspector settings: a logger name regex matching everything by default, plus an enable flag.
 */
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;

public class LoggerPresenter : MonoBehaviour
{
    public string loggerNameRegex = ".*";
    public bool logEnabled = true;
}
