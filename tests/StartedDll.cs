using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Core.Configuration;
using Core.DB;
using Core.DB.Models;
using Core.Sendy.Models.Requests;
using Stubs;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    /// <summary>
    /// Starts the stand-ins of the payment service and the RK7 XML interface, and the DLL once, in a folder of its own,
    /// with the tests' settings file, and waits until the terminal is active. The XML interface listens on
    /// https://localhost:5444, whose certificate test.sh makes.
    /// </summary>
    public class StartedDll
    {
        public const ushort OnlineDiscountCode = 47;
        public const ushort InactiveDiscountCode = 48;
        public const string TerminalNumber = "T1";
        public const int Rk7Port = 5444;

        public readonly SendyServer Sendy;
        /// <summary>
        /// The tests rely on its current shift 7 (the report) and its restaurant code 199990001
        /// (the licence anchor).
        /// </summary>
        public readonly Rk7XmlServer Rk7 = new Rk7XmlServer(Rk7Port, "rk7", "rk7", 7, "199990001") { Log = new StringWriter() };
        public readonly int ReportPort = FreePort();
        private readonly string _sendyUrl;
        public int SendyPort => new Uri(_sendyUrl).Port;

        /// <summary>The requests that the payment service's stand-in served.</summary>
        public readonly StringWriter SendyLog = new StringWriter();

        /// <summary>The requests that the licence server's stand-in refused.</summary>
        public readonly StringWriter LicenseLog = new StringWriter();

        public StartedDll()
        {
            // Each run gets a folder of its own. Setting the current directory there puts the
            // database Sendy.db in that folder, where Rk7Tests opens it by a relative path.
            string folder = Path.Combine(Path.GetTempPath(), "fennovex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);

            _sendyUrl = $"http://localhost:{FreePort()}/";
            // The code 1111 must match the Code in the settings below, or registration is refused.
            Sendy = new SendyServer(_sendyUrl, new Dictionary<string, string> { [TerminalNumber] = "1111" }) { Log = SendyLog };
            // The servers start before Init, because start-up registers the terminal right away.
            Sendy.Start();
            Rk7.Start();
            string licenseUrl = $"http://localhost:{FreePort()}/";
            new LicenseServer(licenseUrl) { Log = LicenseLog }.Start();
            TerminalConfig.SaveConfig(new TerminalConfig
            {
                Number = TerminalNumber,
                Code = "1111",
                OnlineDiscountCode = OnlineDiscountCode,
                SendyUrl = _sendyUrl,
                LicenseUrl = licenseUrl,
                XmlInterfaceIp = "localhost",
                XmlInterfacePort = Rk7Port,
                XmlInterfaceUser = "rk7",
                XmlInterfacePassword = "rk7",
                ReportPort = ReportPort,
                CheckInvoiceStatusInterval = 1,
                PaySystems = new List<TerminalConfig.PaySystem>
                {
                    new TerminalConfig.PaySystem { PayType = PayType.Sendy, DiscountCode = OnlineDiscountCode, IsActive = true },
                    new TerminalConfig.PaySystem { PayType = PayType.Sbp, DiscountCode = InactiveDiscountCode }
                }
            });
            Dll.Init();
            // LoadTerminalInfo can give null until the DLL has saved the terminal, hence the "?.".
            WaitUntil(() => DBContext.LoadTerminalInfo()?.TerminalState == TerminalState.Active);
        }

        public string SendyRequests()
        {
            lock (SendyLog)
                return SendyLog.ToString();
        }

        /// <summary>How many of the payment service stand-in's requests start so and got that answer.</summary>
        public int Served(string request, string answer = "")
        {
            // "." stops at a line end, so the request and the answer must be on the same log line.
            // An empty answer matches any answer.
            return Regex.Matches(SendyRequests(), Regex.Escape(request) + ".* -> " + answer).Count;
        }

        /// <summary>Calls the guest's side of the payment service's stand-in.</summary>
        public string Guest(string path, string body = "")
        {
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = client.PostAsync(_sendyUrl + "guest/" + path, new StringContent(body)).Result;
                Assert.True(response.IsSuccessStatusCode, path);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public string GuestToken()
        {
            return Regex.Match(Guest("tokens"), @"""Token"":""(\w+)""").Groups[1].Value;
        }

        /// <summary>A check as the cash station hands it over, by default in shift 5 (RK7's current shift is 7).</summary>
        public static byte[] Check(int chmode, Guid order, int checkNum, string data, string extInfo = "", int shift = 5)
        {
            // The order is written with braces, as in {xxxxxxxx-...}.
            return Encoding.UTF8.GetBytes($@"<?xml version=""1.0"" encoding=""utf-8""?>
<CHECK stationcode=""1"" restaurantcode=""1"" chmode=""{chmode}"" shiftnum=""{shift}"">{extInfo}<CHECKDATA checknum=""{checkNum}"" orderguid=""{order:B}"">{data}</CHECKDATA></CHECK>");
        }

        /// <summary>The check's payments: in the Sendy currency through the PDS interface, and in cash.</summary>
        public static string Payments(int sendySum, int cashSum = 0)
        {
            return $@"<CHECKPAYMENTS><PAYMENT code=""29"" interface=""1"" sum=""{sendySum}""/><PAYMENT code=""1"" interface=""1"" sum=""{cashSum}""/></CHECKPAYMENTS>";
        }

        /// <summary>The EXTINFO of the PDS interface (code 1) with the cards scanned, or of another interface when none.</summary>
        public static string Cards(params string[] cards)
        {
            string holders = string.Concat(Array.ConvertAll(cards, card => $@"<ITEM cardcode=""{card}""/>"));
            // With no cards, another interface is given so that the check has no PDS interface at
            // all.
            return cards.Length == 0
                ? @"<EXTINFO><INTERFACES><INTERFACE interface=""9""/></INTERFACES></EXTINFO>"
                : $@"<EXTINFO><INTERFACES><INTERFACE interface=""1""><HOLDERS>{holders}</HOLDERS></INTERFACE></INTERFACES></EXTINFO>";
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // After 30 seconds the test fails instead of hanging.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out");
                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped so that the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Every test class in the "dll" collection shares one StartedDll, and xUnit does not run them
    /// in parallel. That is why tests restore what they change.
    /// </summary>
    [CollectionDefinition("dll")]
    public class DllCollection : ICollectionFixture<StartedDll>
    {
    }
}
