/*
 * Reads the report page that the dll serves over HTTP, after a sale and a return in shift 7. The
 * test checks the page's exact layout, its per-system groups and totals, and that reloading it
 * adds no lasting connections to the Rk7 or Sendy ports. A second test stops the dll with Done,
 * and restarts it with Init in a finally block, so that the rest of the "dll" collection finds it
 * running.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Ralvavio.Fennovex.Example;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    [Collection("dll")]
    public class ReportTests
    {
        private readonly StartedDll _dll;

        public ReportTests(StartedDll dll)
        {
            _dll = dll;
        }

        private string Report()
        {
            using (var client = new HttpClient())
                return client.GetStringAsync($"http://localhost:{_dll.ReportPort}/report.txt").GetAwaiter().GetResult();
        }

        /// <summary>The open connections of this machine to the port.</summary>
        private static int Connections(int port)
        {
            // Counts established TCP connections of the whole machine whose remote port is the
            // given one, so those of any process count too.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(connection => connection.RemoteEndPoint.Port == port && connection.State == TcpState.Established);
        }

        [Fact]
        public void ReportPageShowsThePaymentsOfRk7sCurrentShiftPerPaySystem()
        {
            var order = Guid.NewGuid();
            string token = _dll.GuestToken();
            // Kinds 1 and 3 are the Sale and Return codes of PaymentTests; both checks pass 7, the
            // shift that the page must name.
            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(1, order, 301, StartedDll.Payments(150), StartedDll.Cards(token), 7), out _));
            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(3, order, 301, StartedDll.Payments(50), StartedDll.Cards(), 7), out _));

            string page = Report();
            Assert.StartsWith("<html>Смена 7<br><br><h4>SENDY</h4><br><br>", page);
            Assert.Single(Regex.Matches(page, "<h4>"));
            Assert.Contains("Offline<br>Количество: 1<br>Сумма: 150<br><br>", page);
            Assert.Contains("Reversal<br>Количество: 1<br>Сумма: 50<br><br>", page);
            // These figures agree with SendyServer's session report, where a Reversal counts
            // negative: 150 − 50 = 100 over 2 invoices.
            Assert.Contains("Всего заказов: 2<br>На общую сумму: 100<br>", page);
            Assert.DoesNotContain("\n", page);
            Assert.EndsWith("</html>", page);

            int rk7 = Connections(StartedDll.Rk7Port), sendy = Connections(_dll.SendyPort);
            for (int i = 0; i < 5; i++)
                Report();
            // Five more loads may not add Rk7 connections and may add at most one to the Sendy
            // port.
            Assert.InRange(Connections(StartedDll.Rk7Port), 0, rk7);
            Assert.InRange(Connections(_dll.SendyPort), 0, sendy + 1);
        }

        [Fact]
        public void DoneStopsTheReportPage()
        {
            Assert.Contains("Смена 7", Report());
            Dll.Done();
            try
            {
                Assert.Throws<HttpRequestException>(() => Report());
            }
            finally
            {
                Dll.Init();
            }
        }
    }
}
