using System;

namespace OnlineServicesClients
{
  /// <summary>
  /// Failure of a Picasa web client request
  /// </summary>
  public class PicasaWebClientException : Exception
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Failure message</param>
    public PicasaWebClientException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Failure message</param>
    /// <param name="innerException">Exception that caused the failure</param>
    public PicasaWebClientException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
