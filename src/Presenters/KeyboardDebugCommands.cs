using ScottGarland;
using UniRx;
using UnityEngine;

public class KeyboardDebugCommands : MonoBehaviour
{
    static KeyboardDebugCommands current;

#if DEBUG

	void Awake()
	{
		if (current) {
			Destroy (gameObject);
			return;
		}
		current = this;
		DontDestroyOnLoad (gameObject);
	}
#endif
}
