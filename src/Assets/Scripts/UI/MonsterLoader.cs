/*
 * Shows one enemy at a time from a prefab and animates it in. Show plays a boss effect for the
 * boss types and destroys any previous instance. It then takes the prefab from an AssetCache, or
 * loads it at once if it is missing, and instantiates it under this transform. The ToLarge
 * coroutine then grows it from zero to enemySize. Attack and Damage are forwarded to the
 * instance's EnemyUI, and Death removes it with a particle effect and a kill sound. Preload
 * fetches the prefab in the background so a later Show finds it cached, and ClearCache empties the
 * cache.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;


public class MonsterLoader : EnemyView {
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("MonsterLoader");

    public BossEffect bossEffect;

    public ParticleSystem effect;

    public UISprite attackEffect;

    EnemyType enemyType;

    /// <summary>
    /// The single enemy instance on screen, replaced by each Show; after Destroy it compares equal
    /// to null, which the coroutines and Death check for.
    /// </summary>
    EnemyUI obj;

    AssetCache assetCache;

    void Awake() {
        // AddTo ties the cache's disposal to this GameObject, so Awake must run before Show,
        // Preload or ClearCache use it.
        assetCache = new AssetCache().AddTo(gameObject);
    }

    public override void Show(string prefabName, EnemyType enemyType, float enemySize, bool noSound = false) {
        this.enemyType = enemyType;
        if (this.enemyType == EnemyType.Boss) {
            bossEffect.Play(true);
        } else if (this.enemyType == EnemyType.MediumBoss) {
            bossEffect.Play(false);
        }

        if (obj != null) {
            Destroy(obj.gameObject);
        }
        var asset = assetCache.Get(prefabName);
        // A cache miss here loads the prefab synchronously on this frame; calling Preload earlier
        // and waiting on it avoids that.
        if (!asset) {
            logger.LogFormatLazy("fetch immediate, prefab={0}", prefabName);
            asset = assetCache.FetchImmediate(prefabName, typeof(GameObject));
        }
        var instance = Instantiate((GameObject)asset);
        instance.transform.localScale = Vector3.one * enemySize;
        instance.transform.SetParent(transform, false);
        this.obj = instance.GetComponent<EnemyUI>();
        // The instance starts at scale zero so ToLarge grows it from nothing; this overwrites the
        // enemySize scale set just above.
        this.obj.transform.localScale = Vector3.zero;
        // The earlier growth coroutine reads the obj field, which now points at the new instance,
        // so without this stop two coroutines would scale the same object.
        StopAllCoroutines();
        StartCoroutine(ToLarge(enemySize));
        if (!noSound) {
            if (enemyType == EnemyType.MediumBoss || enemyType == EnemyType.Boss) {
                SE.Play("se_monster_appear");
            } else {
                SE.Play("se_monster");
            }
        }
        attackEffect.gameObject.SetActive(false);
    }

    IEnumerator ToLarge(float to) {
        var scaleSpeed = 3f;
        // With a start of 0, d equals to, so each frame adds to × deltaTime × 3. For to = 1.5 at
        // 60 fps that is about 0.075 per frame, so it takes about 20 frames, a third of a second.
        var d = to - obj.transform.localScale.x;
        var s = obj.transform.localScale.x;
        while (s < to) {
            if (obj != null) {
                s += d * Time.deltaTime * scaleSpeed;
                SetLocalScale(obj.transform, s);
            } else {
                break;
            }
            yield return null;
        }
        // The last step usually overshoots, so the scale is snapped to exactly the target.
        if (obj != null) {
            SetLocalScale(obj.transform, to);
        }
    }
    IEnumerator ToSmall(float to)  {
        var scaleSpeed = 5f;
        // d is negative here, so s shrinks toward to at speed 5, and the instance is destroyed
        // once it gets there.
        var d = to - obj.transform.localScale.x;
        var s = obj.transform.localScale.x;
        while (s > to) {
            if (obj != null) {
                s += d * Time.deltaTime * scaleSpeed;
                SetLocalScale(obj.transform, s);
            } else {
                break;
            }
            yield return null;
        }
        if (obj != null) {
            Destroy(obj.gameObject);
        }
    }

    void SetLocalScale(Transform t, float s) {
        var scale = t.localScale;
        scale.x = s;
        scale.y = s;
        scale.z = s;
        t.localScale = scale;
    }

    public override void Attack() {
        if (obj != null) {
            obj.Attack();
        }
    }

    public override void Damage() {
        if (obj != null) {
            obj.Damage();
        }
    }

    public override void Death() {
        // Everything sits inside this guard, so a second Death with no instance plays neither the
        // effect nor a sound.
        if (obj != null) {
            effect.Play();
            StopAllCoroutines();
            if (obj != null) {
                Destroy(obj.gameObject);
            }
            // Only Normal enemies get the monster kill sound; every other type gets the boss one.
            if (enemyType == EnemyType.Normal) {
                SE.Play("se_monster_kill");
            } else {
                SE.Play("se_boss_kill");
            }
        }
    }

    public void PlayAttackEffect() {
    }

    /// <summary>
    /// Blinks the attack effect three times, 0.05 s on and 0.05 s off, about 0.3 s in all, and
    /// leaves it hidden.
    /// </summary>
    IEnumerator PlayEffect() {
        var interval = 0.05f;
        for (int i = 0; i < 3; i++) {
            attackEffect.gameObject.SetActive(true);
            yield return new WaitForSeconds(interval);
            attackEffect.gameObject.SetActive(false);
            yield return new WaitForSeconds(interval);
        }
        attackEffect.gameObject.SetActive(false);
    }

    public override IObservable<Unit> Preload(string prefabName) {
        // An already cached prefab yields a completed observable, so callers can wait on either
        // case the same way.
        if (assetCache.Get(prefabName)) {
            return Observable.Return(Unit.Default);
        }

        logger.LogFormatLazy("preload, prefab={0}", prefabName);
        return assetCache.Fetch(prefabName, typeof(GameObject));
    }

    public void ClearCache() {
        assetCache.Clear();
    }
}
