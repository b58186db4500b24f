// Stand-in for the Picasa Web servers: serves a folder of albums on a port until stopped.
using System;
using System.Threading;

namespace PicasaWebStub
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.Error.WriteLine("usage: PicasaWebStub FOLDER [PORT]");
        return 1;
      }
      int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
      using (var server = new PicasaWebServer(args[0], port))
      {
        server.Start();
        Console.WriteLine("Picasa Web stand-in on port {0}; authorization code: {1}", port, server.AuthorizationCode);
        Thread.Sleep(Timeout.Infinite);
      }
      return 0;
    }
  }
}
