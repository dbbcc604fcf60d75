/*
 * Tracks two one-time grants, wabi102 and wabi105, as reactive values read from a source
 * dictionary, and decides whether each may be received. Each grant is offered only when the
 * Android version code equals its own number, and wabi102 also needs a recorded prestige count. On
 * a matching build the constructor records the prestige count current at construction.
 */
using System.Collections.Generic;
using UniRx;

public class Misc
{
	IReactiveProperty<bool> wabi102_isReceived;
	IReactiveProperty<int> wabi102_prestigeCount; // そのitemを使ったときの転生回数
	IReactiveProperty<bool> wabi105_isReceived;

	public Misc(Dictionary<string, object> source, Statistics stats)
	{
		var reactiveDictionary = source.ToReactiveDictionary();
		wabi102_isReceived = reactiveDictionary.ValueAsReactiveProperty("wabi102_received", 0).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
		// -1 marks no recorded count; Wabi102_CanReceive refuses while it stays -1.
		wabi102_prestigeCount = reactiveDictionary.ValueAsReactiveProperty("wabi102_prestige_count", -1).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
		wabi105_isReceived = reactiveDictionary.ValueAsReactiveProperty("wabi105_received", 0).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);

		if (IsVersionMatchedForWabi102())
		{
			// Assigned once from the current value, not subscribed, so later prestiges do not
			// update it.
			wabi102_prestigeCount.Value = stats.PrestigeCount.Value;
		}
	}

	public IReactiveProperty<bool> Wabi102_IsReceived { get { return wabi102_isReceived; } }
	public IReactiveProperty<int> Wabi102_PrestigeCount { get { return wabi102_prestigeCount; } }
	public IReactiveProperty<bool> Wabi105_IsReceived { get { return wabi105_isReceived; } }

	public bool Wabi102_CanReceive()
	{
		return
			IsVersionMatchedForWabi102() &&
			!wabi102_isReceived.Value &&
			wabi102_prestigeCount.Value != -1;
	}

	public bool Wabi105_CanReceive()
	{
		return
			IsVersionMatchedForWabi105() &&
			!wabi105_isReceived.Value;
	}
	public static bool IsVersionMatchedForWabi102()
	{
		if (AndroidVersion.GetVersionCode() == 13)
		{
			return true;
		}
		return false;
	}
	public static bool IsVersionMatchedForWabi105()
	{
		if (AndroidVersion.GetVersionCode() == 18)
		{
			return true;
		}
		return false;
	}
}
