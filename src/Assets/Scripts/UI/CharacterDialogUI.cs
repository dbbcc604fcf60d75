/*
 * Fills the character detail dialog from a PartyDialogModel and reports two user actions, a rename
 * and a close, through UniRx subjects that are created on first request. SetValue copies each
 * model field to its widget, and the five tier rows (D, C, B, A, S) are all handled the same way.
 * The rename button seeds changeNameDialog with the shown name and opens it. OnNameChanged reads
 * that dialog's label back, emits the cleaned name and closes the dialog.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class CharacterDialogUI : PartyDialogView
{
	public UISprite changeNameBtn;
	public UISprite icon;
	public UILabel __name;
	public UILabel level;
	public UILabel grade;
	public UILabel attack;
	public UISprite skillIcon;
	public UILabel skill_name;
	public UILabel info;

	public UILabel discription;

	public UISprite iconD;
	public UILabel unlockLevelD;
	public UILabel attackInfoD;
	public UISprite skillBaseD;
	public UILabel skillInfoD;

	public UISprite iconC;
	public UILabel unlockLevelC;
	public UILabel attackInfoC;
	public UISprite skillBaseC;
	public UILabel skillInfoC;

	public UISprite iconB;
	public UILabel unlockLevelB;
	public UILabel attackInfoB;
	public UISprite skillBaseB;
	public UILabel skillInfoB;

	public UISprite iconA;
	public UILabel unlockLevelA;
	public UILabel attackInfoA;
	public UISprite skillBaseA;
	public UILabel skillInfoA;

	public UISprite iconS;
	public UILabel unlockLevelS;
	public UILabel attackInfoS;
	public UISprite skillBaseS;
	public UILabel skillInfoS;

	public CharacterChangeNameDialog changeNameDialog;

	public override void SetValue(PartyDialogModel model)
	{
		// Only the main hero offers the rename button.
		changeNameBtn.gameObject.SetActive(model.isMainHero);
		icon.spriteName = model.iconSpriteName;
		__name.text = model.name;
		level.text = model.level;
		grade.text = model.grade;
		attack.text = model.attack;
		skillIcon.spriteName = model.skillIcon;
		skill_name.text = model.skillName;
		info.text = model.info;
		discription.text = model.discription;

		// A locked tier gets a dark grey tint (0.3 per channel) and shows its unlock-level label.
		// An unlocked tier is drawn untinted with that label hidden. Rows C, B, A and S repeat
		// this pattern.
		iconD.color = !model.isUnlockedD ? new UnityEngine.Color(0.3f, 0.3f, 0.3f) : UnityEngine.Color.white;
		unlockLevelD.text = model.unlockLevelD;
		unlockLevelD.gameObject.SetActive(!model.isUnlockedD);
		attackInfoD.text = model.upAttackD;
		skillBaseD.spriteName = model.upSkillIconNameD;
		skillInfoD.text = model.upSkillD;

		iconC.color = !model.isUnlockedC ? new UnityEngine.Color(0.3f, 0.3f, 0.3f) : UnityEngine.Color.white;
		unlockLevelC.text = model.unlockLevelC;
		unlockLevelC.gameObject.SetActive(!model.isUnlockedC);
		attackInfoC.text = model.upAttackC;
		skillBaseC.spriteName = model.upSkillIconNameC;
		skillInfoC.text = model.upSkillC;

		iconB.color = !model.isUnlockedB ? new UnityEngine.Color(0.3f, 0.3f, 0.3f) : UnityEngine.Color.white;
		unlockLevelB.text = model.unlockLevelB;
		unlockLevelB.gameObject.SetActive(!model.isUnlockedB);
		attackInfoB.text = model.upAttackB;
		skillBaseB.spriteName = model.upSkillIconNameB;
		skillInfoB.text = model.upSkillB;

		iconA.color = !model.isUnlockedA ? new UnityEngine.Color(0.3f, 0.3f, 0.3f) : UnityEngine.Color.white;
		unlockLevelA.text = model.unlockLevelA;
		unlockLevelA.gameObject.SetActive(!model.isUnlockedA);
		attackInfoA.text = model.upAttackA;
		skillBaseA.spriteName = model.upSkillIconNameA;
		skillInfoA.text = model.upSkillA;

		iconS.color = !model.isUnlockedS ? new UnityEngine.Color(0.3f, 0.3f, 0.3f) : UnityEngine.Color.white;
		unlockLevelS.text = model.unlockLevelS;
		unlockLevelS.gameObject.SetActive(!model.isUnlockedS);
		attackInfoS.text = model.upAttackS;
		skillBaseS.spriteName = model.upSkillIconNameS;
		skillInfoS.text = model.upSkillS;
	}

	Subject<string> changeName;

	/// <summary>
	/// The subject is created on the first call and bound by AddTo to this GameObject, so it is
	/// disposed when the dialog is destroyed.
	/// </summary>
	public override IObservable<string> ObserveChangeName()
	{
		return changeName ?? (changeName = new Subject<string>().AddTo(gameObject));
	}

	Subject<Unit> closeClick;

	public override IObservable<Unit> ObserveCloseClick()
	{
		return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
	}

	public void OnChangeNameClick()
	{
		changeNameDialog.SetName(__name.text);
		changeNameDialog.gameObject.SetActive(true);
	}

	public void OnNameChanged()
	{
		var label = changeNameDialog.nameLabel;
		// Null or empty input leaves the name unchanged, but the editor is still closed below.
		if (label != null && label.text != null && label.text.Length > 0)
		{
			// An event goes out only if ObserveChangeName was called first. Subscribers get the
			// text with line feeds removed, while the header label takes it as it stands.
			if (changeName != null)
			{
				changeName.OnNext(NormalizeName(label.text));
			}
			__name.text = label.text;
		}

		changeNameDialog.OnClosed();
		changeNameDialog.gameObject.SetActive(false);
	}

	public void OnCloseClick()
	{
		// If nobody has asked to observe, the click does nothing, not even play the sound.
		if (closeClick != null)
		{
			closeClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}

	static string NormalizeName(string s)
	{
		// Only line feeds are removed, so a carriage return in the text stays.
		return s.Replace("\n", string.Empty);
	}

	/// <summary>
	/// Runs after the frame's updates, so a line feed typed this frame is gone before drawing:
	/// "Ab", line feed, "cd" shows as "Abcd".
	/// </summary>
	void LateUpdate()
	{
		var label = changeNameDialog.nameLabel;
		label.text = NormalizeName(label.text);
	}
}
