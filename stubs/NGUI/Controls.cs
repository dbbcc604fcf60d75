// Stand-in for NGUI's containers and controls (UIGrid, UIScrollView, UIButton, UIInput): they hold their state; UIGrid lays out.
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

/// <summary>Lays its children out in cells, line by line, in child order (local positions; line 0 at the top).</summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    /// <summary>Extra space between the rows (this project's addition to NGUI's grid).</summary>
    public float marginY;
    /// <summary>Cells per line; 0 puts them all on one line.</summary>
    public int maxPerLine;
    public bool hideInactive = true;

    void Start() { Reposition(); }

    public void Reposition()
    {
        int i = 0;
        for (int c = 0; c < transform.childCount; c++)
        {
            var child = transform.GetChild(c);
            if (!child.gameObject || (hideInactive && !child.gameObject.activeSelf)) continue;
            int line = maxPerLine > 0 ? i / maxPerLine : 0, slot = maxPerLine > 0 ? i % maxPerLine : i;
            int column = arrangement == Arrangement.Horizontal ? slot : line, row = arrangement == Arrangement.Horizontal ? line : slot;
            child.localPosition = new Vector3(column * cellWidth, -row * (cellHeight + marginY), child.localPosition.z);
            i++;
        }
    }
}

/// <summary>Nothing is dragged here, so it never moves by itself.</summary>
public class UIScrollView : MonoBehaviour
{
    public Vector3 currentMomentum { get; set; }
    public void ResetPosition() { currentMomentum = Vector3.zero; }
}

public class UIButtonColor : UIWidgetContainer { }
public class UIButton : UIButtonColor { }

/// <summary>A text field: setting the value also shows it on its label (by default the UILabel on the same object).</summary>
public class UIInput : MonoBehaviour
{
    public UILabel label;
    [SerializeField] string text = "";

    public string value
    {
        get { return text; }
        set
        {
            text = value ?? "";
            var target = label ? label : GetComponent<UILabel>();
            if (target) target.text = text;
        }
    }
}
