using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PicasaWebStub;
using Xunit;

// The tests share the stand-in's port and change process-wide settings: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnlineServicesClients.Tests
{
  /// <summary>
  /// Starts a fresh stand-in for each test, on the one port that PICASA_SERVER names for the whole run
  /// </summary>
  public abstract class StandIn : IDisposable
  {
    protected static readonly int Port = FreePort();
    protected static readonly string Folder = Path.Combine(Path.GetTempPath(), "picasa-albums-" + Guid.NewGuid().ToString("N"));
    protected readonly PicasaWebServer Server;

    /// <summary>
    /// Runs before the first test creates a client, so PICASA_SERVER is set before PicasaConstants
    /// reads it.
    /// </summary>
    static StandIn()
    {
      Environment.SetEnvironmentVariable("PICASA_SERVER", "http://127.0.0.1:" + Port);
      Directory.CreateDirectory(Path.Combine(Folder, "Garden"));
      Directory.CreateDirectory(Path.Combine(Folder, "Holidays"));
      File.WriteAllBytes(Path.Combine(Folder, "Garden", "rose.png"), new byte[] { 1, 2, 3 });
      File.WriteAllBytes(Path.Combine(Folder, "Garden", "tulip.png"), new byte[] { 4, 5 });
      File.WriteAllBytes(Path.Combine(Folder, "Holidays", "beach.png"), new byte[] { 6 });
    }

    protected StandIn()
    {
      Server = new PicasaWebServer(Folder, Port);
      Server.Start();
    }

    public void Dispose()
    {
      Server.Dispose();
    }

    protected static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }
}
