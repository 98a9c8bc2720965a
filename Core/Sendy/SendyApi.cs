/*
 * Calls the payment service's JSON API for terminals, sessions and invoices. Every public method
 * builds a relative path under terminals/{number} and hands it, with an optional body, to Send,
 * which sends JSON, bounds the call by a timeout in seconds and either deserializes the reply or
 * throws SendyException. All instances share one static HttpClient, set up by the first
 * constructor from TerminalConfig; later instances and later config changes leave it as it is.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Configuration;
using Core.Sendy.Models.Requests;
using Core.Sendy.Models.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SendyClient
{
    /// <summary>
    /// JSON-клиент платёжного сервиса по адресу SendyUrl; все экземпляры делят один HTTP-клиент.
    /// </summary>
    public class SendyApi
    {
        private static HttpClient _client;

        public SendyApi()
        {
            if (_client != null)
                return;

            var config = TerminalConfig.LoadConfig() ?? new TerminalConfig();
            var handler = new HttpClientHandler { UseProxy = config.UseProxy };
            if (config.UseProxy)
                handler.Proxy = new WebProxy(config.ProxyIp, config.ProxyPort);

            // The client never times out on its own; each request is bounded instead by the
            // cancellation token made in Send.
            _client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            if (!string.IsNullOrEmpty(config.SendyUrl))
                _client.BaseAddress = new Uri(config.SendyUrl.TrimEnd('/') + "/");
        }

        #region Terminal

        /// <summary>
        /// Регистрирует терминал кодом и возвращает его настройки.
        /// </summary>
        public Task<TerminalSettings> GetSettings(string number, string code, string serialNumber, int timeout)
        {
            return Send<TerminalSettings>(HttpMethod.Post, $"terminals/{Escape(number)}/registration", new { Code = code, SerialNumber = serialNumber }, timeout);
        }

        public Task<TerminalSettings> GetTerminalSettingsByNumber(string number, int timeout)
        {
            return Send<TerminalSettings>(HttpMethod.Get, $"terminals/{Escape(number)}", null, timeout);
        }

        #endregion

        #region Sessions

        public Task<SessionReport> GetSessionStatus(string number, int session, int timeout)
        {
            return Send<SessionReport>(HttpMethod.Get, $"terminals/{Escape(number)}/sessions/{session}", null, timeout);
        }

        public Task<SessionReport> GetSessionWithReport(string number, long session, bool close, Printer printer, int timeout)
        {
            // close and printer go in the query string, written by interpolation as True or False
            // and as the enum value's text.
            return Send<SessionReport>(HttpMethod.Get, $"terminals/{Escape(number)}/sessions/{session}/report?close={close}&printer={printer}", null, timeout);
        }

        #endregion

        #region Invoices

        /// <summary>
        /// Онлайн-счёт: гость оплачивает его по QR.
        /// </summary>
        public Task<InvoiceResponse> CreateInvoice(string number, int sum, long invoiceNumber, int session, int lifeTime, PayType payType, int timeout)
        {
            // The pay type is sent as its name string.
            return Send<InvoiceResponse>(HttpMethod.Post, $"terminals/{Escape(number)}/invoices",
                new { Number = invoiceNumber, Amount = sum, Session = session, LifeTime = lifeTime, PayType = payType.ToString() }, timeout);
        }

        /// <summary>
        /// Счёт, оплачиваемый токеном гостя.
        /// </summary>
        public Task<InvoiceResponse> CreateInvoiceWithGuestToken(string number, int sum, long invoiceNumber, string token, int session, int timeout)
        {
            // Carries the guest token in place of LifeTime and PayType.
            return Send<InvoiceResponse>(HttpMethod.Post, $"terminals/{Escape(number)}/invoices",
                new { Number = invoiceNumber, Amount = sum, Session = session, GuestToken = token }, timeout);
        }

        public Task<InvoiceResponse> GetInvoiceInfo(string number, long invoiceNumber, int timeout)
        {
            return Send<InvoiceResponse>(HttpMethod.Get, $"terminals/{Escape(number)}/invoices/{invoiceNumber}", null, timeout);
        }

        public Task CancelInvoice(string number, long invoiceNumber, int timeout)
        {
            // The reply is parsed as any JSON and dropped; only a failure, thrown by Send, reaches
            // the caller.
            return Send<JToken>(HttpMethod.Post, $"terminals/{Escape(number)}/invoices/{invoiceNumber}/cancel", null, timeout);
        }

        /// <summary>
        /// Отмена (в день счёта) или возврат (после него) суммы счёта invoiceNumber новым счётом ourInvoiceNumber.
        /// </summary>
        public Task<InvoiceResponse> ReversalInvoice(string number, long ourInvoiceNumber, int sum, DateTime invoiceDate, long invoiceNumber, int session, int timeout)
        {
            // The original invoice's number goes in the path; the new invoice's number and the
            // original date go in the body.
            return Send<InvoiceResponse>(HttpMethod.Post, $"terminals/{Escape(number)}/invoices/{invoiceNumber}/reversal",
                new { Number = ourInvoiceNumber, Amount = sum, Date = invoiceDate, Session = session }, timeout);
        }

        #endregion

        /// <summary>
        /// A null value becomes an empty segment, so a null number yields terminals//registration.
        /// </summary>
        private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

        /// <summary>
        /// Отправляет запрос; ответ с ошибкой бросается как SendyException с кодом сервиса.
        /// </summary>
        private async Task<T> Send<T>(HttpMethod method, string path, object body, int timeout)
        {
            using (var request = new HttpRequestMessage(method, path))
            using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(timeout)))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                // SendAsync reads the whole body by default before returning, so the timeout also
                // covers the download.
                using (var response = await _client.SendAsync(request, cancellation.Token))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    // Any 2xx status counts as success; an empty body deserializes to null.
                    if (response.IsSuccessStatusCode)
                        return JsonConvert.DeserializeObject<T>(text);

                    // The HTTP status is the fallback code: a 404 whose body is
                    // {"Code":12,"Message":"..."} throws SendyException(12, ...), while a 502 with
                    // a plain-text body fails to parse, and the exception carries 502 and that
                    // text.
                    int code = (int)response.StatusCode;
                    string message = text;
                    try
                    {
                        var error = JObject.Parse(text);
                        code = error.Value<int?>("Code") ?? code;
                        message = error.Value<string>("Message") ?? message;
                    }
                    catch (JsonException) { }

                    throw new SendyException(code, message);
                }
            }
        }
    }
}
