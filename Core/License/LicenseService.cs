/*
 * Fetches the licence bound to a restaurant from the licence server: one GET to
 * LicenseUrl/licenses with the restaurant anchor and the app id as query values, authorised with
 * the header that Rk7Api.GetAuthHeader builds, and the JSON reply read into LicenseInfo. The
 * configuration is loaded anew on each call.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Configuration;
using Core.XmlInterface;
using Newtonsoft.Json;

namespace Core.License
{
    /// <summary>
    /// Получает лицензию с сервера лицензий по адресу LicenseUrl.
    /// </summary>
    public class LicenseService
    {
        /// <summary>
        /// Идентификатор приложения для порядкового номера экземпляра лицензии.
        /// </summary>
        public static readonly string AppGuid = "{5D0C2F4E-7A1B-4C8E-9E36-2B7F1A9C4D10}";

        private readonly string _user;
        private readonly string _password;
        private readonly string _restCode;

        public LicenseService(string user, string password, string restCode)
        {
            _user = user;
            _password = password;
            _restCode = restCode;
        }

        /// <summary>
        /// Привязка лицензии к ресторану.
        /// </summary>
        public static string GetAnchor(string restCode)
        {
            return "RestCode:" + restCode;
        }

        public async Task<LicenseInfo> GetLicenseIdByAnchor()
        {
            var config = TerminalConfig.LoadConfig() ?? new TerminalConfig();

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = Rk7Api.GetAuthHeader(_user, _password);

                // Both values are escaped, so restCode 199990001 is sent as RestCode%3A199990001
                // and the braces of AppGuid become %7B and %7D; a trailing slash on LicenseUrl is
                // trimmed so none is doubled.
                var url = $"{config.LicenseUrl?.TrimEnd('/')}/licenses?anchor={Uri.EscapeDataString(GetAnchor(_restCode))}&app={Uri.EscapeDataString(AppGuid)}";
                var response = await client.GetAsync(url);
                var body = await response.Content.ReadAsStringAsync();

                // The body is read first so that a refusal's text goes into the exception with the
                // status code.
                if (!response.IsSuccessStatusCode)
                    throw new Exception($"Сервер лицензий отказал: {(int)response.StatusCode} {body}");

                return JsonConvert.DeserializeObject<LicenseInfo>(body);
            }
        }
    }
}
