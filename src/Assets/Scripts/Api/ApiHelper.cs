/*
 * Builds request URLs for the game's HTTP API and sends GET and POST requests through UniRx's
 * ObservableWWW, each returning the response body as an observable string. Every request goes
 * through GetQuery, which escapes the given fields into a query string and always appends a nonce
 * field taken from the current time.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// <summary>
/// HTTPリクエストを実行するためのヘルパークラスです。
/// </summary>
public static class ApiHelper
{
    public const string BASE_URL_PRODUCTION = "http://api.tap-monster.example";
    public const string BASE_URL_DEVELOPMENT = "http://dev.tap-monster.example";

    /// <summary>
    /// Request Base Url
    /// </summary>
    public static string BaseUrl
    {
        // Read on every access, so a change to the environment variable takes effect on the next
        // request; when the variable is unset, the production constant is used.
        get { return Environment.GetEnvironmentVariable("TAPMONSTER_API_URL") ?? BASE_URL_PRODUCTION; }
    }

    /// <summary>
    /// ベースURLに相対URLを結合して絶対URLを作成する
    /// </summary>
    /// <param name="relativePath">相対URL</param>
    public static string ToUrl(string relativePath)
    {
        // Plain concatenation with no separator added, so the relative path must supply its own
        // leading slash.
        return BaseUrl + relativePath;
    }

    /// <summary>
    /// Standard APIへのGETリクエストを生成します。
    /// </summary>
    /// <returns>The get.</returns>
    /// <param name="url">リクエストURL</param>
    public static IObservable<string> Get(string url)
    {
        // With no fields, the query string holds only the nonce.
        return Get(url, Enumerable.Empty<Tuple<string, string>>());
    }

    /// <summary>
    /// Standard APIへのGETリクエストを生成します。
    /// </summary>
    /// <returns>The get.</returns>
    /// <param name="url">リクエストURL.</param>
    /// <param name="fields">クエリ文字列にエンコードされるフィールド名と値の組み合わせ</param>
    public static IObservable<string> Get(string url, IEnumerable<Tuple<string, string>> fields)
    {
        var query = GetQuery(url, fields);
        return UniRx.ObservableWWW.Get(query);
    }

    /// <summary>
    /// Standard APIのPOSTへのリクエストを生成します
    /// </summary>
    /// <returns>リクエスト生成</returns>
    /// <param name="url">リクエストURL.</param>
    /// <param name="text">リクエストBody.</param>
    public static IObservable<string> PostText(string url, IEnumerable<Tuple<string, string>> fields, string text = null)
    {
        var query = GetQuery(url, fields);

        // A null text sends no body; the fields always travel in the query string, never in the
        // body.
        var data = text == null ? null : System.Text.Encoding.UTF8.GetBytes(text);
        return UniRx.ObservableWWW.Post(query, data, new Dictionary<string, string>
        {
            { "Content-Type", "text/plain;charset=UTF-8" },
        });
    }

    private static string GetQuery(string url, IEnumerable<Tuple<string, string>> fields)
    {
        var query = new System.Text.StringBuilder(url);
        query.Append('?');
        foreach (var field in GetFieldsWithNonce(fields))
        {
            query.Append(UnityEngine.WWW.EscapeURL(field.Item1));
            query.Append('=');
            query.Append(UnityEngine.WWW.EscapeURL(field.Item2));
            query.Append('&');
        }
        // The nonce is always appended, so at least one pair is written and the character removed
        // is always an '&', never the '?'; for example, fields (id, 7) give url?id=7&nonce=T.
        query.Length -= 1; // 最後の&を消去する
        return query.ToString();
    }

    private static IEnumerable<Tuple<string, string>> GetFieldsWithNonce(IEnumerable<Tuple<string, string>> fields)
    {
        foreach (var t in fields)
        {
            yield return t;
        }

        // Ticks of the local current time count 100-nanosecond units, so calls made in different
        // ticks produce different URLs.
        yield return Tuple.Create("nonce", System.DateTimeOffset.Now.Ticks.ToString());
    }
}
