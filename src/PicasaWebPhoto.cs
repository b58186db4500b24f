namespace OnlineServicesClients
{
  /// <summary>
  /// Picasa web client photo
  /// </summary>
  public sealed class PicasaWebPhoto
  {
    private readonly string title;
    private readonly string url;
    private readonly string editUrl;

    /// <summary>
    /// Photo title
    /// </summary>
    public string Title
    {
      get
      {
        return title;
      }
    }

    /// <summary>
    /// Photo url
    /// </summary>
    public string Url
    {
      get
      {
        return url;
      }
    }

    /// <summary>
    /// Built from the feed id and the entry id. It is the URL passed to BeginDeletePhoto.
    /// </summary>
    public string EditUrl
    {
      get
      {
        return editUrl;
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="title">Picture title</param>
    /// <param name="url">Picture url</param>
    /// <param name="editUrl">Picture edit url</param>
    public PicasaWebPhoto(string title, string url, string editUrl)
    {
      this.title = title;
      this.url = url;
      this.editUrl = editUrl;
    }
  }
}
