/*
 * Posts a diamond consumption request with the amount, user id and token as form fields, using one
 * endpoint for paid diamonds and another for free ones.
 */
using UniRx;

public class DiamondConsumeApi : IDiamondConsumeApi
{
    public IObservable<string> ConsumeAsync(int value, string userId, string token)
    {
        return ApiHelper.PostText(ApiHelper.ToUrl("/user/sub/dia"), new[]
        {
            Tuple.Create("num", value.ToString()),
            Tuple.Create("u", userId),
            Tuple.Create("t", token),
        }, null);
    }

    /// <summary>
    /// Same fields as ConsumeAsync; only the endpoint path differs.
    /// </summary>
    public IObservable<string> ConsumeFreeAsync(int value, string userId, string token)
    {
        return ApiHelper.PostText(ApiHelper.ToUrl("/user/sub/fdia"), new[]
        {
            Tuple.Create("num", value.ToString()),
            Tuple.Create("u", userId),
            Tuple.Create("t", token),
        }, null);
    }
}
