/*
 * Returns the reply of a GET request to the "/app/time" API path.
 */
using UniRx;

public class TimeApi
{
	public IObservable<string> NowAsync()
	{
		string output = ApiHelper.ToUrl(@"/app/time");
		return ApiHelper.Get(output); 
	}
}
