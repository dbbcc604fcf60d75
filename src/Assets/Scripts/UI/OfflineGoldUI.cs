/*
 * Offline-gold button that spawns coin pieces and reports each one collected. Show and Hide toggle
 * only the collider and sprites and never deactivate the GameObject, so Update keeps spinning the
 * effects and counting time down. Added pieces are tracked in dropGolds until GetCoin or Discard
 * removes and destroys them.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class OfflineGoldUI : OfflineGoldView, ITutorialButton {
    public UISprite effect_1;

    public UISprite effect_2;

    public OfflineGold offlineGoldPrefab;

    private const float interval = 0.1f;
    private float time;

    List<OfflineGold> dropGolds = new List<OfflineGold>();

    Subject<Unit> click;
    Subject<Coin> received;

    public override void Show() {
        this.GetComponent<Collider>().enabled = true;
        this.GetComponent<UISprite>().enabled = true;
        effect_1.enabled = true;
        effect_2.enabled = true;
    }
    public override void Hide() {
        this.GetComponent<Collider>().enabled = false;
        this.GetComponent<UISprite>().enabled = false;
        effect_1.enabled = false;
        effect_2.enabled = false;

    }

    public override void Add(Coin coin) {
        var g = Instantiate(offlineGoldPrefab);
        g.transform.SetParent(transform, false);
        g.transform.localPosition = Vector3.zero;

        g.SetCoin(coin);

        dropGolds.Add(g);
    }

    public override void Discard(object key) {
        foreach (var g in dropGolds) {
            // key is typed as object, so == compares references. The break is needed because
            // removing from dropGolds inside foreach would make the next step of the loop throw.
            if (g.GetCoin() == key) {
                dropGolds.Remove(g);
                Destroy(g.gameObject);
                break;
            }
        }
    }

    public override IObservable<Unit> ObserveClick() {
        return click ?? (click = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Coin> ObserveReceived() {
        return received ?? (received = new Subject<Coin>().AddTo(gameObject));
    }

    public void OnClick() {
        if (click != null) {
            click.OnNext(Unit.Default);
            SE.Play("se_resume_gold");
        }
    }

    public void GetCoin(OfflineGold coin) {
        if (received != null) {
            received.OnNext(coin.GetCoin());
            // time counts down in Update, so the coin sound plays at most once per 0.1 s; ten
            // coins in one frame give one sound. The piece is removed and destroyed even when
            // nothing observes received.
            if (time < 0) {
                time = interval;
                SE.Play("se_coin", 0.5f);
            }
        }
        dropGolds.Remove(coin);
        Destroy(coin.gameObject);
    }

    void Update() {
        effect_1.transform.Rotate(Vector3.forward * 360 * Time.deltaTime);
        effect_2.transform.Rotate(Vector3.forward * 360 * Time.deltaTime);

        time -= Time.deltaTime;
    }
}
