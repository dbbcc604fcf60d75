/*
 * Marker message type; its shared Default instance is published.
 */
using UnityEngine;

public class WeaponListViewRequest {
    public readonly static WeaponListViewRequest Default = new WeaponListViewRequest();
}
