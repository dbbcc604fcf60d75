/*
 * Holds the prefab's title, message and OK button widgets for InfoDialogUI.
 */
using UnityEngine;

public class InfoDialogUIInstance : MonoBehaviour {

	public UILabel title;
	public UILabel message;
	public UILabel okButtonText;
	public GameObject okButton;
}
