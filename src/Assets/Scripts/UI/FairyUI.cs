/*
 * Keeps one fairy instance under this object. Show spawns it from the prefab, and if a fairy
 * already exists it destroys and replaces that one after a two-second delay. The Hide methods
 * forward to the fairy when one exists. Taps on the fairy and box openings are reported through
 * subjects that are created on the first Observe call.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

public class FairyUI : FairyView {

    Subject<Unit> click;
    Subject<Unit> openBox;
    public FairyController fairyPrefab;
    FairyController obj = null;

    public override void Show() {
        // When a fairy is already present, the old one stays for 2 s before it is destroyed and
        // replaced; otherwise the new one appears with no delay.
        if(obj != null) {
            StartCoroutine(WaitForInstantiateFairy(2.0f));
        } else {
            StartCoroutine(WaitForInstantiateFairy(0f));
        }
    }

    IEnumerator WaitForInstantiateFairy(float wait) {
        yield return new WaitForSeconds(wait);

        if(obj != null) {
            Destroy(obj.gameObject);
        }
        obj = Instantiate(fairyPrefab);
        obj.transform.SetParent(transform, false);
    }

    public override void Hide() {
        // Unity's bool check on an object is false both for null and for a destroyed object.
        if(obj) {
            obj.Hide();
        }
    }

    public override void HideFairy() {
        if(obj) {
            obj.HideFairy();
        }
    }

    public override void HideTreasureBox() {
        if(obj) {
            obj.HideTreasureBox();
        }
    }

    public override IObservable<Unit> ObserveClick() {
        return click ?? (click = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveOpenBox() {
        return openBox ?? (openBox = new Subject<Unit>().AddTo(gameObject));
    }

    public void OnFairyClicked() {
        if(click != null) {
            click.OnNext(Unit.Default);
        }
    }

    public void OnBoxOpend() {
        if(openBox != null) {
            openBox.OnNext(Unit.Default);
        }
    }

}
