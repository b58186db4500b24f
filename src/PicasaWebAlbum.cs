/*
 * A read-only description of one web photo album, holding its title, url, description and photo
 * count as passed to the constructor.
 */
namespace OnlineServicesClients {
    public sealed class PicasaWebAlbum {
        #region FIELDS
        private readonly string title;
        private readonly string url;
        private readonly string description;
        private readonly int photosNumber;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Values are stored as given with no checks, so any of the strings may be null and the
        /// count may be negative.
        /// </summary>
        public PicasaWebAlbum(string title, string url, string description, int photosNumber) {
            this.title = title;
            this.url = url;
            this.description = description;
            this.photosNumber = photosNumber;
        }
        #endregion

        #region PROPERTIES
        public string Title {
            get { return title; }
        }

        public string Url {
            get { return url; }
        }

        public string Description {
            get { return description; }
        }

        public int PhotosNumber {
            get { return photosNumber; }
        }
        #endregion
    }
}
