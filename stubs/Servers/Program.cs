// Stand-ins, started together as one program, for the three servers that the DLL reaches and that
// can't be had here: the Sendy payment service (SendyServer.cs), the RK7 XML interface over https
// (Rk7XmlServer.cs) and the licence server (LicenseServer.cs). Each prints the requests that it serves.
// Settings are name=value arguments; the defaults match the TerminalConfig.xml shipped with the DLL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new Dictionary<string, string>
            {
                ["sendy"] = "http://localhost:5080/",
                ["license"] = "http://localhost:5090/",
                ["xmlport"] = "5443",
                ["user"] = "rk7",
                ["password"] = "rk7",
                ["terminals"] = "1001:4242",
                ["shift"] = "1",
                ["restcode"] = "199990001"
            };
            foreach (string[] setting in args.Select(a => a.Split(new[] { '=' }, 2)))
                settings[setting[0]] = setting.ElementAtOrDefault(1);

            new SendyServer(settings["sendy"], settings["terminals"].Split(',').Select(t => t.Split(':')).ToDictionary(t => t[0], t => t[1])).Start();
            new Rk7XmlServer(int.Parse(settings["xmlport"]), settings["user"], settings["password"], int.Parse(settings["shift"]), settings["restcode"]).Start();
            new LicenseServer(settings["license"]).Start();

            Console.WriteLine("Stand-ins started: " + string.Join(" ", settings.Select(s => s.Key + "=" + s.Value)));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
