/*
 * Signs in with the authorization code from the command line, then uses both the blocking calls
 * and the Begin/End pairs of PicasaWebClient. It lists the albums twice and downloads the first
 * photo of each album. It then deletes the first photo of the first album and lists the albums
 * again. A PicasaWebClientException from any step ends the run with its message.
 */
using System;
using System.Collections.Generic;
using OnlineServicesClients;

namespace PicasaWebExample
{
  /// <summary>
  /// Runs every job of the library, signed in with the authorization code given as the argument
  /// </summary>
  internal static class Program
  {
    private static void Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.Error.WriteLine("usage: PicasaWebExample AUTHORIZATION_CODE");
        return;
      }
      Console.WriteLine("Internet connection: {0}", InternetManager.CheckInternetConnection());
      var client = new PicasaWebClient("PicasaWebExample", "example-client-id", "example-client-secret", "urn:ietf:wg:oauth:2.0:oob");
      try
      {
        // The IAsyncResult goes straight into EndAuthenticate, so sign-in finishes as one blocking
        // step before the album requests that need its tokens.
        client.EndAuthenticate(client.BeginAuthenticate(args[0], null, null));
        Console.WriteLine("Signed in.");
        PrintAlbums("Albums", client.RetrieveAlbums());
        List<PicasaWebAlbum> albums = client.EndRetrieveAlbums(client.BeginRetrieveAlbums(null, null));
        PrintAlbums("Albums, listed asynchronously", albums);
        foreach (PicasaWebAlbum album in albums)
        {
          // DownloadPhoto is called on the class rather than on the signed-in client, and it is
          // given the photo's content address.
          PicasaWebPhoto photo = client.RetrievePhoto(album.Url, 0);
          Console.WriteLine("{0}: first photo {1}, {2} bytes", album.Title, photo.Title, PicasaWebClient.DownloadPhoto(photo.Url).Length);
        }
        // The delete call takes the photo's EditUrl, not the Url used for downloading.
        PicasaWebPhoto deleted = client.RetrievePhoto(albums[0].Url, 0);
        client.EndDeletePhoto(client.BeginDeletePhoto(deleted.EditUrl, null, null));
        Console.WriteLine("Deleted {0} from {1}.", deleted.Title, albums[0].Title);
        PrintAlbums("Albums after the deletion", client.RetrieveAlbums());
      }
      catch (PicasaWebClientException exception)
      {
        Console.WriteLine("Picasa Web error: {0}", exception.Message);
      }
    }

    private static void PrintAlbums(string heading, List<PicasaWebAlbum> albums)
    {
      Console.WriteLine("{0}:", heading);
      foreach (PicasaWebAlbum album in albums)
      {
        Console.WriteLine("  {0} ({1}): {2} photos, {3}", album.Title, album.Description, album.PhotosNumber, album.Url);
      }
    }
  }
}
