/*
 * Shows egg drops as prefab instances placed at dropPos under this transform and tracks them in a
 * list. GetEgg reports the collected drop's data to any subscriber of ObserveReceived, then
 * removes and destroys the egg and plays the pickup sound on every call. Discard removes the first
 * egg with a matching key without reporting it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;

public class EggDropUI : EggDropView {

    public override void Add(EggDropView.Drop drop) {
        var obj = Instantiate(dropEggPrefab);
        obj.transform.localPosition = dropPos;
        obj.transform.SetParent(transform, false);
        obj.SetDrop(drop);
        dropEggs.Add(obj);
        SE.Play("se_egg_drop");
    }

    public override void Collect(object key) {
        foreach (DropEgg drop in dropEggs) {
            if (drop.GetDropKey() == key) {
                drop.OnClick();
            }
        }
    }

    public override void Discard(object key) {
        foreach (DropEgg drop in dropEggs) {
            if (drop.GetDropKey() == key) {
                // Leaving the loop right after Remove keeps the foreach from going on over the
                // changed list.
                dropEggs.Remove(drop);
                Destroy(drop.gameObject);
                break;
            }
        }
    }

    Subject<EggDropView.Drop> received;

    public override IObservable<EggDropView.Drop> ObserveReceived() {
        return received ?? (received = new Subject<EggDropView.Drop>().AddTo(gameObject));
    }

    public Vector2 dropPos;
    List<DropEgg> dropEggs = new List<DropEgg>();
    public DropEgg dropEggPrefab;

    public void GetEgg(DropEgg drop) {
        if (received != null) {
            // Only emits if ObserveReceived was called before; otherwise the drop data goes
            // nowhere.
            received.OnNext(drop.GetDrop());
        }

        dropEggs.Remove(drop);
        Destroy(drop.gameObject);

        SE.Play("se_egg_get");
    }
}
