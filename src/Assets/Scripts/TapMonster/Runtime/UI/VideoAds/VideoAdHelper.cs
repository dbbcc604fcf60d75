/*
 * Plays a rewarded video from the ad component under the first tag, or under the second tag when
 * the first is invalid, and silences audio during playback.
 */
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using Logger = UniRx.Diagnostics.Logger;

public static class VideoAdHelper {
  static Logger logger = new Logger("VideoAdHelper");
  static IVideo GetIVideo(string tagName) {
    GameObject go = GameObject.FindWithTag(tagName);
    return go.GetComponentInChildren<IVideo>();
  }

  /// <summary>
  /// Plays a video ad, muting audio while it runs.
  /// </summary>
  /// <returns>The video result.</returns>
	public static IObservable<bool> PlayVideoAsync() {
    return Observable.Defer(() => {
      var ad = GetIVideo("Applovin");
      if (!ad.IsValid) {
        ad = GetIVideo("AdfurikunMovieRewardUtility");
        logger.Log("try adfurikun");
      }
      else {
        logger.Log("applovin ok");
      }
      
      // Finally restores the volume to 1 on completion, error or disposal; an abort is logged and
      // ends the sequence without a value.
      AudioListener.volume = 0;
      return ad.PlayAsync()
        .CatchIgnore((VideoAbortException _) => logger.Warning("previous video ad is aborted"))
        .Finally(() => AudioListener.volume = 1);
    });
  }
}
