/*
 * Obtains and refreshes OAuth tokens over HTTP, lists albums, reads photo entries from an XML
 * feed, downloads photo bytes and deletes photos. Each operation builds an HttpRequestSettings,
 * sends it through HttpRequests, sorts the status with GetResponseType and parses the body as
 * text. Asynchronous calls pass their own AsyncAction or AsyncResult as the request state, so
 * callbacks recover it from AsyncState and complete or fail it. When album listing or deletion
 * gets an invalid-token response, the client refreshes the access token once and reissues the
 * request. The album flag, delete URL and retried flags that drive this retry live in instance
 * fields shared by the callbacks. AccessToken must be set, by BeginAuthenticate or the property,
 * before any authenticated call, because headers read it when each request is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace OnlineServicesClients
{
  /// <summary>
  /// Picasa Web client
  /// </summary>
  public sealed class PicasaWebClient
  {
    /// <summary>
    /// HTTP status classes by hundreds range, as assigned by GetResponseType; only Success is acted
    /// on, and every other category counts as failure.
    /// </summary>
    private enum StatusCategory
    {
      Unknown,
      Informational,
      Success,
      Redirect,
      ClientError,
      ServerError
    }

    private string accessToken;
    private string refreshToken;
    /// <summary>
    /// Set by OnAlbumsReceived just before an async token refresh, so OnTokenRefreshedForRetry
    /// knows the refresh state is an album result rather than a delete; it clears the flag there.
    /// </summary>
    private bool retrieveAlbumsRetryOnFailAuthenticate;
    /// <summary>
    /// True while the album request in flight is the reissued one, so a second invalid-token
    /// response fails instead of refreshing again.
    /// </summary>
    private bool retrieveAlbumsRetried;
    /// <summary>
    /// URL of the most recent async delete; OnTokenRefreshedForRetry reissues the delete from it
    /// and then sets it to null.
    /// </summary>
    private string deletePhotoRetryUrl;
    /// <summary>
    /// True while the delete in flight is the reissued one, which stops a second refresh cycle.
    /// </summary>
    private bool deletePhotoRetried;
    private readonly string clientId;
    private readonly string clientSecret;
    private readonly string redirectUri;
    private readonly string applicationName;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="applicationName">Application name to pass to request</param>
    /// <param name="clientId">Client id</param>
    /// <param name="clientSecret">Client secret</param>
    /// <param name="redirectUri">Redirect uri</param>
    public PicasaWebClient(string applicationName, string clientId, string clientSecret, string redirectUri)
    {
      this.applicationName = applicationName;
      this.clientId = clientId;
      this.clientSecret = clientSecret;
      this.redirectUri = redirectUri;
    }

    /// <summary>
    /// Exchanges an authorization code for tokens; OnAccessTokenReceived stores both the access and
    /// the refresh token and completes the returned AsyncAction.
    /// </summary>
    public IAsyncResult BeginAuthenticate(string authorizationCode, AsyncCallback callback, object state)
    {
      AsyncAction asyncResult = new AsyncAction(callback, state);
      // The token endpoint gets the plain application name as user agent, since this request does
      // not ask for compression.
      HttpRequestSettings requestSettings = new HttpRequestSettings(RequestType.Post, new Uri(PicasaConstants.TokenUrl))
      {
        UserAgent = GetApplicationName(false),
        PostDataCollection = GetAuthorizeTokenPostData(authorizationCode),
        ContentType = PicasaConstants.RequestContentTypeForm
      };
      // The AsyncAction travels as request state so the callback can complete or fail it.
      HttpRequests.GetResponseAsync(requestSettings, OnAccessTokenReceived, asyncResult);
      return asyncResult;
    }

    public void EndAuthenticate(IAsyncResult asyncResult)
    {
      ((AsyncAction) asyncResult).End();
    }

    /// <summary>
    /// Synchronously retrieves list of albums within account
    /// </summary>
    /// <returns>List of albums</returns>
    public List<PicasaWebAlbum> RetrieveAlbums()
    {
      // Tries once, and on an invalid-token WebException refreshes synchronously and tries exactly
      // once more; every failure surfaces as a PicasaWebClientException with the same message.
      try
      {
        return RetrieveAlbumsInternal();
      }
      catch (WebException webException)
      {
        try
        {
          if (IsInvalidTokenResponse(webException))
          {
            RefreshAccessToken();
            return RetrieveAlbumsInternal();
          }
        }
        catch (Exception exception)
        {
          throw new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage, exception);
        }
        // Reached when the WebException is not a token problem, so the original web error becomes
        // the inner exception.
        throw new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage, webException);
      }
      catch (Exception exception)
      {
        // Also catches the PicasaWebClientException thrown for a non-2xx status, so the caller
        // sees it nested inside another one.
        throw new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage, exception);
      }
    }

    /// <summary>
    /// Asynchronously retrieves list of albums within account
    /// </summary>
    /// <param name="callback">Async callback</param>
    /// <param name="state">Async state</param>
    public IAsyncResult BeginRetrieveAlbums(AsyncCallback callback, object state)
    {
      // A null result marks the first attempt; only the retry path passes an existing one.
      return BeginRetrieveAlbumsImpl(null, callback, state);
    }

    /// <summary>
    /// End async album retrieve request
    /// </summary>
    /// <param name="asyncResult">Async result returned by BeginRetrieveAlbums</param>
    /// <returns>List of albums</returns>
    public List<PicasaWebAlbum> EndRetrieveAlbums(IAsyncResult asyncResult)
    {
      return ((AsyncResult<List<PicasaWebAlbum>>)asyncResult).GetResult();
    }

    /// <summary>
    /// Synchronously download photo info
    /// </summary>
    /// <param name="albumUrl">Album location url</param>
    /// <param name="photoIndex">Photo index within album</param>
    /// <returns>Photo</returns>
    public PicasaWebPhoto RetrievePhoto(string albumUrl, int photoIndex)
    {
      try
      {
        // Builds the feed URL from the caller's album URL and the URL-encoded scope value.
        string albumLocationUrl = String.Format(PicasaConstants.PhotoLocationUrlFormat, albumUrl,
          HttpUtility.UrlEncode(PicasaConstants.ScopeValue));
        using (var response = HttpRequests.GetResponse(new HttpRequestSettings(RequestType.Get, new Uri(albumLocationUrl))
          {
            UserAgent = GetApplicationName(true),
            HeadersCollection = GetDefaultHeaders(),
            UseCompression = true
          }))
        {
          // A non-2xx status falls through to the throw below, which the outer catch wraps again;
          // this path never refreshes the token.
          if (GetResponseType(response) == StatusCategory.Success)
          {
            // May return null, for example when photoIndex is past the last entry.
            return ParsePhoto(GetResponseString(response), photoIndex);
          }
        }
        throw new PicasaWebClientException(PicasaConstants.FailedRetrievePhotoDataMessage);
      }
      catch (Exception exception)
      {
        throw new PicasaWebClientException(PicasaConstants.FailedRetrievePhotoDataMessage, exception);
      }
    }

    /// <summary>
    /// Download photo from url
    /// </summary>
    /// <param name="photoUrl">Url to picture to download</param>
    /// <returns>Downloaded picture</returns>
    public static byte[] DownloadPhoto(string photoUrl)
    {
      // Static and unauthenticated: sends no headers or user agent, only a GET on the given URL.
      using (var response = HttpRequests.GetResponse(new HttpRequestSettings(RequestType.Get, new Uri(photoUrl))))
      {
        if (GetResponseType(response) == StatusCategory.Success)
        {
          // Copies the body in 1024-byte chunks until Read returns 0, so bodies of any length end
          // up in one array.
          byte[] buffer = new byte[1024];
          using (var memoryStream = new MemoryStream())
          {
            using (var stream = response.GetResponseStream())
            {
              int readBytes = stream.Read(buffer, 0, buffer.Length);
              while (readBytes > 0)
              {
                memoryStream.Write(buffer, 0, readBytes);
                readBytes = stream.Read(buffer, 0, buffer.Length);
              }
              return memoryStream.ToArray();
            }
          }
        }
      }
      // Returned when the status is not 2xx.
      return null;
    }

    /// <summary>
    /// Begin deletion of the particular photo
    /// </summary>
    /// <param name="url">Photo delete url</param>
    /// <param name="callback">Async callback</param>
    /// <param name="state">Async state</param>
    /// <returns>IAsyncResult object which can be utilized to perform End call</returns>
    public IAsyncResult BeginDeletePhoto(string url, AsyncCallback callback, object state)
    {
      return BeginDeletePhotoImpl(url, null, callback, state);
    }

    /// <summary>
    /// End async photo deletion request
    /// </summary>
    /// <param name="asyncResult">Async result returned by BeginDeletePhoto</param>
    public void EndDeletePhoto(IAsyncResult asyncResult)
    {
      ((AsyncAction)asyncResult).End();
    }

    /// <summary>
    /// Can be set by the caller to reuse a stored token; ParseTokenResponse overwrites it after
    /// every successful token request.
    /// </summary>
    public string AccessToken
    {
      get
      {
        return accessToken;
      }
      set
      {
        accessToken = value;
      }
    }

    /// <summary>
    /// Written only by the authorization-code exchange; refresh responses leave it unchanged, so
    /// the same refresh token is reused.
    /// </summary>
    public string RefreshToken
    {
      get
      {
        return refreshToken;
      }
      set
      {
        refreshToken = value;
      }
    }

    /// <summary>
    /// Synchronous refresh used by RetrieveAlbums: updates only AccessToken and throws if the
    /// status is not 2xx or the body lacks an access token name.
    /// </summary>
    private void RefreshAccessToken()
    {
      using (var response = HttpRequests.GetResponse(new HttpRequestSettings(RequestType.Post, new Uri(PicasaConstants.TokenUrl))
      {
        UserAgent = GetApplicationName(false),
        PostDataCollection = GetRefreshTokenPostData(),
        ContentType = PicasaConstants.RequestContentTypeForm
      }))
      {
        if (GetResponseType(response) == StatusCategory.Success && ParseTokenResponse(GetResponseString(response), false))
        {
          return;
        }
      }
      throw new PicasaWebClientException(PicasaConstants.FailedRefreshAccessTokenMessage);
    }

    /// <summary>
    /// Async counterpart of RefreshAccessToken; OnRefreshTokenReceived completes or fails the
    /// returned AsyncAction.
    /// </summary>
    private IAsyncResult BeginRefreshTokenImpl(AsyncCallback callback, object state)
    {
      AsyncAction asyncResult = new AsyncAction(callback, state);
      HttpRequests.GetResponseAsync(new HttpRequestSettings(RequestType.Post, new Uri(PicasaConstants.TokenUrl))
      {
        UserAgent = GetApplicationName(false),
        PostDataCollection = GetRefreshTokenPostData(),
        ContentType = PicasaConstants.RequestContentTypeForm
      }, OnRefreshTokenReceived, asyncResult);
      return asyncResult;
    }

    private void EndRefreshToken(IAsyncResult asyncResult)
    {
      ((AsyncAction)asyncResult).End();
    }

    /// <summary>
    /// A non-null asyncResult means this is the retry reusing the caller's result, and then
    /// callback and state are ignored.
    /// </summary>
    private IAsyncResult BeginRetrieveAlbumsImpl(AsyncResult<List<PicasaWebAlbum>> asyncResult,
      AsyncCallback callback, object state)
    {
      // Set before the request goes out so OnAlbumsReceived for the retry sees it and does not
      // refresh a second time.
      retrieveAlbumsRetried = asyncResult != null;
      if (asyncResult == null)
      {
        asyncResult = new AsyncResult<List<PicasaWebAlbum>>(callback, state);
      }
      HttpRequests.GetResponseAsync(new HttpRequestSettings(RequestType.Get, GetAlbumLocationUrl())
      {
        UserAgent = GetApplicationName(true),
        HeadersCollection = GetDefaultHeaders(),
        UseCompression = true
      }, OnAlbumsReceived, asyncResult);
      return asyncResult;
    }

    /// <summary>
    /// Same retry pattern as album retrieval: a non-null asyncResult marks the second attempt and
    /// keeps the caller's result.
    /// </summary>
    private IAsyncResult BeginDeletePhotoImpl(string url, AsyncAction asyncResult, AsyncCallback callback,
      object state)
    {
      deletePhotoRetried = asyncResult != null;
      if (asyncResult == null)
      {
        asyncResult = new AsyncAction(callback, state);
      }
      // Kept so OnTokenRefreshedForRetry can reissue the same delete.
      deletePhotoRetryUrl = url;
      HttpRequests.GetResponseAsync(new HttpRequestSettings(RequestType.Delete, new Uri(url))
      {
        UserAgent = GetApplicationName(false),
        HeadersCollection = GetDeleteHeaders()
      }, OnPhotoDeleted, asyncResult);
      return asyncResult;
    }

    /// <summary>
    /// Passes true to ParseTokenResponse, so a body without a refresh token fails the call even
    /// though AccessToken was already replaced.
    /// </summary>
    private void OnAccessTokenReceived(IAsyncResult asyncResult)
    {
      var webAsyncResult = (AsyncAction)asyncResult.AsyncState;
      try
      {
        using (var response = HttpRequests.GetResponse(asyncResult))
        {
          if (GetResponseType(response) == StatusCategory.Success && ParseTokenResponse(GetResponseString(response), true))
          {
            webAsyncResult.Complete(false);
            return;
          }
        }
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedAccessTokenMessage), false);
      }
      catch (Exception exception)
      {
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedAccessTokenMessage, exception), false);
      }
    }

    /// <summary>
    /// Handles the async refresh: only the access token is parsed, and any exception becomes the
    /// failure of the AsyncAction.
    /// </summary>
    private void OnRefreshTokenReceived(IAsyncResult asyncResult)
    {
      var webAsyncResult = (AsyncAction)asyncResult.AsyncState;
      try
      {
        using (var response = HttpRequests.GetResponse(asyncResult))
        {
          if (GetResponseType(response) == StatusCategory.Success && ParseTokenResponse(GetResponseString(response), false))
          {
            webAsyncResult.Complete(false);
            return;
          }
        }
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRefreshAccessTokenMessage), false);
      }
      catch (Exception exception)
      {
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRefreshAccessTokenMessage, exception), false);
      }
    }

    /// <summary>
    /// Completes on 2xx; an invalid-token WebException on the first attempt starts a refresh
    /// instead of failing.
    /// </summary>
    private void OnPhotoDeleted(IAsyncResult asyncResult)
    {
      var webAsyncResult = (AsyncAction)asyncResult.AsyncState;
      try
      {
        using (var response = HttpRequests.GetResponse(asyncResult))
        {
          if (GetResponseType(response) == StatusCategory.Success)
          {
            webAsyncResult.Complete(false);
            return;
          }
        }
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedPhotoDeleteMessage), false);
      }
      catch (WebException webException)
      {
        try
        {
          // If the exception carries no response, IsInvalidTokenResponse throws, and the empty
          // catch lets the original WebException be reported below.
          if (!deletePhotoRetried && IsInvalidTokenResponse(webException))
          {
            // The caller's AsyncAction becomes the refresh state so OnTokenRefreshedForRetry can
            // resume it; deletePhotoRetryUrl still holds the URL.
            BeginRefreshTokenImpl(OnTokenRefreshedForRetry, webAsyncResult);
            return;
          }
        }
        catch {}
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedPhotoDeleteMessage, webException), false);
      }
      catch (Exception exception)
      {
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedPhotoDeleteMessage, exception), false);
      }
    }

    /// <summary>
    /// Parses the feed into albums on 2xx; parse errors fall to the general catch and fail the
    /// result.
    /// </summary>
    private void OnAlbumsReceived(IAsyncResult asyncResult)
    {
      var webAsyncResult = (AsyncResult<List<PicasaWebAlbum>>)asyncResult.AsyncState;
      try
      {
        using (var response = HttpRequests.GetResponse(asyncResult))
        {
          if (GetResponseType(response) == StatusCategory.Success)
          {
            webAsyncResult.SetResult(ParseAlbums(GetResponseString(response)), false);
            return;
          }
        }
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage), false);
      }
      catch (WebException webException)
      {
        try
        {
          if (!retrieveAlbumsRetried && IsInvalidTokenResponse(webException))
          {
            // Must be set before the refresh starts, since the refresh callback chooses the album
            // branch from this flag.
            retrieveAlbumsRetryOnFailAuthenticate = true;
            BeginRefreshTokenImpl(OnTokenRefreshedForRetry, webAsyncResult);
            return;
          }
        }
        catch {}
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage, webException), false);
      }
      catch (Exception exception)
      {
        webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage, exception), false);
      }
    }

    /// <summary>
    /// Resumes whichever operation started the refresh, checking the album flag first and otherwise
    /// the delete URL; a failed refresh fails that operation with the refresh error as inner
    /// exception.
    /// </summary>
    private void OnTokenRefreshedForRetry(IAsyncResult asyncResult)
    {
      Exception exception = null;
      try
      {
        EndRefreshToken(asyncResult);
      }
      catch (Exception refreshException)
      {
        exception = refreshException;
      }
      if (retrieveAlbumsRetryOnFailAuthenticate)
      {
        retrieveAlbumsRetryOnFailAuthenticate = false;
        var albumWebAsyncResult = (AsyncResult<List<PicasaWebAlbum>>)asyncResult.AsyncState;
        if (exception == null)
        {
          // Passing the existing result marks the retry, so callback and state are not needed.
          BeginRetrieveAlbumsImpl(albumWebAsyncResult, null, null);
        }
        else
        {
          albumWebAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage,
            exception), false);
        }
      }
      else if (!string.IsNullOrEmpty(deletePhotoRetryUrl))
      {
        var webAsyncResult = (AsyncAction)asyncResult.AsyncState;
        if (exception == null)
        {
          BeginDeletePhotoImpl(deletePhotoRetryUrl, webAsyncResult, null, null);
        }
        else
        {
          webAsyncResult.Fail(new PicasaWebClientException(PicasaConstants.FailedPhotoDeleteMessage,
            exception), false);
        }
        // BeginDeletePhotoImpl has just stored the URL again, and this clears it after the reissue
        // as well as after a failure.
        deletePhotoRetryUrl = null;
      }
    }

    /// <summary>
    /// Finds the token names by plain substring search rather than a JSON parser, then reads the
    /// next quoted value after each name; for example, if the name is followed by `: "abc",` the
    /// value is abc.
    /// </summary>
    private bool ParseTokenResponse(string authorizationData, bool parseRefreshToken)
    {
      if (string.IsNullOrEmpty(authorizationData))
      {
        return false;
      }
      int accessTokenStartIndex = authorizationData.IndexOf(PicasaConstants.AccessTokenResponseName);
      if (accessTokenStartIndex == -1)
      {
        return false;
      }
      // A null from ParseToken, when no quoted value follows, is still stored, and the method
      // still returns true.
      AccessToken = ParseToken(authorizationData, accessTokenStartIndex + PicasaConstants.AccessTokenResponseName.Length);
      if (!parseRefreshToken)
      {
        return true;
      }
      int refreshTokenStartIndex = authorizationData.IndexOf(PicasaConstants.RefreshTokenResponseName);
      if (refreshTokenStartIndex == -1)
      {
        return false;
      }
      RefreshToken = ParseToken(authorizationData, refreshTokenStartIndex + PicasaConstants.RefreshTokenResponseName.Length);
      return true;
    }

    /// <summary>
    /// Returns the text between the first double quote at or after startIndex and the next double
    /// quote, or null if either quote is missing.
    /// </summary>
    private static string ParseToken(string data, int startIndex)
    {
      while (startIndex < data.Length && data[startIndex] != '\"')
      {
        ++startIndex;
      }
      if (startIndex >= data.Length)
      {
        return null;
      }
      int endIndex = data.IndexOf('\"', startIndex + 1);
      if (endIndex == -1)
      {
        return null;
      }
      // Example: for data x"ab" and startIndex 0, the scan stops at 1, the closing quote is at 4,
      // and Substring(2, 2) yields ab.
      return data.Substring(startIndex + 1, endIndex - startIndex - 1);
    }

    /// <summary>
    /// Form fields for the authorization-code grant: client credentials, the code, the redirect URI
    /// and the grant type.
    /// </summary>
    private NameValueCollection GetAuthorizeTokenPostData(string authorizationCode)
    {
      var parameters = new NameValueCollection();
      parameters.Add(PicasaConstants.ClientIdPostParameter, clientId);
      parameters.Add(PicasaConstants.ClientSecretPostParameter, clientSecret);
      parameters.Add(PicasaConstants.CodePostParameter, authorizationCode);
      parameters.Add(PicasaConstants.RedirectUriPostParameter, redirectUri);
      parameters.Add(PicasaConstants.GrantTypePostParameter, PicasaConstants.AuthorizationCodeValue);
      return parameters;
    }

    /// <summary>
    /// Reads AccessToken each time it is called, so a request rebuilt after a refresh carries the
    /// new token.
    /// </summary>
    private NameValueCollection GetDefaultHeaders()
    {
      return new NameValueCollection
      {
        {PicasaConstants.GDataVersionHeader, PicasaConstants.GDataVersionValue},
        {
          PicasaConstants.AuthorizationHeader,
          String.Format(PicasaConstants.OAuthTokenHeaderValueFormat, AccessToken)
        }
      };
    }

    /// <summary>
    /// Uses the stored RefreshToken, which is null unless authentication or the property has set
    /// it.
    /// </summary>
    private NameValueCollection GetRefreshTokenPostData()
    {
      var postData = new NameValueCollection();
      postData.Add(PicasaConstants.ClientIdPostParameter, clientId);
      postData.Add(PicasaConstants.ClientSecretPostParameter, clientSecret);
      postData.Add(PicasaConstants.RefreshTokenPostParameter, RefreshToken);
      postData.Add(PicasaConstants.GrantTypePostParameter, PicasaConstants.RefreshTokenPostParameter);
      return postData;
    }

    private NameValueCollection GetDeleteHeaders()
    {
      // GetDefaultHeaders builds a new collection, so adding the content type here changes no
      // other request.
      var headers = GetDefaultHeaders();
      headers.Add(PicasaConstants.ContentTypeHeader, PicasaConstants.AtomXmlContentType);
      return headers;
    }

    /// <summary>
    /// Maps by hundreds range: 204 is Success, 404 ClientError, 503 ServerError, and anything
    /// outside 100–599 is Unknown.
    /// </summary>
    private static StatusCategory GetResponseType(HttpWebResponse response)
    {
      int statusCode = (int)response.StatusCode;
      if (statusCode >= 100 && statusCode <= 199)
      {
        return StatusCategory.Informational;
      }

      if (statusCode >= 200 && statusCode <= 299)
      {
        return StatusCategory.Success;
      }

      if (statusCode >= 300 && statusCode <= 399)
      {
        return StatusCategory.Redirect;
      }

      if (statusCode >= 400 && statusCode <= 499)
      {
        return StatusCategory.ClientError;
      }

      if (statusCode >= 500 && statusCode <= 599)
      {
        return StatusCategory.ServerError;
      }

      return StatusCategory.Unknown;
    }

    /// <summary>
    /// Always decodes as UTF-8, whatever charset the response declares, and disposes the stream
    /// after reading it to the end.
    /// </summary>
    private static string GetResponseString(HttpWebResponse response)
    {
      using (var stream = response.GetResponseStream())
      {
        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
          return reader.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// True when the error body equals the invalid-credentials XML exactly, or the status is 401 or
    /// 403; reading the body consumes the error stream.
    /// </summary>
    private static bool IsInvalidTokenResponse(WebException webException)
    {
      var errorResponse = (HttpWebResponse)webException.Response;
      return GetResponseString(errorResponse) == PicasaConstants.InvalidCredentialsXmlData ||
        errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden;
    }

    /// <summary>
    /// Synchronous album request with the same URL, headers and compression as
    /// BeginRetrieveAlbumsImpl.
    /// </summary>
    private List<PicasaWebAlbum> RetrieveAlbumsInternal()
    {
      using (var response = HttpRequests.GetResponse(new HttpRequestSettings(RequestType.Get, GetAlbumLocationUrl())
        {
          UserAgent = GetApplicationName(true),
          HeadersCollection = GetDefaultHeaders(),
          UseCompression = true
        }))
      {
        if (GetResponseType(response) == StatusCategory.Success)
        {
          return ParseAlbums(GetResponseString(response));
        }
        throw new PicasaWebClientException(PicasaConstants.FailedRetrieveAlbumDataMessage);
      }
    }

    /// <summary>
    /// Each entry element must have title, link, summary and photo-count children, or indexing
    /// yields null and a NullReferenceException follows; a non-integer count throws
    /// FormatException, and callers wrap both.
    /// </summary>
    private static List<PicasaWebAlbum> ParseAlbums(string data)
    {
      var albums = new List<PicasaWebAlbum>();
      var xmlDoc = new XmlDocument();
      // With no resolver, the document does not fetch external DTDs or entities.
      xmlDoc.XmlResolver = null;
      xmlDoc.LoadXml(data);
      foreach (XmlNode node in xmlDoc.GetElementsByTagName(PicasaConstants.XmlEntryElementName))
      {
        albums.Add(new PicasaWebAlbum(node[PicasaConstants.XmlTitleElementName].InnerText,
          node[PicasaConstants.XmlLinkElementName].Attributes[PicasaConstants.XmlLocationAttributeName].Value,
          node[PicasaConstants.XmlSummaryElementName].InnerText,
          int.Parse(node[PicasaConstants.XmlNumPhotosElementName].InnerText)));
      }
      return albums;
    }

    /// <summary>
    /// Takes the feed URL from the first id child of the document's last top-level node, then picks
    /// the zero-based photoIndex-th entry; for example, index 2 selects the third entry, and its id
    /// and the feed URL form the edit URL.
    /// </summary>
    private static PicasaWebPhoto ParsePhoto(string data, int photoIndex)
    {
      var xmlDoc = new XmlDocument();
      xmlDoc.XmlResolver = null;
      xmlDoc.LoadXml(data);
      string selfUrl = null;
      // LastChild is the root element only when no comment or processing instruction follows it.
      foreach (XmlNode childNode in xmlDoc.LastChild.ChildNodes)
      {
        if (childNode.Name != PicasaConstants.XmlIdElementName)
        {
          continue;
        }
        string href = childNode.InnerText;
        if (string.IsNullOrEmpty(href))
        {
          return null;
        }
        selfUrl = href;
        break;
      }
      if (string.IsNullOrEmpty(selfUrl))
      {
        return null;
      }
      int currentIndex = 0;
      foreach (XmlNode entryNode in xmlDoc.GetElementsByTagName(PicasaConstants.XmlEntryElementName))
      {
        // The post-increment counts every entry, so once the target is passed no later entry can
        // match.
        if (currentIndex++ != photoIndex)
        {
          continue;
        }
        string id = null;
        string title = null;
        string url = null;
        foreach (XmlNode picNode in entryNode.ChildNodes)
        {
          if (picNode.Name == PicasaConstants.XmlIdElementName)
          {
            id = picNode.InnerText;
          }
          else if (picNode.Name == PicasaConstants.XmlGroupElementName)
          {
            foreach (XmlNode metadataNode in picNode.ChildNodes)
            {
              if (metadataNode.Name == PicasaConstants.XmlMediaTitleElementName)
              {
                title = metadataNode.InnerText;
              }
              else if (metadataNode.Name == PicasaConstants.XmlContentElementName)
              {
                // A content element without the source attribute throws here, and RetrievePhoto
                // wraps the error.
                url = metadataNode.Attributes[PicasaConstants.XmlSourceAttributeName].Value;
              }
            }
          }
        }
        // If the chosen entry lacks an id or URL, the loop moves on but no other index can match,
        // so the method returns null.
        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(url))
        {
          return new PicasaWebPhoto(title, url,
            string.Format(PicasaConstants.PhotoEditUrlFormat, selfUrl, id));
        }
      }
      return null;
    }

    /// <summary>
    /// Requests that ask for compression send the application name wrapped in
    /// ApplicationNameFormat, while all other requests send the bare name.
    /// </summary>
    private string GetApplicationName(bool useCompression)
    {
      if (!useCompression)
      {
        return applicationName;
      }
      return String.Format(PicasaConstants.ApplicationNameFormat, applicationName);
    }

    /// <summary>
    /// Built only from constants, with the scope URL-encoded, so every call yields the same
    /// album-list URL.
    /// </summary>
    private static Uri GetAlbumLocationUrl()
    {
      return new Uri(string.Format(PicasaConstants.AlbumListBaseUrl,
        PicasaConstants.AlbumListParameters, HttpUtility.UrlEncode(PicasaConstants.AlbumListScopeValue)));
    }
  }
}
