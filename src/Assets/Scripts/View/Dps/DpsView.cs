/*
 * Abstract sink for three preformatted power strings: all DPS, party DPS and tap damage.
 */
using UnityEngine;

public abstract class DpsView : MonoBehaviour
{
	public abstract void SetAllDps (string power);
	public abstract void SetPartyDps (string power);
	public abstract void SetTapDamage (string power);
}
