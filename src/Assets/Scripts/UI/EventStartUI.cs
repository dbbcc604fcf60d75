/*
 * Fills the event start panel from an EventStartModel and switches the start button between its
 * normal and red sprites according to the lock state.
 */
using UnityEngine;

public class EventStartUI : MonoBehaviour {
    public UILabel info;
    public UILabel time;
    public UISprite button;
    public UILabel button_title;

    public void SetModel(EventStartModel model) {
        info.text = model.info;
        time.text = model.time;
        
        button_title.text = model.button_title;
    }

    public void Lock(bool isLock) {
        button.spriteName = isLock ? "event_btn_start_red" : "event_btn_start";
    }
}
