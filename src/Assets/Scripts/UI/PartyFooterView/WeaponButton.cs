/*
 * Footer button whose OnClick goes through the public Click method, so a tap and a call from code
 * pass the same enabled and subscriber checks. Pressing plays the footer sound and toggles the
 * light without checking buttonEnabled. The tinted sprite is a public field rather than being
 * fetched in Awake.
 */
using System;
using UniRx;
using UnityEngine;

public class WeaponButton : FooterView
{
    public UISprite sprite;
    public GameObject newSprite;
    public GameObject light;

    Subject<Unit> clickSubject;

    bool buttonEnabled = true;

    public override void SetNewFlag(bool value)
    {
        newSprite.SetActive(value);
    }

    public override void SetEnable(bool value)
    {
        buttonEnabled = value;
        // A disabled button is tinted grey and its clicks are dropped in Click.
        sprite.color = value ? Color.white : Color.grey;
    }

    public override IObservable<Unit> ObserveClick()
    {
        return clickSubject ?? (clickSubject = new Subject<Unit>().AddTo(gameObject));
    }

    public void Click()
    {
        if(buttonEnabled)
        {
            if(clickSubject != null)
            {
                clickSubject.OnNext(Unit.Default);
            }
        }
    }

    void OnClick()
    {
        Click();
    }

	void OnPress(bool pressed)
	{
        if(pressed) {
            SE.Play("se_footer_button");
            light.SetActive(true);
        } else {
            light.SetActive(false);
        }
	}
}
