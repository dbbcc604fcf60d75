/*
 * Spawns a DropGold per drop and keeps them in a list so they can be collected or discarded by
 * key; picked-up drops are reported through the received subject. The time field counts down in
 * Update and is shared by Add and GetGolds, so spawn and pickup sounds play at most about once per
 * 0.1 s.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class GoldDropUI : GoldDropView 
{
    const float dropInterval = 0.1f;
    const float interval = 0.1f;

    public Vector2 dropPos;
    List<DropGold> dropGolds = new List<DropGold>();
    public DropGold dropGoldPrefab;
    Subject<Drop> received;

    float time = 0;

    public override void Add(Drop drop) 
    {
        Add(drop, dropPos, false);
    }

    public override void AddFromFairyBox(Drop drop, bool isVideo) {
        GameObject box = GameObject.Find("Box");
        // The Box object's world position is converted into this object's local space so the coin
        // starts where the box is; isVideo selects the resume sound.
        var pos = (Vector2)this.transform.InverseTransformPoint(box.transform.position);
        Add(drop, pos, isVideo);
    }

    void Add(global::GoldDropView.Drop drop, Vector2 dropPos, bool isResume) {
        DropGold dropGold = Instantiate(dropGoldPrefab);
        // Local position is set before parenting, and SetParent with false keeps local values, so
        // dropPos ends up relative to this object.
        dropGold.transform.localPosition = dropPos;
        dropGold.transform.SetParent(transform, false);
        dropGold.SetDrop(drop);
        dropGolds.Add(dropGold);

        // A sound plays only once the countdown has dropped below zero; because time starts at 0,
        // the first sound can play only after the first Update.
        if(time < 0f)
        {
            time = dropInterval;
            if(isResume) {
                SE.Play("se_resume_gold");
            } else {
                SE.Play("se_coin_drop");
            }
        }
    }

    public override void Collect(object key)
    {
        foreach(var dropGold in dropGolds)
        {
            // Both keys are typed object, so == compares references.
            if(dropGold.GetDropKey() == key)
            {
                dropGold.OnClick();
            }
        }
    }

    public override void Discard(object key)
    {
        foreach(var dropGold in dropGolds)
        {
            if(dropGold.GetDropKey() == key)
            {
                dropGolds.Remove(dropGold);
                if(dropGold)
                {
                    Destroy(dropGold.gameObject);
                }
                // Leaving right after Remove keeps the foreach from stepping on through the list
                // it has just changed.
                break;
            }
        }
    }

    public override IObservable<Drop> ObserveReceived() 
    {
        return received ?? (received = new Subject<Drop>().AddTo(gameObject));
    }

    public void GetGolds(DropGold drop)
    {
        if(received != null)
        {
            received.OnNext(drop.GetDrop());
        }

        dropGolds.Remove(drop);

        Destroy(drop.gameObject);

        if(time < 0f)
        {
            time = interval;
            SE.Play("se_coin", 0.5f);
        }
    }

    void Update()
    {
        time -= Time.deltaTime;
    }

}
