/*
 * Wraps three server endpoints as observables of the raw response text: finding a user's event
 * data, saving an event score and fetching an event's rewards. Each call builds its URL with
 * ApiHelper.ToUrl and sends short-keyed parameter pairs.
 */
using UniRx;

public class EventApi : IEventApi
{
	public IObservable<string> FindAsync(string userId, string token)
	{
		return ApiHelper.Get (ApiHelper.ToUrl ("/event/find"), new []{
			Tuple.Create("u", userId),
			Tuple.Create("t", token)
		});
	}

	public IObservable<string> SaveAsync(string userId, string token, int eventId, int score)
	{
		// Event id and score are sent as decimal strings, and the last argument is passed as null.
		return ApiHelper.PostText (ApiHelper.ToUrl ("/event/score/save"), new [] {
			Tuple.Create ("u", userId),
			Tuple.Create ("t", token),
			Tuple.Create ("e", eventId.ToString ()),
			Tuple.Create ("s", score.ToString ())
		}, null);
	}

	public IObservable<string> GetRewardsAsync(int eventId)
	{
		return ApiHelper.Get (ApiHelper.ToUrl ("/app/event/reward"), new []{
			Tuple.Create("e", eventId.ToString())
		});
	}
}
