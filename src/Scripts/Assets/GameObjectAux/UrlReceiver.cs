using UniRx;
using UnityEngine;

/// <summary>Receives the URL that opened the app (a deep link); the native side sends it to OnOpenUrl.</summary>
public class UrlReceiver : MonoBehaviour {
	static UrlReceiver current;
	readonly ReactiveProperty<string> lastUrl = new ReactiveProperty<string>();

	public static UrlReceiver Current {
		get {
			if (current == null) {
				var go = new GameObject("UrlReceiver");
				DontDestroyOnLoad(go);
				current = go.AddComponent<UrlReceiver>();
			}
			return current;
		}
	}

	public IReadOnlyReactiveProperty<string> LastUrl { get { return lastUrl; } }

	void OnOpenUrl(string url) {
		lastUrl.Value = url;
	}
}
