/*
 * Plays the treasure-box opening sequence of the gacha dialog and then shows its result. Setters
 * called through WeaponGachaUI choose the box sprites, the result panel, texts, rarity badges and
 * whether the gacha button may be used. Awake starts timers that read those choices only when they
 * fire, so SetTreasureBoxType and SetResultType must run within three and four seconds of
 * creation. At three seconds the box opens with a flash, at four the result and bottom buttons
 * replace the box, and looping effects then run until the object is destroyed.
 */
using NguiTriggers;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class WeaponGachaUIInstance : MonoBehaviour
{
    public GameObject treasureBox;
    public UISprite lightSprite;
    public UISprite white;
    public GameObject resultWeapon;
    public UILabel weaponName;
    public UITexture weaponTexture;
    public GameObject resultRunes;
    public UISprite runesLight;
    public UITexture runesWeaponTexture;
    public UILabel runes;
    public GameObject bottomButtons;
    public Transform halo;
    public UILabel diamonds;
    public GameObject okButton;
    public GameObject gachaButton;
    public UILabel gachaCost;
    public GameObject weaponRarity2;
    public GameObject weaponRarity3;
    public GameObject weaponRarity4;
    public GameObject runesRarity2;
    public GameObject runesRarity3;
    public GameObject runesRarity4;

    /// <summary>
    /// Sprite name applied when the box opens at the three-second mark; SetTreasureBoxType fills
    /// it.
    /// </summary>
    string openTreasureBox = string.Empty;
    bool gachaButtonEnabled;
    /// <summary>
    /// Panel revealed at the four-second mark; it stays null for a result type other than Weapon or
    /// Runes, and then no panel is shown.
    /// </summary>
    GameObject resultObject;

    IObservable<Unit> okClick;
    IObservable<Unit> gachaClick;
    /// <summary>
    /// Texture shown on both weapon textures; this component destroys it when it is replaced and in
    /// OnDestroy.
    /// </summary>
    Texture2D lastWeaponTexture;

    public void SetTreasureBoxType(WeaponGachaView.TreasureBoxType value)
    {
        switch (value)
        {
            case WeaponGachaView.TreasureBoxType.Red:
                treasureBox.GetComponent<UISprite>().spriteName = "gacha_box_rarity_2";
                // Only the open sprite name is stored here; the three-second timer applies it.
                openTreasureBox = "gacha_box_rarity_2_open";
                break;
            case WeaponGachaView.TreasureBoxType.Purple:
                treasureBox.GetComponent<UISprite>().spriteName = "gacha_box_rarity_3";
                openTreasureBox = "gacha_box_rarity_3_open";
                break;
            case WeaponGachaView.TreasureBoxType.Gold:
                treasureBox.GetComponent<UISprite>().spriteName = "gacha_box_rarity_4";
                openTreasureBox = "gacha_box_rarity_4_open";
                break;
        }
    }

    public void SetResultType(WeaponGachaView.ResultType value)
    {
        switch (value)
        {
            case WeaponGachaView.ResultType.Weapon:
                resultObject = resultWeapon;
                break;
            case WeaponGachaView.ResultType.Runes:
                resultObject = resultRunes;
                break;
            default:
                resultObject = null;
                break;
        }
    }

    public void SetCost(string text)
    {
        gachaCost.text = text;
    }

    public void SetWeaponName(string text)
    {
        weaponName.text = text;
    }

    public void SetWeaponSpriteName(string value)
    {
        if (lastWeaponTexture)
        {
            // The previous texture is destroyed before the new one is taken, so a replaced texture
            // is not left behind.
            Destroy(lastWeaponTexture);
        }

        var texture = WeaponDownloader.GetTexture(value);

        // The same texture backs both the weapon panel and the runes panel, whichever one is
        // revealed.
        weaponTexture.mainTexture = texture;
        runesWeaponTexture.mainTexture = texture;

        lastWeaponTexture = texture;
    }

    public void SetWeaponRarity(WeaponGachaView.WeaponRarity rarity)
    {
        // Each panel has three badges and exactly one per panel is turned on; a value other than
        // Two, Three or Four leaves all badges as they were.
        switch (rarity)
        {
            case WeaponGachaView.WeaponRarity.Two:
                weaponRarity2.SetActive(true);
                weaponRarity3.SetActive(false);
                weaponRarity4.SetActive(false);

                runesRarity2.SetActive(true);
                runesRarity3.SetActive(false);
                runesRarity4.SetActive(false);
                break;
            case WeaponGachaView.WeaponRarity.Three:
                weaponRarity2.SetActive(false);
                weaponRarity3.SetActive(true);
                weaponRarity4.SetActive(false);

                runesRarity2.SetActive(false);
                runesRarity3.SetActive(true);
                runesRarity4.SetActive(false);
                break;
            case WeaponGachaView.WeaponRarity.Four:
                weaponRarity2.SetActive(false);
                weaponRarity3.SetActive(false);
                weaponRarity4.SetActive(true);

                runesRarity2.SetActive(false);
                runesRarity3.SetActive(false);
                runesRarity4.SetActive(true);
                break;
        }
    }

    public void SetRunes(string text)
    {
        runes.text = text;
    }

    public void SetDiamonds(string text)
    {
        diamonds.text = text;
    }

    public void SetGachaButtonEnabled(bool value)
    {
        // This only tints the sprite and stores the flag; the collider follows the flag when
        // OnBottomButtonsShown runs.
        if (value)
        {
            gachaButton.GetComponent<UISprite>().color = Color.white;
            gachaButtonEnabled = true;
        }
        else
        {
            gachaButton.GetComponent<UISprite>().color = Color.grey;
            gachaButtonEnabled = false;
        }
    }

    public IObservable<Unit> ObserveOkClick()
    {
        // The stream is created once and shared, so every caller gets the same cached stream of
        // the button's clicks.
        return okClick ?? (okClick = okButton.OnClickAsObservable().Share());
    }

    public IObservable<Unit> ObserveGachaClick()
    {
        return gachaClick ?? (gachaClick = gachaButton.OnClickAsObservable().Share());
    }

    public void OnBottomButtonsShown()
    {
        okButton.GetComponent<Collider>().enabled = true;
        // The gacha button can be seen but not clicked when disabled; a later change of the flag
        // tints the button without touching its collider.
        gachaButton.GetComponent<Collider>().enabled = gachaButtonEnabled;
    }

    void Awake()
    {
        // At three seconds the box sprite switches to its open variant, and the white flash sprite
        // and its tweeners are enabled.
        Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ =>
        {
            treasureBox.GetComponent<UISprite>().spriteName = openTreasureBox;
            SE.Play("se_treasure_open");
            white.enabled = true;
            foreach (var c in white.GetComponents<UITweener>())
            {
                c.enabled = true;
            }
        }).AddTo(gameObject);

        // Shared so that one four-second timer drives the reveal and all effects below; the Where
        // checks subscribe later than the reveal, so they run after the result panel has been
        // activated.
        var timer = Observable.Timer(TimeSpan.FromSeconds(4)).Share();

        timer.Subscribe(_ =>
        {
            treasureBox.SetActive(false);
            if (resultObject) resultObject.SetActive(true);
            SE.Play("se_gacha_02");

            // The buttons are activated at alpha 0, so they are invisible until something raises
            // their alpha.
            bottomButtons.GetComponent<UIWidget>().alpha = 0;
            bottomButtons.SetActive(true);
        }).AddTo(gameObject);

        // Until the timer fires, the light sprite pulses with alpha = |sin(πt/2)|·0.75, which
        // repeats every two seconds; for example t = 1 gives 0.75 and t = 2 gives 0.
        this.UpdateAsObservable().TakeUntil(timer).Select(_ => Mathf.Abs(Mathf.Sin(Mathf.PI / 2 * Time.time))*0.75f).SubscribeWithState(lightSprite, (x, sprite) => sprite.alpha = x).AddTo(gameObject);

        // If the weapon panel was revealed, the halo rotates by -45 degrees per second around z on
        // every frame from then on.
        timer.Where(_ => resultWeapon.activeInHierarchy).ContinueWith(_ => this.UpdateAsObservable())
            .SubscribeWithState(halo, (_, t) => t.Rotate(0, 0, -45 * Time.deltaTime))
            .AddTo(gameObject);

        // If the runes panel was revealed, its light pulses instead, over the full range 0 to 1
        // with the same two-second period.
        timer.Where(_ => resultRunes.activeInHierarchy).ContinueWith( _ => this.UpdateAsObservable().Select(__ => Mathf.Abs(Mathf.Sin(Mathf.PI / 2 * Time.time)) ))
            .SubscribeWithState(runesLight, (x, sprite) => sprite.alpha = x)
            .AddTo(gameObject);
    }

    void Start()
    {
        SE.Play("se_gacha_01");
    }

    void OnDestroy()
    {
        if (lastWeaponTexture)
        {
            // Releases the last texture, which no later SetWeaponSpriteName call will replace.
            Destroy(lastWeaponTexture);
        }
    }
}
