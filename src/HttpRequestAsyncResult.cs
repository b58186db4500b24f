/*
 * Runs one HttpWebRequest asynchronously and exposes it as an AsyncResult that holds the
 * HttpWebResponse. Start begins the chain. When there is post data, OnRequestStream first writes
 * the body, and then OnResponse ends the request and sets the result. Any exception along the way
 * is passed to Fail instead.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

internal sealed class HttpRequestAsyncResult : AsyncResult<HttpWebResponse> {
    private readonly HttpWebRequest request;
    private readonly string postData;

    public HttpRequestAsyncResult(HttpWebRequest request, string postData, AsyncCallback callback, object state)
        : base(callback, state) {
        this.request = request;
        this.postData = postData;
    }

    #region METHODS
    public void Start() {
        try {
            if (postData != null) {
                request.BeginGetRequestStream(OnRequestStream, null);
            } else {
                request.BeginGetResponse(OnResponse, null);
            }
        } catch (Exception exception) {
            // Only here is Fail passed true, because the exception was thrown inside the caller's
            // own call to Start.
            Fail(exception, true);
        }
    }

    private void OnRequestStream(IAsyncResult asyncResult) {
        try {
            byte[] data = Encoding.UTF8.GetBytes(postData);
            using (Stream stream = request.EndGetRequestStream(asyncResult)) {
                stream.Write(data, 0, data.Length);
            }
            request.BeginGetResponse(OnResponse, null);
        } catch (Exception exception) {
            Fail(exception, false);
        }
    }

    private void OnResponse(IAsyncResult asyncResult) {
        HttpWebResponse response;
        try {
            response = (HttpWebResponse)request.EndGetResponse(asyncResult);
        } catch (Exception exception) {
            Fail(exception, false);
            return;
        }
        // Kept outside the try, so an exception raised during SetResult is not routed to Fail.
        SetResult(response, false);
    }
    #endregion
}
