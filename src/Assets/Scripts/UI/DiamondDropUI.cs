/*
 * Shows collectable diamonds as prefab instances under this transform, tracks them in a list, and
 * reports each collected drop's data through a lazily created subject. Diamonds come in through
 * Add or AddFromFairyBox. They leave either through the click path that ends in GetDiamond or
 * through Discard, which removes one without reporting it. GetDiamond also rate-limits the pickup
 * sound and tells the header when no diamonds are left.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

public class DiamondDropUI : DiamondDropView {

    public override void AddFromFairyBox(DiamondDropView.Drop drop) {
        GameObject fairyBoxObject = GameObject.Find("Box");
        // Converts the world position of the object named Box into this transform's local space,
        // so the diamond spawns on top of it.
        AddDiamond(drop, transform.InverseTransformPoint(fairyBoxObject.transform.position));
    }

    public override void Add(DiamondDropView.Drop drop) {
        AddDiamond(drop, dropPos);
    }

    private void AddDiamond(DiamondDropView.Drop drop, Vector2 dropPos) {
        var obj = Instantiate(dropDiamondPrefab);
        // The local position is set before parenting with worldPositionStays false, so it is kept
        // as a position relative to this transform.
        obj.transform.localPosition = dropPos;
        obj.transform.SetParent(transform, false);
        obj.SetDrop(drop);
        dropDiamonds.Add(obj);
        SE.Play("se_coin_drop");
    }

    public override void Collect(object key) {
        foreach (DropDiamond drop in dropDiamonds) {
            if (drop.GetDropKey() == key) {
                drop.OnClick();
            }
        }
    }

    public override void Discard(object key) {
        foreach (DropDiamond drop in dropDiamonds) {
            if (drop.GetDropKey() == key) {
                dropDiamonds.Remove(drop);
                Destroy(drop.gameObject);
                // Only the first match is removed, and leaving the loop here stops the foreach
                // from continuing over the list it just changed.
                break;
            }
        }
    }

    Subject<DiamondDropView.Drop> received;

    public override IObservable<DiamondDropView.Drop> ObserveReceived() {
        // The subject is created on first request and disposed with this GameObject; until then
        // GetDiamond reports nothing.
        return received ?? (received = new Subject<DiamondDropView.Drop>().AddTo(gameObject));
    }

    public Vector2 dropPos;
    List<DropDiamond> dropDiamonds = new List<DropDiamond>();
    public DropDiamond dropDiamondPrefab;

    const float interval = 0.1f;
    float time = 0f;

    public void GetDiamond(DropDiamond drop) {
        if (received != null) {
            received.OnNext(drop.GetDrop());
        }

        dropDiamonds.Remove(drop);
        Destroy(drop.gameObject);

        // time falls by the frame time in Update and must be below zero to play the sound, which
        // resets it to 0.1, so diamonds collected within 0.1 s give one sound.
        if (time < 0) {
            time = interval;
            SE.Play("se_coin", 0.5f);
        }

        if (dropDiamonds.Count == 0) {
            HeaderUI header = GameObject.FindObjectOfType<HeaderUI>();
            if (header != null) {
                header.CloseDiamond();
            }
        }
    }

    void Update() {
        time -= Time.deltaTime;
    }
}
