/*
 * Forwards tutorial calls to a TutorialUI that it loads from Resources as a child of this object.
 * Each Show destroys the previous dialog and creates a new one, so click subscriptions are tied to
 * the current instance. The entered name goes through this object's own subject, which stays the
 * same across dialogs.
 */
using UnityEngine;
using UniRx;

public class TutorialUILoader : TutorialDialog {

    TutorialUI obj;

    public override void Show(string tutorialId, string message, FairyEmotion emotion) {
        float interval = 0f;
        if (obj != null) {
            Destroy(obj.gameObject);
        }
        // Assigning null disposes the previous dialog's name subscription before the new dialog is
        // created.
        dialogDisposable.Disposable = null;
        obj = ((GameObject)Instantiate(Resources.Load("Dialogs/Dialog_tutorial"))).GetComponent<TutorialUI>();
        obj.transform.SetParent(transform, false);
        obj.Show(interval, tutorialId, message, emotion);
        dialogDisposable.Disposable = obj.ObserveInitName().Subscribe(x => {
            if (initName != null) {
                initName.OnNext(x);
            }
        });
    }

    public override void Hide() {
        if (obj != null) {
            obj.Hide();
        }
    }

    public override void HideMessage() {
        if (obj != null) {
            obj.HideMessage();
        }
    }

    public override IObservable<Unit> ObserveClick() {
        // Needs Show to have run first, since obj is null before then; it returns the current
        // dialog's stream, so callers must subscribe again after each Show.
        return obj.ObserveClick();
    }

    Subject<string> initName;

    public override IObservable<string> ObserveInitName() {
        return initName ?? (initName = new Subject<string>().AddTo(gameObject));
    }

    private SerialDisposable dialogDisposable;

    void Awake() {
        dialogDisposable = new SerialDisposable().AddTo(gameObject);
    }
}
