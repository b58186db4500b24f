/*
 * Builds an HttpWebRequest from HttpRequestSettings and runs it through HttpRequestAsyncResult,
 * which offers a Begin-style call and a blocking one. The blocking GetResponse starts the request
 * with no callback and then ends it at once. Any WebException therefore reaches callers of either
 * form only when the result is ended.
 */
using System;
using System.Net;
using System.Web;

namespace OnlineServicesClients {
    public static class HttpRequests {
        #region METHODS
        /// <summary>
        /// Sends the request and waits for its response.
        /// </summary>
        public static HttpWebResponse GetResponse(HttpRequestSettings settings) {
            return GetResponse(GetResponseAsync(settings, null, null));
        }

        /// <summary>
        /// Starts the request; the callback gets an IAsyncResult to pass to GetResponse(IAsyncResult).
        /// </summary>
        public static IAsyncResult GetResponseAsync(HttpRequestSettings settings, AsyncCallback callback, object state) {
            HttpWebRequest request = WebRequest.CreateHttp(settings.Uri);
            // The enum member's name, upper-cased, becomes the HTTP verb, so a member named Delete
            // is sent as DELETE; invariant casing gives the same verb in every culture.
            request.Method = settings.RequestType.ToString().ToUpperInvariant();
            if (settings.HeadersCollection != null) {
                request.Headers.Add(settings.HeadersCollection);
            }
            if (settings.ContentType != null) {
                request.ContentType = settings.ContentType;
            }
            if (settings.UserAgent != null) {
                request.UserAgent = settings.UserAgent;
            }
            if (settings.UseCompression) {
                // With this flag, GZip and Deflate bodies are unpacked by the framework before the
                // caller reads the response stream.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            string postData = null;
            if (settings.PostDataCollection != null) {
                // Parsing an empty string yields an empty, writable collection whose ToString
                // form-encodes its pairs, so a=1 and b=x y become a=1&b=x+y.
                var form = HttpUtility.ParseQueryString(string.Empty);
                form.Add(settings.PostDataCollection);
                postData = form.ToString();
            }
            var asyncResult = new HttpRequestAsyncResult(request, postData, callback, state);
            asyncResult.Start();
            return asyncResult;
        }

        /// <summary>
        /// Ends a request started by GetResponseAsync; throws the WebException the request raised.
        /// </summary>
        public static HttpWebResponse GetResponse(IAsyncResult asyncResult) {
            // The cast means only results from GetResponseAsync are accepted; any other
            // IAsyncResult throws InvalidCastException.
            return ((HttpRequestAsyncResult)asyncResult).GetResult();
        }
        #endregion
    }
}
