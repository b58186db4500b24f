using System;

namespace OnlineServicesClients
{
  /// <summary>
  /// Names and addresses of the Picasa Web Albums Data API (GData version 2) and of Google's OAuth 2.0
  /// </summary>
  internal static class PicasaConstants
  {
    /// <summary>
    /// OAuth 2.0 token address; the environment variable PICASA_SERVER, when set, takes the place of Google's server
    /// </summary>
    public static readonly string TokenUrl =
      (Environment.GetEnvironmentVariable("PICASA_SERVER") ?? "https://accounts.google.com") + "/o/oauth2/token";

    /// <summary>
    /// Album list address format ({0} parameters, {1} scope); PICASA_SERVER, when set, takes the place of Google's server
    /// </summary>
    public static readonly string AlbumListBaseUrl =
      (Environment.GetEnvironmentVariable("PICASA_SERVER") ?? "https://picasaweb.google.com") +
      "/data/feed/api/user/default?{0}&scope={1}";

    public const string AlbumListParameters = "kind=album&access=all";
    /// <summary>
    /// A fixed value even when PICASA_SERVER changes the host, because it names the granted scope
    /// rather than an address to call.
    /// </summary>
    public const string ScopeValue = "https://picasaweb.google.com/data/";
    public const string AlbumListScopeValue = ScopeValue;

    /// <summary>
    /// Photo feed address format: {0} album url, {1} scope
    /// </summary>
    public const string PhotoLocationUrlFormat = "{0}?kind=photo&scope={1}";

    /// <summary>
    /// Photo edit address format: {0} photo feed id, {1} photo id
    /// </summary>
    public const string PhotoEditUrlFormat = "{0}/photoid/{1}";

    /// <summary>
    /// User agent of the requests that ask for compression
    /// </summary>
    public const string ApplicationNameFormat = "{0} (gzip)";

    public const string AuthorizationHeader = "Authorization";
    /// <summary>
    /// E.g. the access token abc gives the header value "Bearer abc".
    /// </summary>
    public const string OAuthTokenHeaderValueFormat = "Bearer {0}";
    public const string GDataVersionHeader = "GData-Version";
    public const string GDataVersionValue = "2";
    public const string ContentTypeHeader = "Content-Type";
    public const string AtomXmlContentType = "application/atom+xml";
    /// <summary>
    /// Body type of the token requests, whose parameters are sent as a form.
    /// </summary>
    public const string RequestContentTypeForm = "application/x-www-form-urlencoded";

    public const string ClientIdPostParameter = "client_id";
    public const string ClientSecretPostParameter = "client_secret";
    public const string CodePostParameter = "code";
    public const string RedirectUriPostParameter = "redirect_uri";
    public const string GrantTypePostParameter = "grant_type";
    /// <summary>
    /// Grant type sent when exchanging an authorization code, as opposed to
    /// RefreshTokenPostParameter when renewing.
    /// </summary>
    public const string AuthorizationCodeValue = "authorization_code";
    /// <summary>
    /// Refresh token parameter, also the grant type that uses it
    /// </summary>
    public const string RefreshTokenPostParameter = "refresh_token";

    /// <summary>
    /// Quoted JSON keys of the token response
    /// </summary>
    public const string AccessTokenResponseName = "\"access_token\"";
    /// <summary>
    /// The key includes its quotes, so it matches only the JSON key and not the same word without
    /// them.
    /// </summary>
    public const string RefreshTokenResponseName = "\"refresh_token\"";

    /// <summary>
    /// GData's answer to an invalid or expired token
    /// </summary>
    public const string InvalidCredentialsXmlData =
      "<errors xmlns='http://schemas.google.com/g/2005'><error><domain>GData</domain><code>invalidCredentials</code></error></errors>";

    public const string XmlEntryElementName = "entry";
    public const string XmlIdElementName = "id";
    public const string XmlTitleElementName = "title";
    public const string XmlSummaryElementName = "summary";
    public const string XmlLinkElementName = "link";
    /// <summary>
    /// On an entry's link, href holds the address of that album's photo feed.
    /// </summary>
    public const string XmlLocationAttributeName = "href";
    /// <summary>
    /// These names carry the prefix as written in the feed text; they are not namespace-qualified.
    /// </summary>
    public const string XmlNumPhotosElementName = "gphoto:numphotos";
    public const string XmlGroupElementName = "media:group";
    public const string XmlMediaTitleElementName = "media:title";
    public const string XmlContentElementName = "media:content";
    /// <summary>
    /// On media:content, url holds the address the photo is downloaded from.
    /// </summary>
    public const string XmlSourceAttributeName = "url";

    public const string FailedAccessTokenMessage = "Failed to get the access token.";
    public const string FailedRefreshAccessTokenMessage = "Failed to refresh the access token.";
    public const string FailedRetrieveAlbumDataMessage = "Failed to retrieve the album data.";
    public const string FailedRetrievePhotoDataMessage = "Failed to retrieve the photo data.";
    public const string FailedPhotoDeleteMessage = "Failed to delete the photo.";
  }
}
