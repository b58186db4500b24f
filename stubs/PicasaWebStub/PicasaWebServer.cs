// Stand-in for the servers that PicasaWebClient talks to: Google's OAuth 2.0 token endpoint and the
// Picasa Web Albums Data API feeds, which are gone. Each subfolder of the folder is an album, each file
// in it a photo. Requests for other hosts, sent to it as to a proxy, stand in for the internet.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace PicasaWebStub
{
  /// <summary>
  /// HTTP server standing in for the token endpoint and the album feeds
  /// </summary>
  public sealed class PicasaWebServer : IDisposable
  {
    private const string AlbumListPath = "/data/feed/api/user/default";
    private const string AlbumPathStart = AlbumListPath + "/albumid/";
    private const string PhotoPathStart = "/photos/";
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    private static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";
    private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";

    private readonly HttpListener listener = new HttpListener();
    private readonly string folder;
    private readonly SortedDictionary<string, List<string>> albums = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
    private readonly Dictionary<string, string> accessTokenOfRefreshToken = new Dictionary<string, string>();
    private readonly HashSet<string> otherScopeRefreshTokens = new HashSet<string>();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="folder">Folder of albums</param>
    /// <param name="port">Port to listen on, for every host</param>
    public PicasaWebServer(string folder, int port)
    {
      this.folder = folder;
      foreach (string album in Directory.GetDirectories(folder))
      {
        albums[Path.GetFileName(album)] = Directory.GetFiles(album).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList();
      }
      AuthorizationCode = NewToken();
      OtherScopeAuthorizationCode = NewToken();
      listener.Prefixes.Add("http://+:" + port + "/");
    }

    /// <summary>
    /// The authorization code that the token endpoint takes
    /// </summary>
    public string AuthorizationCode { get; }

    /// <summary>
    /// An authorization code granted for another service's scope: the feeds refuse its tokens with 403
    /// </summary>
    public string OtherScopeAuthorizationCode { get; }

    public void Start()
    {
      listener.Start();
      Task.Run(Serve);
    }

    public void Dispose()
    {
      listener.Close();
    }

    private async Task Serve()
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = await listener.GetContextAsync();
        }
        catch (Exception)
        {
          return;
        }
        try
        {
          Handle(context);
        }
        catch (Exception exception)
        {
          Console.Error.WriteLine(exception);
          context.Response.StatusCode = 500;
        }
        context.Response.Close();
      }
    }

    private void Handle(HttpListenerContext context)
    {
      HttpListenerRequest request = context.Request;
      string path = request.Url.AbsolutePath;
      string accessToken = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
      if (!request.Url.IsLoopback)
      {
        Write(context, 200, "text/plain", "Reached " + request.Url.Host + " through the Picasa Web stand-in.");
      }
      else if (request.HttpMethod == "POST" && path == "/o/oauth2/token")
      {
        IssueToken(context, HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()));
      }
      else if (request.HttpMethod == "GET" && path.StartsWith(PhotoPathStart))
      {
        string[] names = Names(path.Substring(PhotoPathStart.Length));
        if (names.Length == 2 && HasPhoto(names[0], names[1]))
        {
          Write(context, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(folder, names[0], names[1])));
        }
        else
        {
          Write(context, 404, "text/plain", "No such photo.");
        }
      }
      else if (!accessTokenOfRefreshToken.ContainsValue(accessToken))
      {
        Write(context, 401, "text/plain", "Token invalid");
      }
      else if (otherScopeRefreshTokens.Contains(accessTokenOfRefreshToken.First(pair => pair.Value == accessToken).Key))
      {
        Write(context, 403, "text/plain", "Token lacks the Picasa Web scope");
      }
      else if (request.HttpMethod == "GET" && path == AlbumListPath)
      {
        WriteFeed(context, "default", albums.Select(album => new XElement(Atom + "entry",
          new XElement(Atom + "id", AlbumUrl(request, album.Key)),
          new XElement(Atom + "title", album.Key),
          new XElement(Atom + "summary", string.Join(", ", album.Value)),
          new XElement(Atom + "link", new XAttribute("rel", "http://schemas.google.com/g/2005#feed"),
            new XAttribute("type", "application/atom+xml"), new XAttribute("href", AlbumUrl(request, album.Key))),
          new XElement(GPhoto + "numphotos", album.Value.Count))));
      }
      else
      {
        HandleAlbum(context, path.StartsWith(AlbumPathStart) ? Names(path.Substring(AlbumPathStart.Length)) : new string[0]);
      }
    }

    private void HandleAlbum(HttpListenerContext context, string[] names)
    {
      string method = context.Request.HttpMethod;
      if (method == "GET" && names.Length == 1 && albums.ContainsKey(names[0]))
      {
        string baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + PhotoPathStart + Uri.EscapeDataString(names[0]) + "/";
        WriteFeed(context, AlbumUrl(context.Request, names[0]), albums[names[0]].Select(photo => new XElement(Atom + "entry",
          new XElement(Atom + "id", Uri.EscapeDataString(photo)),
          new XElement(Atom + "title", photo),
          new XElement(Media + "group",
            new XElement(Media + "title", photo),
            new XElement(Media + "content", new XAttribute("url", baseUrl + Uri.EscapeDataString(photo)))))));
      }
      else if (method == "DELETE" && names.Length == 3 && names[1] == "photoid" && HasPhoto(names[0], names[2]))
      {
        albums[names[0]].Remove(names[2]);
        Write(context, 200, "text/plain", "Deleted.");
      }
      else
      {
        Write(context, 404, "text/plain", "Not found.");
      }
    }

    private void IssueToken(HttpListenerContext context, NameValueCollection form)
    {
      string accessToken = NewToken();
      string refreshToken = form["refresh_token"];
      // Unlike Google's token endpoint, which takes an authorization code only once and checks the
      // client id and secret against a registered client, this stub takes the same code any number
      // of times. It also accepts any non-empty client id, secret and redirect URI.
      if (form["grant_type"] == "authorization_code" && (form["code"] == AuthorizationCode || form["code"] == OtherScopeAuthorizationCode) &&
        !string.IsNullOrEmpty(form["client_id"]) && !string.IsNullOrEmpty(form["client_secret"]) &&
        !string.IsNullOrEmpty(form["redirect_uri"]))
      {
        refreshToken = NewToken();
        accessTokenOfRefreshToken[refreshToken] = accessToken;
        if (form["code"] == OtherScopeAuthorizationCode)
        {
          otherScopeRefreshTokens.Add(refreshToken);
        }
        // The stub reports a one-hour lifetime but never expires a token by time; only a refresh
        // replaces it.
        WriteJson(context, 200, new { access_token = accessToken, expires_in = 3600, token_type = "Bearer", refresh_token = refreshToken });
      }
      else if (form["grant_type"] == "refresh_token" && refreshToken != null &&
        accessTokenOfRefreshToken.ContainsKey(refreshToken))
      {
        // A refresh here overwrites the stored access token, so the previous one draws 401 at
        // once, whereas Google's earlier access tokens stay valid until they expire.
        accessTokenOfRefreshToken[refreshToken] = accessToken;
        WriteJson(context, 200, new { access_token = accessToken, expires_in = 3600, token_type = "Bearer" });
      }
      else
      {
        WriteJson(context, 400, new { error = "invalid_grant" });
      }
    }

    private bool HasPhoto(string album, string photo)
    {
      return albums.ContainsKey(album) && albums[album].Contains(photo);
    }

    private static string[] Names(string path)
    {
      return path.Split('/').Select(Uri.UnescapeDataString).ToArray();
    }

    private static string AlbumUrl(HttpListenerRequest request, string album)
    {
      return request.Url.GetLeftPart(UriPartial.Authority) + AlbumPathStart + Uri.EscapeDataString(album);
    }

    private static string NewToken()
    {
      return Guid.NewGuid().ToString("N");
    }

    private static void WriteFeed(HttpListenerContext context, string id, IEnumerable<XElement> entries)
    {
      var feed = new XElement(Atom + "feed",
        new XAttribute(XNamespace.Xmlns + "gphoto", GPhoto), new XAttribute(XNamespace.Xmlns + "media", Media),
        new XElement(Atom + "id", id), entries);
      Write(context, 200, "application/atom+xml", feed.ToString());
    }

    private static void WriteJson(HttpListenerContext context, int status, object value)
    {
      Write(context, status, "application/json", JsonSerializer.Serialize(value));
    }

    private static void Write(HttpListenerContext context, int status, string contentType, string body)
    {
      Write(context, status, contentType, Encoding.UTF8.GetBytes(body));
    }

    private static void Write(HttpListenerContext context, int status, string contentType, byte[] body)
    {
      HttpListenerResponse response = context.Response;
      response.StatusCode = status;
      response.ContentType = contentType;
      if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
      {
        response.AddHeader("Content-Encoding", "gzip");
        using (var gzip = new GZipStream(response.OutputStream, CompressionLevel.Fastest, true))
        {
          gzip.Write(body, 0, body.Length);
        }
        return;
      }
      response.ContentLength64 = body.Length;
      response.OutputStream.Write(body, 0, body.Length);
    }
  }
}
