namespace OnlineServicesClients
{
  /// <summary>
  /// Types of http requests
  /// </summary>
  public enum RequestType
  {
    Get,
    Post,
    /// <summary>
    /// Only the photo deletion request uses this.
    /// </summary>
    Delete
  }
}
