/// <summary>
/// Generic holder exposing one static instance of T, built once when the type initializes.
/// </summary>
public class Singleton<T> where T : class, new()
{
	readonly static T instance = new T();

	protected Singleton() { }

	public static T Instance {
		get { return instance; }
	}
}
