/*
 * Tests connectivity by sending a GET to a fixed Uri and reports true only for a 200 OK status.
 */
using System;

namespace OnlineServicesClients
{
    public static class InternetManager {
        #region FIELDS
        private readonly static Uri uri = new Uri("http://www.google.com");

        #endregion

        #region METHODS
        public static bool CheckInternetConnection() {
            HttpRequestSettings requestSettings = new HttpRequestSettings(RequestType.Get, uri);

            try {
                using (System.Net.HttpWebResponse response = HttpRequests.GetResponse(requestSettings)) {
                    return response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            } catch {
                return false;
            }
        }
        #endregion
    }
}
