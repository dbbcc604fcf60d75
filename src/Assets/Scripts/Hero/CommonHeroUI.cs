/*
 * Drives one hero's look on the field: legacy Animation clips, particle effects, sounds, its
 * health bar and a bobbing sprite, all set off by view method calls. Timed effects and state
 * animations share the stateDisposable slot, so each new one disposes the previous and runs its
 * Finally cleanup, such as stopping particles or returning to idle; stateDisposable2 and
 * attackDisposable hold work kept apart from it. PlaySeriallyAsync chains clips or particle
 * systems so each starts only after the previous step completes. jobType picks sounds and special
 * branches. Awake must run before any method that uses the slots, since it creates them.
 */
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;

public class CommonHeroUI : HeroView
{
    public int renderQueue;

    public HeroJobType jobType = HeroJobType.Monk;

    public string idleAnimation;

    public string attackAnimation;

    public string damageAnimation;

    public string killedAnimation;

    public string deadAnimation;

	public string skillAnimation;

    public Animation animation;
    public GameObject healthBar;

	public GameObject mainMonkSkillEffect;

	public MainHeroSkill mainHeroSkill;

    public ParticleSystem hp;

    public ParticleSystem damageEffect;

    public ParticleSystem reviveRing;

    public ParticleSystem finEffect;

    public ParticleSystem newCharEffect;

    public ParticleSystem upLevel;

    public ParticleSystem upGrade;

    public ParticleSystem beginSkill;

    public ParticleSystem chSkill;

    public ParticleSystem buffSkill;

    private SerialDisposable stateDisposable;

    private SerialDisposable stateDisposable2;

    public AttackEffectView attackEffect;

    public UISprite pearMonster;

    private Subject<Unit> attackHit;

    /// <summary>
    /// Disposed by hand in OnDestroy, since unlike the slots it isn't tied to the game object.
    /// </summary>
    private IDisposable attackDisposable;

    /// <summary>
    /// Starts hidden until Show, and ties the renderQueue change on the model's renderers to this
    /// object's lifetime. attackEffect is looked up from children here, replacing any inspector
    /// value.
    /// </summary>
    void Awake()
    {
        this.stateDisposable = new SerialDisposable().AddTo(this.gameObject);
        this.stateDisposable2 = new SerialDisposable().AddTo(this.gameObject);

        gameObject.SetActive(false);
        healthBar.SetActive(false);
        this.animation.GetComponents<Renderer>().SetRenderQueue(this.renderQueue, true)
            .AddTo(this.gameObject);
        
        this.attackEffect = GetComponentInChildren<AttackEffectView>();
    }

    void OnDestroy()
    {
        if (this.attackDisposable != null)
        {
            this.attackDisposable.Dispose();
        }
    }

    public override void Show()
    {
        gameObject.SetActive(true);
        healthBar.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
        healthBar.SetActive(false);
    }

    // 勇者加入
    public override void PlayAddHeroEffect()
    {
        // Clearing the slot first runs the previous timer's Finally before Play, so an older
        // Finally that stops this same ring can't cut the new one short.
        this.stateDisposable.Disposable = null;
        if (this.reviveRing)
        {
            this.reviveRing.Play();
        }
        // Finally runs when the 1-second timer completes, or earlier if a later call takes the
        // slot.
        this.stateDisposable.Disposable = Observable.Timer(TimeSpan.FromSeconds(1))
            .Finally(() =>
            {
                if (this.reviveRing)
                {
                    this.reviveRing.Stop();
                }
            })
            .Subscribe();

        this.stateDisposable2.Disposable = null;
        if (this.newCharEffect)
        {
            this.newCharEffect.Play();
        }
        this.stateDisposable2.Disposable = Observable.Timer(TimeSpan.FromSeconds(1))
            .Finally(() =>
            {
                if (this.newCharEffect)
                {
                    this.newCharEffect.Stop();
                }
            })
            .Subscribe();
    }

    
    // モンク(メイン)、魔法使い、僧侶、アーチャー以外の攻撃
    public override void Attack(float timeScale)
    {
		if (this.attackAnimation != null && this.attackAnimation.Length > 0)
		{
            // 一つ前の予約を解除する
            if (this.attackDisposable != null)
            {
                this.attackDisposable.Dispose();
            }
            AnimationState animationState = this.animation[this.attackAnimation];
            // Clip speed scales with timeScale: 1 gives 15x, 0.5 gives 7.5x.
            animationState.speed = 15f * timeScale;

            this.attackDisposable = this.PlaySeriallyAsync(
				new string[]
			    {
				    this.attackAnimation,
				    this.idleAnimation
			    }).Subscribe();
		}
		this.attackEffect.PlayAttackEffect(timeScale);

        if (this.jobType == HeroJobType.Main)
        {
            // Random.Range on ints excludes the upper bound, giving 0 or 1, so each tap sound has
            // an even chance.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                SE.Play("se_tap_a");
            }
            else
            {
                SE.Play("se_tap_b");
            }
        }
        else if (this.jobType == HeroJobType.Mage || this.jobType == HeroJobType.Healer)
        {
            // SE
        }
    }
    
    // damegeだとfinstが当たらなくなる（win1からwin5へ戻らなず、win4に戻ってしまう）ため
    // メイン以外はdead,killedに変更始めた
    public override void OnTakeDamage()
    {
        // Nulling first disposes the current state work, running its Finally (OnRevive's return to
        // idle, for one) before the damage clip starts.
        this.stateDisposable.Disposable = null;
        this.stateDisposable.Disposable = this.PlaySeriallyAsync(
			new string[]
		    {
				this.damageAnimation,
				this.idleAnimation
		    }).Subscribe();
        if (this.damageEffect != null)
        {
            this.damageEffect.Play();
        }
        SE.Play("kick-low1");
    }

    public override void OnDie(bool screenEffect)
    {
        // The main hero keeps its current animation on death; other jobs play the killed clip,
        // then the dead clip.
        if (this.jobType != HeroJobType.Main)
        {
            this.stateDisposable.Disposable = null;
            this.stateDisposable.Disposable = this.PlaySeriallyAsync(
                new string[]
                {
                    this.killedAnimation,
                    this.deadAnimation
                }).Subscribe();
        }

		if (screenEffect)
		{
			var effect = FindObjectOfType<ScreenEffect>();
			if (effect != null) effect.PlayHeroDeadEffect();
		}

		var titleSplashObject = GameObject.FindGameObjectWithTag("splash"); // Title splash
        // The sound needs no object tagged splash and more than 2 seconds since the scene loaded;
        // a death at 1.5 seconds stays silent.
        if (titleSplashObject==null && UnityEngine.Time.timeSinceLevelLoad > 2.0f) // 起動開始2秒後 or ゲーム起動後
        {
            SE.Play("kick-low1"); // only when battling
        }
    }

    public override void OnCure()
    {
        // Healing particles show only while some clip other than the dead and killed ones is
        // playing; with no clip playing nothing happens.
        if (!this.animation.IsPlaying(this.deadAnimation)
            && !this.animation.IsPlaying(this.killedAnimation)
            && this.animation.isPlaying)
        {
            if (this.hp)
            {
                this.hp.Play();
            }
            this.stateDisposable.Disposable = Observable.Timer(TimeSpan.FromSeconds(5))
                .Finally(() =>
                {
                    if (this.hp)
                    {
                        this.hp.Stop();
                    }
                })
                .Subscribe();
        }
    }

	public void OnFin()
	{
	}

    public override void OnRevive()
    {
        this.stateDisposable.Disposable = null;
        if (this.reviveRing)
        {
            this.reviveRing.Play();
        }
        this.stateDisposable.Disposable = Observable.Timer(TimeSpan.FromSeconds(1))
            .Finally(() =>
            {
                if (this.reviveRing)
                {
                    this.reviveRing.Stop();
                }
                // Idle is resumed inside Finally, so it happens both after the 1-second ring and
                // when a later state call cuts it short.
                this.animation.Play(this.idleAnimation);
            }).Subscribe();

        SE.Play("se_heal");
    }
    
    public override void OnHighSpeed()
    {
        if (this.finEffect)
        {
            this.finEffect.Play();
        }
    }

    public void OnEndFinSkill()
    {
        if (this.finEffect)
        {
            this.finEffect.Stop();
        }
    }

    // 回復(Healer)、召喚(Archer)の発動
    public override void OnSkillActivated()
    {
        // Healer and Archer get only their skill sound here, no particles.
        if (this.jobType == HeroJobType.Healer || this.jobType == HeroJobType.Archer)
        {
            this.PlaySe();
            return;
        }

        // 通常
        if (this.beginSkill != null && this.chSkill)
        {
			// chSkill starts once beginSkill's step completes; this chain isn't held in a slot, so
			// later calls don't cancel it.
			this.PlaySeriallyAsync(this.beginSkill, this.chSkill).Subscribe();

            // The 3-second timer starts now, not when chSkill begins: if beginSkill lasts 1
            // second, chSkill runs about 2 seconds before Finally stops it.
            this.stateDisposable.Disposable = Observable.Timer(TimeSpan.FromSeconds(3))
                .Finally(() =>
                {
                    if (this.chSkill)
                    {
                        this.chSkill.Stop();
                    }
                })
                .Subscribe();
        }
        else if (this.jobType == HeroJobType.Main)
        {
			this.mainHeroSkill.Play ();
        }
        else if (this.beginSkill != null)
        {
            this.beginSkill.Play();
        }
        this.PlaySe();
    }

    // 生贄(Mage)、六連撃(Axeman)、汎用バフ(Monk)
    private void PlaySe()
    {
        if (this.jobType == HeroJobType.Main)
        {
            SE.Play("se_player_skill");
        }
        else if (this.jobType == HeroJobType.Mage)
        {
            SE.Play("se_sylvia_skill");
        }
        else if (this.jobType == HeroJobType.Axeman)
        {
            SE.Play("se_yosef_skill");
        }
        else if (this.jobType == HeroJobType.Archer)
        {
            SE.Play("se_fin_skill");
        }
        else if (this.jobType == HeroJobType.Healer)
        {
            SE.Play("se_marie_skill");
        }
        else if (this.jobType == HeroJobType.Monk)
        {
            SE.Play("se_gen_skill");
        }
        else if (this.jobType == HeroJobType.Thief)
        {
            SE.Play("se_yaito_skill");
        }
    }

    public override void OnLevelUp()
    {
        if (this.upLevel != null)
        {
            this.upLevel.Play();
        }
    }

    public override void OnGradeUp()
    {
        if (this.upGrade != null)
        {
            this.upGrade.Play();
        }
    }

    public override void SetHealth(float normalizedHealth)
    {
		// Expects a HeroHpUI on healthBar and passes the value through unchanged.
		this.healthBar.GetComponent<HeroHpUI>().SetHp(normalizedHealth);
    }
    
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, filling in the
    /// Animation on this object.
    /// </summary>
    void Reset()
    {
        this.animation = GetComponent<Animation>();
    }

    public override void ShowPear(string spriteName)
    {
        // MakePixelPerfect runs after the sprite change so the size fits the new sprite; the loop
        // started here ends on its own once HidePear deactivates it.
        this.pearMonster.spriteName = spriteName;

        this.pearMonster.transform.parent.gameObject.SetActive(true);
        this.pearMonster.MakePixelPerfect();
        StartCoroutine(this.Move());
    }

    IEnumerator Move()
    {
        // Squashes y scale in alternating dips, a shallow one below 0.95 then a deep one below
        // 0.9, each rising back above 1. Speed is deltaTime / t with t drawn once from 8 to 12; at
        // t = 10 y moves 0.1 per second, so a shallow dip lasts about 1 second and a deep one
        // about 2.
        Vector3 ls = this.pearMonster.transform.localScale;
        bool isToSmall = true;
        bool first = true;
        float t = UnityEngine.Random.Range(8f, 12f);
        for (; ; )
        {
            if (first)
            {
                if (isToSmall)
                {
                    ls.y -= (Time.deltaTime / t);
                    if (ls.y < 0.95f) isToSmall = false;
                }
                else
                {
                    ls.y += (Time.deltaTime / t);
                    if (ls.y > 1f)
                    {
                        isToSmall = true;
                        first = false;
                    }
                }
            }
            else
            {
                if (isToSmall)
                {
                    ls.y -= (Time.deltaTime / t);
                    if (ls.y < 0.9f) isToSmall = false;
                }
                else
                {
                    ls.y += (Time.deltaTime / t);
                    if (ls.y > 1f)
                    {
                        isToSmall = true;
                        first = true;
                    }
                }
            }

            this.pearMonster.transform.localScale = ls;
            if (!this.pearMonster.gameObject.activeInHierarchy)
            {
                yield break;
            }
            yield return null;
        }
    }

    public override void HidePear()
    {
        this.pearMonster.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// 指定のアニメーション配列を再生し、指定のアニメーション配列の再生終了を通知する
    /// </summary>
    private IObservable<Unit> PlaySeriallyAsync(params string[] anims)
    {
        // Defer makes Rewind and Play run only when Concat subscribes to a step, which it does
        // after the previous step completes; building the sequence alone starts nothing.
        return anims.Select(a => Observable.Defer(() =>
            {
                // 再生前に進行状態が0秒地点からスタートするようにBalance
                this.animation.Rewind(a);
                this.animation.Play(a);
                // Per-frame IsPlaying values go to TakeOne with the predicate !x; this step's
                // completion is what moves the chain on.
                return  this.animation.ObserveEveryValueChanged(x => x.IsPlaying(a)).TakeOne(x => !x);
            })).Concat().AsUnitObservable();
    }

    private IObservable<Unit> PlaySeriallyAsync(params ParticleSystem[] particleSystems)
    {
        return
            particleSystems.Select(ps => Observable.Defer(() =>
            {
                ps.Play();

                return ps.ObserveEveryValueChanged(x => x.isPlaying).TakeOne(x => !x);
            }))
             .Concat().AsUnitObservable();
    }

    public void OnClickHero()
    {
        // Pairs this hero's job only when the scene has a PairBg whose own game object is active.
        var pairBg = FindObjectOfType<PairBg>();
        if (pairBg != null && pairBg.gameObject.activeSelf)
        {
            pairBg.PairHero(this.jobType);
        }
    }

    public override IObservable<Unit> ObserveAttackHit()
    {
        // Created on first call and disposed with the game object; OnAttackHit calls before that
        // are dropped.
        return this.attackHit ?? (this.attackHit = new Subject<Unit>().AddTo(this.gameObject));
    }

    public void OnAttackHit()
    {
        if (this.attackHit != null)
        {
            this.attackHit.OnNext(Unit.Default);
        }
    }

    public void PlayPrestigeEffect()
    {
        this.animation.Play("reborn");
    }
}
