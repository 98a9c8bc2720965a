// Stand-in for the RK7 XML interface, which can't be had here: https://localhost:<port>/xmlinterface.xml
// with Basic credentials, answering in RK7QueryResult form from the little state that it keeps (the shift,
// the cash group, the restaurant code, one reference). Every command that carries a LicensePart is refused:
// no licence can be had here. The https certificate is made and trusted by setup-https.sh.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Stubs
{
    public class Rk7XmlServer : Listener
    {
        private readonly string _authorization;
        private readonly int _shift;
        private readonly string _restCode;
        private readonly Dictionary<string, XElement[]> _references = new Dictionary<string, XElement[]>
        {
            ["CURRENCIES"] = new[]
            {
                new XElement("Item", new XAttribute("Ident", 1), new XAttribute("Code", 1), new XAttribute("Name", "Рубли"), new XAttribute("Status", "rsActive")),
                new XElement("Item", new XAttribute("Ident", 29), new XAttribute("Code", 29), new XAttribute("Name", "Sendy"), new XAttribute("Status", "rsActive"))
            }
        };

        /// <summary>The messages shown to the waiter, in order.</summary>
        public List<string> Messages { get; } = new List<string>();

        public Rk7XmlServer(int port, string user, string password, int shift, string restCode)
            : base("RK7", $"https://localhost:{port}/", "application/xml; charset=utf-8")
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _shift = shift;
            _restCode = restCode;
        }

        protected override Tuple<int, string> Handle(HttpListenerRequest request, string body)
        {
            if (request.Url.AbsolutePath != "/xmlinterface.xml")
                return Tuple.Create(404, string.Empty);
            if (request.Headers["Authorization"] != _authorization)
                return Tuple.Create(401, string.Empty);

            XElement command = XDocument.Parse(body).Root?.Element("RK7CMD");
            string name = (string)command?.Attribute("CMD") ?? (string)command?.Attribute("command");
            var result = new XElement("RK7QueryResult", new XAttribute("CMD", name ?? string.Empty), new XAttribute("Status", "Ok"));

            if (command?.Element("LicensePart") != null)
                return Refuse(result, $"Команда {name} требует лицензию, а лицензии здесь нет");

            // Only these commands are answered, and only the CURRENCIES reference exists; any
            // other command or reference gets HTTP 200 with Status Query Executing Error, whereas
            // the real XML interface serves many more commands and references.
            switch (name)
            {
                case "SYSTEM_INFO":
                case "GetSystemInfo":
                    result.Add(new XElement("SystemInfo",
                        new XElement("CashGroup", new XAttribute("id", 1), new XAttribute("name", "Кассовый сервер")),
                        new XElement("CommonShift", new XAttribute("ShiftNum", _shift))));
                    break;
                case "GetMidInfo":
                    result.Add(new XElement("MidInfo", new XAttribute("RestCode", _restCode)));
                    break;
                case "GetRefData":
                    string refName = (string)command.Attribute("RefName");
                    if (!_references.TryGetValue(refName ?? string.Empty, out XElement[] items))
                        return Refuse(result, $"Справочник {refName} не найден");
                    result.Add(new XElement("RK7Reference", new XAttribute("RefName", refName), new XElement("Items", items)));
                    break;
                case "ShowMessage":
                    string message = (string)command.Attribute("message");
                    Messages.Add(message);
                    lock (Log)
                        Log.WriteLine("Сообщение официанту: " + message);
                    break;
                default:
                    return Refuse(result, $"Неизвестная команда {name}");
            }

            return Tuple.Create(200, result.ToString(SaveOptions.DisableFormatting));
        }

        private static Tuple<int, string> Refuse(XElement result, string errorText)
        {
            result.SetAttributeValue("Status", "Query Executing Error");
            result.SetAttributeValue("ErrorText", errorText);
            return Tuple.Create(200, result.ToString(SaveOptions.DisableFormatting));
        }
    }
}
