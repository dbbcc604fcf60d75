/*
 * Empty class whose one shared instance is reached through Singleton<Resolution>.Instance.
 */
using UnityEngine;

public class Resolution : Singleton<Resolution>
{
}
