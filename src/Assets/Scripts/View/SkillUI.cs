/*
 * Skill button view for one hero job. It shows the available, in-use or cooldown state with a gray
 * fill and time text, and applies the job's effect when the skill starts and ends. Archer and
 * Healer effects reach every CommonHeroUI under the object tagged heroes, and Monk toggles an
 * effect on the object tagged main_hero. For Thief, Update turns each tap outside the UI layer
 * into coin particles at the tap point until the skill ends. Clicks are forwarded through a lazily
 * created subject only while the skill is enabled, and the same stream serves the tutorial button
 * interface.
 */
using System;
using UnityEngine;
using UniRx;

public class SkillUI : SkillView, ITutorialButton
{
	/// <summary>
	/// Mask for layer 5, Unity's default UI layer; IsTapUi raycasts only against it.
	/// </summary>
	const int UI_MASK = 1 << 5;

	public ParticleSystem[] skills;
	public HeroJobType jobType;

	public UISprite gray;
	public UISprite disable;
	public UISprite useIndicator;
	public UISprite waitIndicator;
	public UILabel time;

	public ParticleSystem ThiefParticlePrefab;

	/// <summary>
	/// Set at skill start and cleared at skill end, for Thief only; Update reads it to decide
	/// whether taps throw coins.
	/// </summary>
	bool isThiefSkillActive = false;
	/// <summary>
	/// Set by SetEnabled; both OnAvailable and OnClick check it.
	/// </summary>
	bool enable;
	Subject<SkillUI> click;

	IObservable<Unit> ITutorialButton.ObserveClick()
	{
		return ObserveClick().AsUnitObservable();
	}

	public override void SetUnlocked (bool value)
	{
		this.gameObject.SetActive (value);
	}

	public override void OnAvailable()
	{
		// While disabled, the full gray look set by SetEnabled stays; otherwise only the use
		// indicator remains visible.
		if (enable) {
			gray.gameObject.SetActive (false);
			disable.gameObject.SetActive (false);
			useIndicator.gameObject.SetActive (true);
			waitIndicator.gameObject.SetActive (false);
			time.gameObject.SetActive (false);
		}
	}

	public override void OnBeginSkill()
	{
		// スキル発動中の演出の再生
		foreach (ParticleSystem p in skills) {
			p.Play ();
		}

        // 主人公固有スキルの場合
        if (jobType == HeroJobType.Monk) {
			MonkSkillVisible (true);
		}
        // 弓兵か神官スキルの場合
        else if (jobType == HeroJobType.Archer || jobType == HeroJobType.Healer) {
            // 冒険者を全て取得
			GameObject party = GameObject.FindGameObjectWithTag ("heroes");
			CommonHeroUI[] herolist = party.GetComponentsInChildren<CommonHeroUI> ();
			foreach (CommonHeroUI h in herolist) {
				if (jobType == HeroJobType.Archer) {
                    // 弓兵スキル発動時に高速アニメーションにする
					h.OnHighSpeed ();
				} else if (jobType == HeroJobType.Healer) {
                    // 回復スキル発動
					h.OnCure ();
				}
			}
		}
        // 泥棒スキルの場合
        else if (jobType == HeroJobType.Thief) {
            // もう一度タップするとコインを投げる為、有効化
			isThiefSkillActive = true;
		}
	}

	public override void OnEndSkill()
	{
		if (jobType != HeroJobType.Main) {
                        // メインのみ通常時からパーティクル再生されている為、
                        // 消す必要は無いが念の為全てのスキルのパーティクルを消す
			foreach (ParticleSystem p in skills) {
                p.Clear();
                p.Stop();
			}
		}

		if (jobType == HeroJobType.Monk) {
			MonkSkillVisible (false);
		}

		if (jobType == HeroJobType.Thief) {
			isThiefSkillActive = false;
		}

		if (jobType == HeroJobType.Archer) {
			GameObject party = GameObject.FindGameObjectWithTag ("heroes");
			CommonHeroUI[] herolist = party.GetComponentsInChildren<CommonHeroUI> ();
			foreach (CommonHeroUI h in herolist) {
                // 弓兵スキル終了時に高速アニメーションをやめる
				h.OnEndFinSkill ();
			}
		}
	}

	private void MonkSkillVisible(bool v)
	{
		// Does nothing when no object has the main_hero tag or when its effect field is unset.
		GameObject mainHero = GameObject.FindGameObjectWithTag ("main_hero");
		if (mainHero) {
			CommonHeroUI mui = mainHero.GetComponent<CommonHeroUI> ();
			if (mui.mainMonkSkillEffect != null) {
				mui.mainMonkSkillEffect.SetActive (v);
			}
		}
	}

	public override void SetUseTimeLeft (float p, string timeStr)
	{
		// p becomes the gray sprite's fill amount, a fraction from 0 to 1.
		ActiveIndicator (true);

		this.gray.fillAmount = p;
		this.time.text = timeStr;
	}

	public override void SetWaitTimeLeft (float p, string timeStr)
	{
		ActiveIndicator (false);

		this.gray.fillAmount = p;
		this.time.text = timeStr;
	}

	private void ActiveIndicator(bool isUse)
	{
		if (isUse) {
			// Switches objects only while the gray sprite is hidden, that is, when coming from the
			// available state.
			if (!gray.gameObject.activeInHierarchy) {
				useIndicator.gameObject.SetActive (true);
				waitIndicator.gameObject.SetActive (false);
				time.gameObject.SetActive (true);
				gray.gameObject.SetActive (true);
				disable.gameObject.SetActive (true);
			}
		} else {
			// Switches objects only while the wait indicator is hidden.
			if (!waitIndicator.gameObject.activeInHierarchy) {
				waitIndicator.gameObject.SetActive (true);
				useIndicator.gameObject.SetActive (false);
				time.gameObject.SetActive (true);
				gray.gameObject.SetActive (true);
				disable.gameObject.SetActive (true);
			}
		}
	}

	private void Update()
	{
		if ( isThiefSkillActive && jobType == HeroJobType.Thief) {
			var tapPos = GetTapPosition();

			if (tapPos.HasValue) {
                // コインを投げる
				SE.Play ("se_coin_drop");
				// Spawns the particles at the tap point converted from screen to world space,
				// using this object's rotation.
				Instantiate (ThiefParticlePrefab, Camera.main.ScreenToWorldPoint (tapPos.Value), transform.rotation);
			}
		}
	}

	//--------------------------------
	// GetTapPosition
	// スキル発動後にタップした場所の座標を返す。UI上に存在する場合はnull。
	//--------------------------------
	private Vector3? GetTapPosition()
	{
		// Uses the mouse in the editor and touches on device; only the first touch that began this
		// frame counts, and if it hits UI the method returns null even when later touches began
		// outside UI.
		if (Application.isEditor) {
			if (Input.GetMouseButtonDown (0)) {
				if (IsTapUi (Input.mousePosition)) {
					return null;
				}
				return Input.mousePosition;
			}
		} else {
			foreach (var t in Input.touches) {
				if (t.phase == TouchPhase.Began) {
					if (IsTapUi (t.position)) {
						return null;
					}
					return t.position;
				}
			}
		}
		return null;
	}

	//--------------------------------
	// IsTapUi
	// TransformがUIのもので構成されているか(1000ピクセル先のUI_MASKの一点スキャン)
	//--------------------------------
	bool IsTapUi(Vector2 pos)
	{
		// タッチ位置をレイキャスト
		Ray ray = Camera.main.ScreenPointToRay (pos);
		RaycastHit hit;

		// The ray is limited to 1000 units and to the UI layer mask.
		if (!Physics.Raycast (ray, out hit, 1000, UI_MASK)) {
			return false;
		}
		return true;
	}

	public override void SetEnabled(bool enable)
	{
		this.enable = enable;
		if (!enable) {
			// Disabling shows the in-use overlay fully gray with an empty time text.
			SetUseTimeLeft (1f, string.Empty);
		}
	}

	public override IObservable<SkillUI> ObserveClick ()
	{
		return click ?? (click = new Subject<SkillUI> ().AddTo (gameObject));
	}

	public void OnClick ()
	{
		if (enable && click != null) {
			// This is the same component as this object, sent as the click payload.
			SkillUI obj = GetComponent<SkillUI> ();
			click.OnNext (obj);
			SE.Play ("se_skill");
		}
	}
}
