using System;

namespace OnlineServicesClients
{
    public static class InternetManager {
        #region FIELDS
        private readonly static Uri uri = new Uri("http://www.google.com");

        #endregion

        #region METHODS
        public static bool CheckInternetConnection() {
            RequestType type = RequestType.Get;
            HttpRequestSettings requestResult = new HttpRequestSettings(type, uri);

            try {
                using (System.Net.HttpWebResponse response = HttpRequests.GetResponse(requestResult)) {
                    return response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            } catch {
                return false;
            }
        }
        #endregion
    }
}
