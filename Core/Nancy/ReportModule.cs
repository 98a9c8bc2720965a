/*
 * Serves a GET route "report.txt" that asks the RK7 XML interface for the current common shift
 * number and, when there is one, builds a shift report from the Sendy service and returns it as
 * HTML. The constructor loads the terminal config and sets up one shared HTTP client. The route
 * handler then calls GetCurrentShift, PrintReport and HtmlTag in that order.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Nancy;
using JALREREN.Rk7.Xml;
using JALREREN.Rk7.Xml.QueryCreator;

using Core.XmlInterface;
using Core.XmlInterface.Models;
using NLog;
using Core.Configuration;
using Core.Sendy.Services;
using Core.Sendy.Models.Responses;
using Nancy.Responses;

namespace Core.Nancy
{
    public class ReportModule : NancyModule
    {
        static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        TerminalConfig _Config;
        /// <summary>
        /// This client is static and is created only while it is still null, so its base address
        /// and credentials come from the config loaded by the first instance. Later instances do
        /// not change it.
        /// </summary>
        static HttpClient _XmlHttpClient;

        public ReportModule()
        {
            _Config = TerminalConfig.LoadConfig() ?? new TerminalConfig();

            _XmlHttpClient = _XmlHttpClient ?? new HttpClient()
            {
                BaseAddress = new Uri(String.Format("https://{0}:{1}/rk7xmlmod",
                _Config.XmlInterfaceIp,
                _Config.XmlInterfacePort)),
                DefaultRequestHeaders =
                {
                    Authorization = Rk7Api.GetAuthHeader(_Config.XmlInterfaceUser, _Config.XmlInterfacePassword)
                },
            };

            Get["report.txt", true] = async (parameters, ct) =>
            {
                var shift = await GetCurrentShift();

                // When there is no shift number, the handler returns null instead of a report.
                return shift.HasValue
                    ? new TextResponse(HtmlTag(await PrintReport(shift.Value)), "text/html; charset=utf-8")
                    : null;
            };
        }

        private string HtmlTag(string content)
        {
            // AppendLine in PrintReport ends each line with Environment.NewLine, so this turns
            // every report line into a br break.
            return "<html>" + content.Replace(Environment.NewLine, "<br>") + "</html>";
        }

        private async Task<long?> GetCurrentShift()
        {
            var rk7Api = new Rk7Api(_XmlHttpClient);
            var shiftQuery = await rk7Api.GetDataFromXmlInterface<RK7QueryResult<SystemInfo>>(XmlQueryCreator.AnyCmd("SYSTEM_INFO"));

            // If data comes back but has no cash group, this throws instead of reporting a missing
            // shift.
            if (shiftQuery.AnyData != null && shiftQuery.AnyData.CashGroup == null)
            {
                throw new Exception("Рабочий стол миканский. Токен не работает!");
            }

            // This is null when any link in the chain is missing, and the route treats that as no
            // shift.
            return shiftQuery.AnyData?.CommonShift?.ShiftNum;
        }

        private async Task<string> PrintReport(long shift)
        {
            var sendy = new SendyService(null, this._Config);

            var report = await sendy.GetReport(shift);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format("Смена {0}", shift));
            sb.AppendLine();
            string previous = string.Empty;

            report.Groups?.ForEach(e =>
            {
                if (e == null)
                    return;

                // A header is written only when System differs from the previous group, so groups
                // that share a System get a single header only if they are adjacent. Null groups
                // are skipped and leave previous unchanged.
                if (previous != e.System)
                {
                    sb.AppendLine("<h4>" + e.System.ToUpper() + "</h4>");
                    sb.AppendLine();

                    previous = e.System;
                }

                sb.AppendLine(e.Description);
                sb.AppendLine("Количество: " + e.Invoices);
                // Amounts are divided by 100, so 12345 prints as 123.45, using the current
                // culture's decimal separator.
                sb.AppendLine(string.Format("Сумма: {0}", (e.Amount / 100.0)));
                sb.AppendLine();
            });

            sb.AppendLine(string.Format("Всего заказов: {0}", report.Invoices));
            sb.AppendLine(string.Format("На общую сумму: {0}", (report.Amount / 100.0)));
            sb.AppendLine();
            // The closing line is the local time when the report was built.
            sb.AppendLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

            return sb.ToString();
        }
    }
}
