/*
 * Footer button that lights while pressed and, when enabled, forwards clicks through a subject
 * created on the first ObserveClick call. Awake tags it "party_btn" so it can be found by tag. The
 * public Click method lets code raise the same event as a tap. The press sound plays on every
 * press, enabled or not.
 */
using System;
using UniRx;
using UnityEngine;

public class PartyButton: FooterView
{
    public UISprite newBar;

    public GameObject light;
    
    private UISprite self;

    Subject<Unit> clickSubject;

    bool enableButton = true;

    void Awake() {
        self = GetComponent<UISprite>();
        gameObject.tag = "party_btn";
    }

    public override void SetNewFlag(bool isNew)
    {
        newBar.gameObject.SetActive(isNew);
    }
    
    public override void SetEnable(bool enable)
    {
        enableButton = enable;

        // Relies on self, which Awake fetches; a disabled button is tinted grey, and Click,
        // OnClick and the light all ignore input.
        self.color = enable ? Color.white : Color.grey;
    }

    public override IObservable<Unit> ObserveClick()
    {
        return clickSubject ?? (clickSubject = new Subject<Unit>().AddTo(gameObject));
    }

    public void Click()
    {
        if(enableButton)
        {
            if(clickSubject != null)
            {
                clickSubject.OnNext(Unit.Default);
            }
        }
    }

    void OnClick()
    {
        if(enableButton)
        {
            if(clickSubject != null)
            {
                clickSubject.OnNext(Unit.Default);
            }
        }
    }

	void OnPress(bool pressed)
	{
        if(pressed) {
            //押した時
            SE.Play("se_footer_button");
            OnPressed();
        } else {
            //離した時
            OnReleased();
        }
	}

    void OnPressed() {
        if(enableButton) {
            light.SetActive(true);
        } 
    }

    void OnReleased() {
        if(enableButton) {
            light.SetActive(false);
        }
    }

}
