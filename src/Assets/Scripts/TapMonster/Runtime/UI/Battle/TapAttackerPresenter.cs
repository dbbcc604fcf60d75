/*
 * Turns screen taps into attacks and shows their feedback. Each frame, Update asks GetTapPosition
 * for a new tap that is not over the UI layer. For each such tap it calls TapAttacker.OnTap and
 * plays a jittered tap particle there. OnLoaded subscribes to the attacker's attack events and to
 * EnryuzanAttackEvent messages, and spawns a damage label under damageParent for each one. Update
 * does nothing until OnLoaded has stored the attacker.
 */
using System;
using UniRx;
using UnityEngine;

public class TapAttackerPresenter : GameModelPresenterBase {
  /// <summary>
  /// Layer mask with only bit 5 set, so the raycast in IsTapUi hits colliders on layer 5 alone.
  /// </summary>
  private const int UI_MASK = 1 << 5;

  public GameObject damagePrefab;
  public ParticleSystem tapEffect;
  public Transform earthquakeTarget;
  public Transform damageParent;

  private TapAttacker tapAttacker;

  protected override IDisposable OnLoaded(GameModel model) {
    this.tapAttacker = model.TapAttacker;
    var disposable1 = this.tapAttacker.ObserveAttack().Subscribe(e => {
      // During a tap sprint the label shows a tap count instead of damage, one higher than
      // TapCount: a count of 4 displays "5TAP".
      if (model.BattleTarget.TargetType.Value == BattleTargetType.TapSprint) {
        var damage = Instantiate(this.damagePrefab);
        damage.transform.SetParent(this.damageParent, false);
        damage.GetComponentInChildren<UILabel>().text = string.Format("{0}TAP", model.TapSprint.TapCount.Value + 1);
      } else if (e.IsCriticalHit) {
        this.earthquakeTarget.GetComponent<Earthquaker>()
            .Play(TimeSpan.FromSeconds(0.15), new Vector2(2.5f, 2.5f), 10);
        SE.Play("se_tap_critical", 0.5f);
        var damage = Instantiate(this.damagePrefab);
        damage.transform.SetParent(this.damageParent, false);
        // Critical hits shake the target, play a sound and enlarge the label 1.75 times; the
        // Enryuzan label below is enlarged 3 times.
        damage.transform.localScale *= 1.75f;
        damage.GetComponentInChildren<UILabel>().text = NumberFormatter.ToString(e.Damage);
      } else {
        var damage = Instantiate(this.damagePrefab);
        damage.transform.SetParent(this.damageParent, false);
        damage.GetComponentInChildren<UILabel>().text = NumberFormatter.ToString(e.Damage);
      }
    });

    var disposable2 = MessageBroker.Default.Receive<EnryuzanAttackEvent>().Subscribe(e => {
      var damage = Instantiate(this.damagePrefab);
      damage.transform.SetParent(this.damageParent, false);
      damage.transform.localScale *= 3;
      damage.GetComponentInChildren<UILabel>().text = NumberFormatter.ToString(e.Damage);
    });

    return StableCompositeDisposable.Create(disposable1, disposable2);
  }

  void Update() {
    if (this.tapAttacker == null) {
      return;
    }

    var tapPos = GetTapPosition();
    if (tapPos != null) {
      tapAttacker.OnTap();

      // A random offset of up to 30 units on x and y is added after the effect is placed at the
      // tap, so bursts scatter around it.
      this.tapEffect.transform.position = Camera.main.ScreenToWorldPoint(tapPos.Value);
      this.tapEffect.transform.localPosition += new Vector3(
          UnityEngine.Random.Range(-30f, 30f),
          UnityEngine.Random.Range(-30f, 30f),
          0);
      this.tapEffect.Play();
    }
  }

  private UnityEngine.Vector3? GetTapPosition() {
    if (Application.isEditor) {
      if (Input.GetMouseButtonDown(0)) {
        if (this.IsTapUi(Input.mousePosition)) {
          return null;
        } else {
          return Input.mousePosition;
        }
      } else {
        return null;
      }
    } else {
      // The first touch that began this frame decides: if it lies over the UI, no tap is reported,
      // even when another new touch does not.
      foreach (Touch touch in Input.touches) {
        if (touch.phase == TouchPhase.Began) {
          if (this.IsTapUi(touch.position)) {
            return null;
          } else {
            return touch.position;
          }
        }
      }

      return null;
    }
  }

  private bool IsTapUi(Vector2 pos) {
    var ray = Camera.main.ScreenPointToRay(pos);
    RaycastHit hit;
    return Physics.Raycast(ray, out hit, 1000, UI_MASK);
  }
}
