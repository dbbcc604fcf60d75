/*
 * Drives an enemy's Animation component: Damage plays a hit clip and switches to an idle clip once
 * it stops, while Attack hands off to a MonsterLoader in a parent object. Awake must run first,
 * because it fetches the Animation and creates the SerialDisposable that Damage uses.
 */
using UniRx;
using UnityEngine;

public class EnemyUI : EnemyView 
{

    public Animation enemyAnimation;

    public string idleAnimationName;

    public string damageAnimationName;

    SerialDisposable attackDisposable;

    void Awake()
    {
        enemyAnimation = GetComponent<Animation>();
        // Tying the SerialDisposable to the GameObject disposes any pending return-to-idle
        // subscription when the enemy is destroyed.
        attackDisposable = new SerialDisposable().AddTo(gameObject);
        gameObject.tag = "monster";
    }

    public override void Attack() 
    {
        // With no MonsterLoader among the parents, an attack shows nothing.
        var loader = GetComponentInParent<MonsterLoader>();
        if(loader != null)
        {
            loader.PlayAttackEffect();
        }
    }

    public override void Damage() 
    {
        enemyAnimation.Rewind();
        enemyAnimation.Play(string.IsNullOrEmpty(damageAnimationName) ? "Damage" : damageAnimationName);
        // Clearing first disposes the wait left by an earlier hit, so a rapid second hit cannot
        // switch to idle while the new damage clip is still playing.
        attackDisposable.Disposable = null;
        attackDisposable.Disposable = 
            enemyAnimation.ObserveEveryValueChanged(x => x.IsPlaying(string.IsNullOrEmpty(damageAnimationName) ? "Damage" : damageAnimationName))
                          .TakeOne(x => !x)
                          .Subscribe(_ => {
                              enemyAnimation.Play(string.IsNullOrEmpty(idleAnimationName) ? "Idel" : idleAnimationName);
                          });
    }

    public override void Death() 
    {

    }

    public override IObservable<Unit> Preload(string prefabName) 
    {
        throw new System.NotSupportedException();
    }

}
