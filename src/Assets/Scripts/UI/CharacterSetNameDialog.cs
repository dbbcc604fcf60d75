/*
 * Backs a name-entry widget. SetName fills both the label and its UIInput. OnChangeText strips the
 * platform's newline sequence. OnClosed plays a sound and sends OnInitName with the label up the
 * hierarchy.
 */
using UnityEngine;
using System;

public class CharacterSetNameDialog : MonoBehaviour
{
	public UILabel nameLabel;

	void Awake()
	{
	}

	public void SetName(string name)
	{
		nameLabel.text = name;
		var input = nameLabel.gameObject.GetComponent<UIInput>();
		input.value = name;
	}

	public void OnChangeText(UILabel label)
	{
		label.text = label.text.Replace(Environment.NewLine, string.Empty);
	}

	public void OnClosed()
	{
		SE.Play("se_button");

		this.SendMessageUpwards("OnInitName", nameLabel);
	}
}
