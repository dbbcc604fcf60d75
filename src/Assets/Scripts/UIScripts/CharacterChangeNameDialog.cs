/*
 * Shows a name in the label and as the input's value; closing plays a button sound.
 */
using UnityEngine;

public class CharacterChangeNameDialog : MonoBehaviour
{
    public UILabel nameLabel;

    public void SetName(string name)
    {
        nameLabel.text = name;
        UIInput input = nameLabel.gameObject.GetComponent<UIInput>();
        input.value = name;
    }

    public void OnClosed()
    {
		SE.Play("se_button");
    }
}
