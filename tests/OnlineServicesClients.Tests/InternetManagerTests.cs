using System.Net;
using Xunit;

namespace OnlineServicesClients.Tests
{
  public class InternetManagerTests : StandIn
  {
    [Fact]
    public void CheckInternetConnectionTellsWhetherTheProxyAnswers()
    {
      IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
      try
      {
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        Assert.True(InternetManager.CheckInternetConnection());
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
        Assert.False(InternetManager.CheckInternetConnection());
      }
      finally
      {
        // The proxy is process-wide, so it is restored even when an assertion fails.
        WebRequest.DefaultWebProxy = defaultProxy;
      }
    }
  }
}
