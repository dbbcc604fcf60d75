/*
 * Plays the current tutorial's dialog quotes and ends that tutorial when they finish. Each
 * non-null value of Tutorial.Current maps to a dialog sequence, and Switch drops the previous
 * sequence when a new tutorial arrives. When the sequence emits, the dialog is hidden and
 * EndCurrent is called, but only if Current still holds the same item id. Names entered in the
 * dialog are written to the user's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;

public class TutorialPresenter : GameModelPresenterBase {
  private static readonly Logger logger
      = new Logger("TutorialPresenter");

  public TutorialDialog dialog;

  protected override IDisposable OnLoaded(GameModel model) {
    var subscriber = new CompositeDisposable();
    model.Tutorial.Current
        .Where(x => x != null)
        .Select(tutorial => ShowDialogsAsync(tutorial)
            .Select(_ => tutorial))
        .Switch()
        .Subscribe(tutorial => {
          var expected = tutorial.ItemType.Id;
          var actual = model.Tutorial.Current.Value == null
              ? ("null")
              : model.Tutorial.Current.Value.ItemType.Id;
          logger.LogFormatLazy("tutorial finished, expected={0}, actual={1}", expected, actual);
          if (expected == actual) {
            this.dialog.Hide();
            model.Tutorial.EndCurrent();
          }
        })
        .AddTo(subscriber);

    dialog.ObserveInitName()
        .Subscribe(x => model.User.UserName.Value = x)
        .AddTo(subscriber);

    return subscriber;
  }

  IObservable<Unit> ShowDialogsAsync(TutorialModel tutorial) {
    // UserInfo must hold a "quotes" list of dictionaries with "text" and "emotion" entries, plus a
    // "view_id". Views are numbered from 1, so index 0 with view_id v becomes "v_1".
    var quotes = (IList<object>)tutorial.ItemType.UserInfo["quotes"];
    var chain = quotes.Cast<Dictionary<string, object>>()
                .Select((dict, index) => Observable.Defer(() => {
                  logger.LogFormatLazy("show dialog, tutorial={0}, index={1}", tutorial.ItemType.Id, index);
                  this.dialog.Show(
                      string.Format(
                          "{0}_{1}",
                          tutorial.ItemType.UserInfo["view_id"],
                          index + 1),
                      (string)dict["text"],
                      ParseEmotion((string)dict["emotion"]));
                  return this.dialog.ObserveClick().TakeOne();
                }));
    return Observable.Chain(chain);
  }

  static TutorialDialog.FairyEmotion ParseEmotion(string s) {
    switch (s) {
      case "normal": return TutorialDialog.FairyEmotion.Normal;
      case "smiley": return TutorialDialog.FairyEmotion.Smiley;
      case "sad": return TutorialDialog.FairyEmotion.Sad;
      case "surprised": return TutorialDialog.FairyEmotion.Surprised;
    }
    // Unknown emotion strings fall back to Normal.
    return TutorialDialog.FairyEmotion.Normal;
  }
}
