/*
 * Describes one HTTP request to be made. The request type and target Uri are fixed at
 * construction, while headers, post data, content type, compression and user agent are optional
 * and can be changed afterwards. No value is checked here, and unset options stay null, or false
 * for UseCompression.
 */
using System.Collections.Specialized;
using System;

namespace OnlineServicesClients {
    public sealed class HttpRequestSettings {
        #region FIELDS
        private NameValueCollection headers;
        private NameValueCollection postData;
        private string contentType;
        private bool useCompression;
        private string userAgent;

        private readonly RequestType requestType;
        private readonly Uri uri;
        #endregion

        #region CONSTRUCTORS
        public HttpRequestSettings(RequestType requestType, Uri uri) {
            this.requestType = requestType;
            this.uri = uri;
        }
        #endregion

        #region PROPERTIES
        public RequestType RequestType {
            get { return requestType; }
        }

        public Uri Uri {
            get { return uri; }
        }

        /// <summary>
        /// The collection is stored by reference, so later changes the caller makes to it show
        /// through these settings.
        /// </summary>
        public NameValueCollection HeadersCollection {
            get { return headers; }
            set { headers = value; }
        }

        public NameValueCollection PostDataCollection {
            get { return postData; }
            set { postData = value; }
        }
        public string ContentType {
            get { return contentType; }
            set { contentType = value; }
        }

        public bool UseCompression {
            get { return useCompression; }
            set { useCompression = value; }
        }

        public string UserAgent {
            get { return userAgent; }
            set { userAgent = value; }
        }
        #endregion
    }
}
