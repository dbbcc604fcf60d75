// Stand-in for NGUI's widgets (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel): they hold their state, nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint { public int absolute; }

    [NonSerialized] public AnchorPoint topAnchor = new AnchorPoint();
    public abstract float alpha { get; set; }
    /// <summary>Anchors only hold their values here: there is no screen to anchor to.</summary>
    public void ResetAnchors() { }
    public void UpdateAnchors() { }
}

/// <summary>A rectangle of width x height centred on its transform (pivot Center).</summary>
public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width = 100;
    public int height = 100;

    public override float alpha { get { return color.a; } set { color.a = Mathf.Clamp01(value); } }
    public void SetDimensions(int w, int h) { width = w; height = h; }
    /// <summary>Places the widget over the rectangle (x, y, w, h) of its parent's space.</summary>
    public void SetScreenRect(int left, int bottom, int w, int h)
    {
        SetDimensions(w, h);
        transform.localPosition = new Vector3(left + w / 2f, bottom + h / 2f, transform.localPosition.z);
    }
    /// <summary>No art, so no pixel size to snap to: the widget keeps its dimensions.</summary>
    public virtual void MakePixelPerfect() { }
    /// <summary>Bounds in the widget's own space.</summary>
    public Bounds CalculateBounds() { return new Bounds(Vector3.zero, new Vector3(width, height, 0f)); }
    /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            var s = transform.lossyScale;
            var p = transform.position;
            float x = width * s.x / 2f, y = height * s.y / 2f;
            return new[] { p + new Vector3(-x, -y), p + new Vector3(-x, y), p + new Vector3(x, y), p + new Vector3(x, -y) };
        }
    }
}

public abstract class UIBasicSprite : UIWidget
{
    [SerializeField] float fill = 1f;
    public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
}

public class UISpriteData { public string name; public int width, height; }

public class UISprite : UIBasicSprite
{
    public string spriteName;
    /// <summary>There is no atlas: the sprite's data is its name at the widget's current size.</summary>
    public UISpriteData GetAtlasSprite() { return new UISpriteData { name = spriteName, width = width, height = height }; }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture texture;
    public Texture mainTexture { get { return texture; } set { texture = value; } }
}

public static class NGUIText
{
    public enum Alignment { Automatic, Center, Right }
}

public class UILabel : UIWidget
{
    public string text = "";
    public int fontSize = 16;
    public NGUIText.Alignment alignment;
}

public class UIPanel : UIRect
{
    [SerializeField] float panelAlpha = 1f;
    public int depth;
    public override float alpha { get { return panelAlpha; } set { panelAlpha = Mathf.Clamp01(value); } }
}
