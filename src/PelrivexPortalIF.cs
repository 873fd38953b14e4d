/*
 * Client for a portal web API. Each public method builds a relative request URI, or for
 * SetTageswechselzeit a JSON body, and sends it through getData or postData against a base address
 * read from the app settings. On success the deserialized body is stored in one of the public
 * properties, and the HTTP status code is returned. Callers await a method, check the code, then
 * read the matching property; on failure that property keeps its previous value. The helpers never
 * throw: a timeout becomes status 999 and any other exception becomes BadRequest.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NLog;
using X3000_ControlCenterCommon;

namespace X3000_ControlCenterFunction
{
    public class PelrivexPortalIF
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");
        /// <summary>
        /// Falls back to the fixed default address when the PortalBaseUri setting is absent. Every
        /// request and the IsAlive probe are resolved against this value.
        /// </summary>
        private string _baseUri = System.Configuration.ConfigurationManager.AppSettings["PortalBaseUri"] ?? "https://portal.example";

        public PelrivexPortalIF()
        {
            // Starts as an empty dictionary, so callers can enumerate Versions before
            // GetAllVersions or GetVersions has succeeded.
            Versions = new Dictionary<int, string>();
        }

        public int KundenNummer { get; private set; }
        public int ZeilenNummer { get; private set; }
        public string Lizenznummer { get; private set; }
        public HaendlerInfo HaendlerInformation { get; private set; }
        public UpdateInfo UpdateInformation { get; private set; }
        public string Version { get; private set; }
        public Dictionary<int, string> Versions { get; private set; }

        /// <summary>
        /// Each read makes a fresh, blocking network request through isDomainAlive; nothing is
        /// cached.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return isDomainAlive();
            }
        }

        #region Web Server access

        /// <summary>
        /// UpdateInformation is replaced only on a success status; any other code leaves the
        /// earlier value in place.
        /// </summary>
        public async Task<HttpStatusCode> GetUpdateInfo(int kundennr, int zeilennr)
        {
            var response = await getData("/api/ControlCenter/GetUpdateInfo?kundennr=" + kundennr + "&zeilennr=" + zeilennr);
            if (response.IsSuccessStatusCode)
            {
                Task<UpdateInfo> resultTask = response.Content.ReadAsAsync<UpdateInfo>();
                resultTask.Wait();
                UpdateInformation = resultTask.Result;
            }
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> GetVersionString(int id)
        {
            var response = await getData("/api/ControlCenter/GetVersionString?id=" + id);
            if (response.IsSuccessStatusCode)
            {
                Task<string> resultTask = response.Content.ReadAsAsync<string>();
                resultTask.Wait();
                Version = resultTask.Result;
            }
            return response.StatusCode;
        }

        /// <summary>
        /// GetAllVersions and GetVersions both write Versions, so whichever call completes last
        /// decides its contents.
        /// </summary>
        public async Task<HttpStatusCode> GetAllVersions()
        {
            var response = await getData("/api/ControlCenter/GetVersions");
            if (response.IsSuccessStatusCode)
            {
                Task<Dictionary<int, string>> resultTask = response.Content.ReadAsAsync<Dictionary<int, string>>();
                resultTask.Wait();
                Versions = resultTask.Result;
            }
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> GetVersions(int kundennr, int zeilennr)
        {
            var response = await getData("/api/ControlCenter/GetVersionsByCustomer?kundennr=" + kundennr + "&zeilennr= " + zeilennr);
            if (response.IsSuccessStatusCode)
            {
                Task<Dictionary<int, string>> resultTask = response.Content.ReadAsAsync<Dictionary<int, string>>();
                resultTask.Wait();
                Versions = resultTask.Result;
            }
            return response.StatusCode;
        }


        public async Task<HttpStatusCode> GetKundenNr_ZeilenNr(string lizenzname)
        {
            // The whole lizenzname is escaped, so characters such as '&', '+', '#' or '%' reach
            // the portal unchanged as part of this one parameter.
            HttpResponseMessage response = await getData("/api/ControlCenter/KundennrZeilennr?lizenzname=" + Uri.EscapeDataString(lizenzname));
            if (response.IsSuccessStatusCode)
            {
                Task<int[]> resultTask = response.Content.ReadAsAsync<int[]>();
                resultTask.Wait();
                var result = resultTask.Result;
                // Only a two-element array is accepted, for example [1234, 2], which gives
                // KundenNummer 1234 and ZeilenNummer 2. Any other length leaves both properties
                // unchanged while the success status is still returned.
                if(result.Length == 2)
                {
                    KundenNummer = result[0];
                    ZeilenNummer = result[1];
                }
            }
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> SetUpdateComplete(int kundennr, int zeilennr, string version)
        {
            var response = await getData("/api/ControlCenter/UpdateCompleted?kundennr=" + kundennr + "&zeilennr=" + zeilennr + "&version=" + version);
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> GetLizenznummer(int kundennr, int zeilennr)
        {
            HttpResponseMessage response = await getData("/api/ControlCenter/GetLicenseNumber?kundennr=" + kundennr + "&zeilennr= " + zeilennr);
            if (response.IsSuccessStatusCode)
            {
                Task<string> resultTask = response.Content.ReadAsAsync<string>();
                resultTask.Wait();
                Lizenznummer = resultTask.Result;
            }
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> SetTageswechselzeit(int kundennr, int zeilennr, int tageswechseluhrzeit)
        {
            // The time is packed as hhmm: 630 splits into hour 6 and minute 30, and 2359 into 23
            // and 59.
            int hour = tageswechseluhrzeit / 100;
            int min = tageswechseluhrzeit % 100;
            // An hour above 23 or a minute above 59, for example 2460, makes this constructor
            // throw ArgumentOutOfRangeException before any request is sent. The date is fixed at 1
            // January 1900; only hour and minute vary.
            DateTime time = new DateTime(1900, 1, 1, hour, min, 0);
            // The anonymous type's member names become the JSON keys kundennr, zeilennr and
            // tageswechseluhrzeit in the posted body.
            var anon = new { kundennr, zeilennr, tageswechseluhrzeit = time };
            HttpResponseMessage response = await postData("/api/ControlCenter/SetTageswechselZeit", anon);
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> DeleteTageswechselzeit(int kundennr, int zeilennr)
        {
            HttpResponseMessage response = await getData("/api/ControlCenter/DeleteTageswechselZeit?kundennr=" + kundennr + "&zeilennr=" + zeilennr);
            return response.StatusCode;
        }

        public async Task<HttpStatusCode> GetHaendlerInfo(int kundennummer)
        {
            HttpResponseMessage response = await getData("/api/ControlCenter/GetHaendlerInfo?kundennr=" + kundennummer);
            if (response.IsSuccessStatusCode)
                HaendlerInformation = await response.Content.ReadAsAsync<HaendlerInfo>();

            return response.StatusCode;
        }

        /// <summary>
        /// A new HttpClient is created and disposed per request, with a 10-second timeout.
        /// Non-success responses from the server are returned unchanged; only exceptions are turned
        /// into synthetic responses.
        /// </summary>
        private async Task<HttpResponseMessage> getData(string requestUri)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    logger.Debug("GET: <-- " + _baseUri + requestUri);
                    httpClient.BaseAddress = new Uri(_baseUri);
                    httpClient.Timeout = new TimeSpan(0, 0, 0, 10, 0);
                    // HttpClient reports the timeout as TaskCanceledException, which the first
                    // catch turns into status 999.
                    return await httpClient.GetAsync(requestUri);
                }
            }
            catch (TaskCanceledException ex)
            {
                logger.Error(ex, "GET Request failed");
                // 999 lies outside the standard status range, so callers can tell a timeout apart
                // from a real server reply or from the BadRequest used for other failures.
                return new HttpResponseMessage() { StatusCode = (HttpStatusCode)999 };
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GET Request failed");
                // Covers exceptions such as an invalid base URI or a network error; these are
                // reported as 400 even though no server answered.
                return new HttpResponseMessage() { StatusCode = System.Net.HttpStatusCode.BadRequest };
            }
        }

        private async Task<HttpResponseMessage> postData(string requestUri, Object value)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // Logs the runtime type of the body; a null body is logged as System.String
                    // because of the fallback to an empty string.
                    logger.Debug("POST: " + (value ?? "").GetType()?.ToString() + " --> " + _baseUri + requestUri);
                    httpClient.BaseAddress = new Uri(_baseUri);
                    httpClient.Timeout = new TimeSpan(0, 0, 0, 10, 0);
                    // The value is serialized as JSON by the System.Net.Http formatting
                    // extensions.
                    return await httpClient.PostAsJsonAsync(requestUri, value);
                }
            }
            catch (TaskCanceledException ex)
            {
                logger.Error(ex, "GET Request failed");
                return new HttpResponseMessage() { StatusCode = (HttpStatusCode)999 };
            }
            catch (Exception ex)
            {
                logger.Error(ex, "POST Request failed");
                return new HttpResponseMessage() { StatusCode = System.Net.HttpStatusCode.BadRequest };
            }
        }

        /// <summary>
        /// The domain is reported as alive only if a stream to the base address can be opened.
        /// WebClient throws WebException for HTTP error statuses too, so those also return false,
        /// logged at Debug level only.
        /// </summary>
        private bool isDomainAlive()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(_baseUri))
                    return true;
            }
            catch (Exception ex)
            {
                logger.Debug(ex, "Doamin '" + _baseUri + "' is dead.");
                return false;
            }
        }

        #endregion
    }
}
