/*
 * Models an item lying on the field. OnClick starts a one-second collection; during it, Update
 * moves the item along a Bezier curve toward the object tagged GoalTag, if one is found, and then
 * calls Arrive. In Arrive each subclass hands itself to its drop UI component found in a parent.
 * The payload is set with SetDrop, and GetDropKey returns its key, or null when no payload is set.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// フィールドに落ちたアイテム（タップか回収で1秒飛んでから、ドロップUIに受け取りを渡す）
/// </summary>
public abstract class DropItem<TDrop> : MonoBehaviour where TDrop : class {
    TDrop drop;
    bool collecting;
    float t;
    Bezier bezier;

    protected virtual string GoalTag { get { return null; } }

    protected abstract void Arrive();

    public void SetDrop(TDrop drop) {
        this.drop = drop;
    }

    public TDrop GetDrop() {
        return drop;
    }

    public abstract object GetDropKey();

    public void OnClick() {
        // Repeated taps do nothing while the item is flying.
        if (collecting) return;
        collecting = true;
        var goal = GoalTag == null ? null : GameObject.FindGameObjectWithTag(GoalTag);
        if (goal != null) {
            bezier = new Bezier(transform.position, Random.insideUnitSphere * 0.5f, goal.transform.position + Random.insideUnitSphere * 0.5f, goal.transform.position);
        }
    }

    void Update() {
        if (!collecting) return;
        // With no goal (GoalTag null or no tagged object) the item stays where it is, yet Arrive
        // still follows after a second.
        if (bezier != null) {
            transform.position = bezier.GetPointAtTime(t);
        }
        t += Time.deltaTime;
        // t counts seconds since collection began, so the flight ends on the first frame after one
        // second.
        if (t > 1) {
            collecting = false;
            Arrive();
        }
    }
}

public class DropGold : DropItem<GoldDropView.Drop> {
    protected override string GoalTag { get { return "header_coin"; } }
    public override object GetDropKey() { return GetDrop() == null ? null : GetDrop().key; }
    protected override void Arrive() { GetComponentInParent<GoldDropUI>().GetGolds(this); }
}

public class DropEgg : DropItem<EggDropView.Drop> {
    public override object GetDropKey() { return GetDrop() == null ? null : GetDrop().key; }
    protected override void Arrive() { GetComponentInParent<EggDropUI>().GetEgg(this); }
}

public class DropDiamond : DropItem<DiamondDropView.Drop> {
    public override object GetDropKey() { return GetDrop() == null ? null : GetDrop().key; }
    protected override void Arrive() { GetComponentInParent<DiamondDropUI>().GetDiamond(this); }
}
