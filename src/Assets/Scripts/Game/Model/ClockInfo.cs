using System;
using UnityEngine;

/// <summary>
/// <see cref="ClockType"/>に対する設定情報
/// </summary>
[Serializable]
public class ClockInfo
{
    /// <summary>
    /// 時計の種類
    /// </summary>
    public ClockType ClockType;

    /// <summary>
    /// <see cref="ClockType.Local"/>の現在時刻の補正値
    /// </summary>
    public double LocalCurrentTimeOffset;

    /// <summary>
    /// <see cref="ClockType.Local"/>の更新遅延
    /// </summary>
    public double LocalFetchDelay;
}
