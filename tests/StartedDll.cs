using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core.Configuration;
using Core.DB;
using Core.DB.Models;
using Stubs;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    /// <summary>
    /// Starts the payment service's stand-in and the DLL once, in a folder of its own, with the tests' settings file,
    /// and waits until the terminal is active.
    /// </summary>
    public class StartedDll
    {
        public const ushort OnlineDiscountCode = 47;
        public const string TerminalNumber = "T1";

        /// <summary>The requests that the payment service's stand-in served.</summary>
        public readonly StringWriter SendyLog = new StringWriter();

        public StartedDll()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fennovex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);

            string sendyUrl = $"http://localhost:{FreePort()}/";
            new SendyServer(sendyUrl, new Dictionary<string, string> { [TerminalNumber] = "1111" }) { Log = SendyLog }.Start();
            TerminalConfig.SaveConfig(new TerminalConfig
            {
                Number = TerminalNumber,
                Code = "1111",
                OnlineDiscountCode = OnlineDiscountCode,
                SendyUrl = sendyUrl,
                XmlInterfaceIp = "localhost",
                XmlInterfacePort = FreePort(),
                ReportPort = FreePort()
            });
            Dll.Init();
            WaitUntil(() => DBContext.LoadTerminalInfo()?.TerminalState == TerminalState.Active);
        }

        public string SendyRequests()
        {
            lock (SendyLog)
                return SendyLog.ToString();
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out");
                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("dll")]
    public class DllCollection : ICollectionFixture<StartedDll>
    {
    }
}
