/*
 * Shows a toast made of an icon and a message: SetText recentres the pair, ShowToast fades the
 * panel in from transparent, and Hide fades it out.
 */
using System.Collections;
using UnityEngine;
using UniRx;

public class FairyToastUI : FairyToastView 
{
    public UIPanel panel;

    public UISprite icon;

    public UILabel message;

    void Awake () 
    {
        panel.alpha = 0f;
	}

    public override void ShowToast() 
    {
        panel.alpha = 0f;
        StartCoroutine(ShowPanel());
    }

    public override void SetSpriteName(string spriteName) 
    {
        icon.spriteName = spriteName;
    }

    public override void SetText(string text) 
    {
        message.text = text;
        Resize();
    }

    /// <summary>
    /// Centres icon and text as one row with a 20-unit gap. With iconW 40 and messageW 100, the
    /// icon x is -(70 - 20) = -50 and the message x is -50 + 20 + 50 + 20 = 40, so the icon's right
    /// edge is at -30 and the text's left edge at -10.
    /// </summary>
    void Resize() 
    {
        var iconW = icon.width;
        var messageW = message.width;

        var iconPos = icon.transform.localPosition;

        iconPos.x = -((iconW + messageW) / 2 - iconW / 2);
        icon.transform.localPosition = iconPos;

        var messagePos = message.transform.localPosition;
        messagePos.x = iconPos.x + iconW / 2 + messageW / 2 + 20f;
        message.transform.localPosition = messagePos;
    }

    IEnumerator ShowPanel() {
        var speed = 5f;
        var alpha = panel.alpha;
        // At speed 5 the fade-in takes about 0.2 s; the last step can overshoot 1, so alpha is
        // clamped after the loop.
        while(alpha < 1f) {
            alpha += Time.deltaTime * speed;
            panel.alpha = alpha;

            yield return null;
        }

        alpha = 1f;
        panel.alpha = alpha;
    }

    public override void Hide() 
    {
        StartCoroutine(HidePanel());
    }

    IEnumerator HidePanel() {
        // At speed 2 the fade-out takes about half a second from full opacity, and alpha is then
        // clamped to exactly 0.
        var speed = 2f;
        var alpha = panel.alpha;
        while(alpha > 0f) {
            alpha -= Time.deltaTime * speed;
            panel.alpha = alpha;

            yield return null;
        }

        alpha = 0f;
        panel.alpha = alpha;
    }

}
