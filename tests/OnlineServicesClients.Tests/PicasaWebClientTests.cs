using System;
using System.Linq;
using Xunit;

namespace OnlineServicesClients.Tests
{
  public class PicasaWebClientTests : StandIn
  {
    private PicasaWebClient SignedInClient(string authorizationCode = null)
    {
      var client = new PicasaWebClient("Tests", "client-id", "client-secret", "urn:ietf:wg:oauth:2.0:oob");
      client.EndAuthenticate(client.BeginAuthenticate(authorizationCode ?? Server.AuthorizationCode, null, null));
      return client;
    }

    private static string Describe(System.Collections.Generic.List<PicasaWebAlbum> albums)
    {
      return string.Join("; ", albums.Select(album => album.Title + " (" + album.Description + ") " + album.PhotosNumber));
    }

    [Fact]
    public void AuthenticateSetsTokensOnlyForTheIssuedCode()
    {
      PicasaWebClient client = SignedInClient();
      Assert.False(string.IsNullOrEmpty(client.AccessToken));
      Assert.False(string.IsNullOrEmpty(client.RefreshToken));
      var stranger = new PicasaWebClient("Tests", "client-id", "client-secret", "urn:ietf:wg:oauth:2.0:oob");
      Assert.Throws<PicasaWebClientException>(() => stranger.EndAuthenticate(stranger.BeginAuthenticate("wrong", null, null)));
    }

    [Fact]
    public void RetrieveAlbumsListsTheFolderAndRefreshesAStaleToken()
    {
      PicasaWebClient client = SignedInClient();
      Assert.Equal("Garden (rose.png, tulip.png) 2; Holidays (beach.png) 1", Describe(client.RetrieveAlbums()));
      client.AccessToken = "stale";
      Assert.Equal(2, client.RetrieveAlbums().Count);
      Assert.NotEqual("stale", client.AccessToken);
      client.AccessToken = "stale";
      // With the refresh token also unknown, the refresh gets invalid_grant and the listing must
      // fail.
      client.RefreshToken = "bad";
      Assert.Throws<PicasaWebClientException>(() => client.RetrieveAlbums());
    }

    [Fact]
    public void BeginRetrieveAlbumsListsTheFolderAndRefreshesAStaleToken()
    {
      PicasaWebClient client = SignedInClient();
      Assert.Equal("Garden (rose.png, tulip.png) 2; Holidays (beach.png) 1",
        Describe(client.EndRetrieveAlbums(client.BeginRetrieveAlbums(null, null))));
      client.AccessToken = "stale";
      Assert.Equal(2, client.EndRetrieveAlbums(client.BeginRetrieveAlbums(null, null)).Count);
      client.AccessToken = "stale";
      client.RefreshToken = "bad";
      Assert.Throws<PicasaWebClientException>(() => client.EndRetrieveAlbums(client.BeginRetrieveAlbums(null, null)));
      client = SignedInClient(Server.OtherScopeAuthorizationCode);
      IAsyncResult refused = client.BeginRetrieveAlbums(null, null);
      // Even on a 403 the operation must complete within ten seconds; only EndRetrieveAlbums
      // reports the failure.
      Assert.True(refused.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
      Assert.Throws<PicasaWebClientException>(() => client.EndRetrieveAlbums(refused));
    }

    [Fact]
    public void RetrievePhotoReadsThePhotoAtTheIndex()
    {
      PicasaWebClient client = SignedInClient();
      string albumUrl = client.RetrieveAlbums()[0].Url;
      PicasaWebPhoto photo = client.RetrievePhoto(albumUrl, 1);
      Assert.Equal("tulip.png", photo.Title);
      Assert.EndsWith("/photos/Garden/tulip.png", photo.Url);
      Assert.Equal(albumUrl + "/photoid/tulip.png", photo.EditUrl);
      // Garden holds two photos, so index 2 is past the end and yields null rather than an
      // exception.
      Assert.Null(client.RetrievePhoto(albumUrl, 2));
    }

    [Fact]
    public void DownloadPhotoReturnsTheFileBytes()
    {
      PicasaWebClient client = SignedInClient();
      PicasaWebPhoto photo = client.RetrievePhoto(client.RetrieveAlbums()[0].Url, 0);
      // StandIn wrote rose.png as the bytes 1, 2, 3.
      Assert.Equal(new byte[] { 1, 2, 3 }, PicasaWebClient.DownloadPhoto(photo.Url));
    }

    [Fact]
    public void DeletePhotoRemovesItAlsoAfterARefresh()
    {
      PicasaWebClient client = SignedInClient();
      string albumUrl = client.RetrieveAlbums()[0].Url;
      PicasaWebPhoto rose = client.RetrievePhoto(albumUrl, 0);
      PicasaWebPhoto tulip = client.RetrievePhoto(albumUrl, 1);
      client.EndDeletePhoto(client.BeginDeletePhoto(rose.EditUrl, null, null));
      Assert.Equal(1, client.RetrieveAlbums()[0].PhotosNumber);
      client.AccessToken = "stale";
      client.EndDeletePhoto(client.BeginDeletePhoto(tulip.EditUrl, null, null));
      Assert.Equal(0, client.RetrieveAlbums()[0].PhotosNumber);
      Assert.Throws<PicasaWebClientException>(() => client.EndDeletePhoto(client.BeginDeletePhoto(rose.EditUrl, null, null)));
      PicasaWebPhoto beach = client.RetrievePhoto(client.RetrieveAlbums()[1].Url, 0);
      // A client signed in with the other-scope code is refused with 403 on this delete.
      IAsyncResult refused = SignedInClient(Server.OtherScopeAuthorizationCode).BeginDeletePhoto(beach.EditUrl, null, null);
      Assert.True(refused.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
      Assert.Throws<PicasaWebClientException>(() => client.EndDeletePhoto(refused));
      // Holidays still counts beach.png, so the refused delete changed nothing.
      Assert.Equal(1, client.RetrieveAlbums()[1].PhotosNumber);
    }
  }
}
