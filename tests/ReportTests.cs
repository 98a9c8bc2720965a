using System;
using System.Net.Http;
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

        [Fact]
        public void ReportPageShowsThePaymentsOfRk7sCurrentShiftPerPaySystem()
        {
            var order = Guid.NewGuid();
            string token = _dll.GuestToken();
            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(1, order, 301, StartedDll.Payments(150), StartedDll.Cards(token), 7), out _));
            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(3, order, 301, StartedDll.Payments(50), StartedDll.Cards(), 7), out _));

            string page = Report();
            Assert.StartsWith("<html>Смена 7\n\n<h4>SENDY\n\n", page);
            Assert.Single(Regex.Matches(page, "<h4>"));
            Assert.Contains("Offline\nКоличество: 1\nСумма: 150\n\n", page);
            Assert.Contains("Reversal\nКоличество: 1\nСумма: 50\n\n", page);
            Assert.Contains("Всего заказов: 2\nНа общую сумму: 100\n", page);
            Assert.EndsWith("</html>", page);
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
