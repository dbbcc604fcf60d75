/*
 * Holds one shop row; isDiamond marks which currency the cost uses.
 */
using UnityEngine;

public class ShopListModel {
	public string id;
	public string spriteName;
	public string name;
	public string info;
	public string cost;
	public bool isDiamond;
	public bool enable;
	public bool isNew;
}
