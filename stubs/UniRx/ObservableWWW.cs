// Stand-in for UniRx's ObservableWWW: real HTTP through one HttpClient; each subscription sends the request, results arrive on the frame loop.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class ObservableWWW
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Unlike UniRx's Get, GetAndGetBytes and Post, these take no optional
        /// IProgress&lt;float&gt;, so callers get no download progress.
        /// </summary>
        public static IObservable<string> Get(string url, Dictionary<string, string> headers = null) { return Send(url, null, headers, c => c.ReadAsStringAsync()); }
        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null) { return Send(url, null, headers, c => c.ReadAsByteArrayAsync()); }
        /// <summary>POSTs postData (a null body sends a GET, as Unity's WWW does).</summary>
        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers) { return Send(url, postData, headers, c => c.ReadAsStringAsync()); }

        static IObservable<T> Send<T>(string url, byte[] postData, Dictionary<string, string> headers, Func<HttpContent, Task<T>> read)
        {
            var request = Rx.FromAsync(async cancel =>
            {
                using (var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
                {
                    if (postData != null) message.Content = new ByteArrayContent(postData);
                    foreach (var h in headers ?? new Dictionary<string, string>())
                    {
                        if (message.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        else if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    HttpResponseMessage response;
                    try { response = await client.SendAsync(message, cancel); }
                    catch (HttpRequestException e) { throw new WWWErrorException(0, e.Message, null); }
                    using (response)
                    {
                        if (!response.IsSuccessStatusCode)
                            throw new WWWErrorException(response.StatusCode, (int)response.StatusCode + " " + response.ReasonPhrase, await response.Content.ReadAsStringAsync());
                        return await read(response.Content);
                    }
                }
            });
            return Rx.ObserveOn(request, Scheduler.MainThread);
        }
    }

    /// <summary>A response with a non-success status (or no response): its status and body.</summary>
    public class WWWErrorException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public string RawErrorMessage { get; private set; }
        public string Text { get; private set; }

        public WWWErrorException(HttpStatusCode statusCode, string rawErrorMessage, string text) : base(rawErrorMessage)
        {
            StatusCode = statusCode; RawErrorMessage = rawErrorMessage; Text = text;
        }

        public override string ToString() { return string.IsNullOrEmpty(Text) ? RawErrorMessage : RawErrorMessage + " " + Text; }
    }
}
