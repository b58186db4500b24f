using System;
using System.Net;

internal sealed class HttpRequestAsyncResult : AsyncResult<HttpWebResponse> {
    private readonly HttpWebRequest request;
    private readonly string postData;

    public HttpRequestAsyncResult(HttpWebRequest request, string postData, AsyncCallback callback, object state)
        : base(callback, state) {
        this.request = request;
        this.postData = postData;
    }
}
