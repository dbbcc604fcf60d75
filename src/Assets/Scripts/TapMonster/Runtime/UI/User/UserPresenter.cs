/*
 * On load, creates the user, resets its ex id when the tagged container asks, then syncs diamonds;
 * nothing remains to dispose.
 */
using System;
using UniRx;
using UnityEngine;

public class UserPresenter : GameModelPresenterBase {
  protected override IDisposable OnLoaded(GameModel model) {
    model.User.Create();

    var container = GameObject.FindWithTag("GameModelContainer")
        .GetComponent<GameModelContainer>();
    if (container.ShouldResetExId) {
      model.User.ResetExId();
    }

    model.DiamondSynchronizer.FindAndSync();

    return Disposable.Empty;
  }
}
