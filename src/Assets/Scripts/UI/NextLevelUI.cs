/*
 * Sets the area background and plays the transition between areas. SetBg applies the textures,
 * area name and header thumbnail at once and clears the overlay. ChangeBg shows the front panel
 * and runs ShowChangeLevelWhite. During a prestige that coroutine swaps the textures with no
 * animation and no label change. Otherwise it fades a white overlay in, swaps the textures behind
 * it, and slides three banner pieces in with the area label. While they are shown it clears the
 * MonsterLoader cache and unloads unused assets, then slides the banner out and fades the white
 * away.
 */
using UnityEngine;

public class NextLevelUI : NextLevelView {
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("NextLevelUI");

    public GameObject frontPanel;

    public UITexture bgTexture;

    public UITexture groundTexture;

    public UILabel areaLabel;

    public UISprite white;

    public UIBasicSprite top;
    public UIBasicSprite center;
    public UIBasicSprite bottom;

    public MonsterLoader monsterLoader;

    public override void SetBg(string resouceNameBg, string resouceNameGround, string resouceNamethumb, string areaName) {
        areaLabel.text = areaName;
        bgTexture.mainTexture = (Texture2D)Resources.Load(resouceNameBg);
        groundTexture.mainTexture = (Texture2D)Resources.Load(resouceNameGround);

        var header = GameObject.FindWithTag("header");
        if (header) {
            var h = header.GetComponent<HeaderUI>();
            h.SetThumb(resouceNamethumb);
        }
        // Clears any leftover overlay and hides the front panel that a transition stopped halfway
        // could leave visible.
        white.alpha = 0;
        frontPanel.SetActive(false);
    }

    public override void ChangeBg(string resouceNameBg, string resouceNameGround, string resouceNamethumb, string areaName) {
        frontPanel.SetActive(true);
        ChangeLevel(resouceNameBg, resouceNameGround, resouceNamethumb, areaName);
    }

    public void ChangeLevel(string resouceNameBg, string resouceNameGround, string resouceNamethumb, string areaName)  {
        StartCoroutine(ShowChangeLevelWhite(resouceNameBg, resouceNameGround, resouceNamethumb, areaName));
    }

    System.Collections.IEnumerator ShowChangeLevelWhite(string resouceNameBg, string resouceNameGround, string resouceNamethumb, string areaName) {

        var screen = (ScreenEffect)GameObject.FindObjectOfType(typeof(ScreenEffect));
        var prestige = (PrestigeResultUI)GameObject.FindObjectOfType(typeof(PrestigeResultUI));
        // A prestige is detected either by ScreenEffect or by a PrestigeResultUI being present;
        // either one skips the whole animation.
        if (screen.IsPrestge() || prestige != null) {
            frontPanel.SetActive(false);
            var header = GameObject.FindWithTag("header");
            if (header) {
                var h = header.GetComponent<HeaderUI>();
                h.SetThumb(resouceNamethumb);
            }
            bgTexture.mainTexture = (Texture2D)Resources.Load(resouceNameBg);
            groundTexture.mainTexture = (Texture2D)Resources.Load(resouceNameGround);
        } else {
            areaLabel.text = areaName;

            var whiteAlpha = white.alpha;
            // From alpha 0 at 2 per second, the overlay reaches 0.75 in about 0.375 s. The
            // textures are swapped only once it covers the screen.
            while (whiteAlpha < 0.75f) {
                whiteAlpha += Time.deltaTime * 2;
                white.alpha = whiteAlpha;
                yield return null;
            }
            var header = GameObject.FindWithTag("header");
            if (header) {
                var h = header.GetComponent<HeaderUI>();
                h.SetThumb(resouceNamethumb);
            }
            bgTexture.mainTexture = (Texture2D)Resources.Load(resouceNameBg);
            groundTexture.mainTexture = (Texture2D)Resources.Load(resouceNameGround);

            yield return new WaitForSeconds(0.25f);

            // The pieces start off screen on opposite sides, center at +1000 and top and bottom at
            // −1000. At 2500 units per second they reach 0 in 0.4 s and are clamped there, while
            // the label fades in over 0.5 s.
            var c = center.transform.localPosition;
            var t = top.transform.localPosition;
            var b = bottom.transform.localPosition;
            c.x = 1000;
            t.x = -1000;
            b.x = -1000;
            center.transform.localPosition = c;
            top.transform.localPosition = t;
            bottom.transform.localPosition = b;

            float speed = 2500;

            areaLabel.alpha = 0;
            while (areaLabel.alpha < 1) {
                areaLabel.alpha += Time.deltaTime * 2;
                c.x -= speed * Time.deltaTime;
                if (c.x < 0) {
                    c.x = 0;
                }
                t.x += speed * Time.deltaTime;
                if (t.x > 0) {
                    t.x = 0;
                }
                b.x += speed * Time.deltaTime;
                if (b.x > 0) {
                    b.x = 0;
                }
                center.transform.localPosition = c;
                top.transform.localPosition = t;
                bottom.transform.localPosition = b;

                yield return null;
            }


            // The monster cache is cleared just before Resources.UnloadUnusedAssets, which can
            // release only assets nothing still refers to.
            var startTime = Time.time;
            if (monsterLoader != null) monsterLoader.ClearCache();
            yield return Resources.UnloadUnusedAssets();
            var elapsed = Time.time - startTime;
            logger.LogFormatLazy("unused assets unloaded, elapsed={0}", elapsed);

            // Keeps the banner up for at least 0.5 s: if unloading took 0.2 s, it waits 0.3 s
            // more.
            if (elapsed < 0.5f) {
                yield return new WaitForSeconds(0.5f - elapsed);
            }

            // Slides out at double speed with no clamp. Over the 0.5 s label fade-out each piece
            // moves about 2500 units, well off screen.
            while (areaLabel.alpha > 0) {
                areaLabel.alpha -= Time.deltaTime * 2;
                c.x += speed * 2 * Time.deltaTime;
                t.x -= speed * 2 * Time.deltaTime;
                b.x -= speed * 2 * Time.deltaTime;
                center.transform.localPosition = c;
                top.transform.localPosition = t;
                bottom.transform.localPosition = b;
                yield return null;

            }

            yield return new WaitForSeconds(0.25f);

            // Fades from the level the fade-in stopped at; the alpha is then set to exactly 0
            // because the last step can undershoot.
            while (whiteAlpha > 0) {
                whiteAlpha -= Time.deltaTime * 2;
                white.alpha = whiteAlpha;
                yield return null;
            }
            white.alpha = 0;
            frontPanel.SetActive(false);
        }
    }
}
