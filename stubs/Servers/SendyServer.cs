// Stand-in for the Sendy payment service, which can't be had here: the calls of Core's SendyApi,
// answered from terminals, sessions, invoices and guest tokens kept in memory, and the guest's side
// (pay an invoice by its QR, issue a guest token). Error answers carry the codes of SendyErrors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class SendyServer : Listener
    {
        private class Terminal
        {
            public string Number;
            public string Code;
            public string QR;
            public bool Registered;
            public readonly Dictionary<long, Invoice> Invoices = new Dictionary<long, Invoice>();
        }

        private class Invoice
        {
            public long Amount;
            public int Session;
            public string Type;
            public string System;
            public string QR;
            public DateTime Date;
            public DateTime? Expires;
            public bool Paid;
            public bool Canceled;
            /// <summary>What is left of a paid invoice to return.</summary>
            public long Left;
        }

        private class Error : Exception
        {
            public readonly int Code;

            public Error(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        private readonly string _root;
        private readonly Dictionary<string, Terminal> _terminals;
        private readonly Dictionary<string, DateTime> _guestTokens = new Dictionary<string, DateTime>();

        /// <summary>How far back new invoices are dated: a day or more makes their returns refunds.</summary>
        public TimeSpan Backdate { get; set; }

        /// <param name="terminals">Number and code of each terminal that the service knows.</param>
        public SendyServer(string prefix, IDictionary<string, string> terminals) : base("Sendy", prefix, "application/json; charset=utf-8")
        {
            _root = new Uri(prefix).AbsolutePath;
            _terminals = terminals.ToDictionary(t => t.Key, t => new Terminal { Number = t.Key, Code = t.Value, QR = $"SENDY-{t.Key}-" });
        }

        protected override Tuple<int, string> Handle(HttpListenerRequest request, string body)
        {
            try
            {
                string[] path = request.Url.AbsolutePath.Substring(_root.Length).Trim('/').Split('/');
                JObject json = request.HttpMethod == "POST" && body.StartsWith("{") ? JObject.Parse(body) : new JObject();
                return Tuple.Create(200, JsonConvert.SerializeObject(Route(request.HttpMethod + " " + string.Join("/", path.Select((p, i) => i % 2 == 1 && path[0] == "terminals" ? "*" : p)), path, json, body, request)));
            }
            catch (Error ex)
            {
                int status = ex.Code == 401 || ex.Code == 404 || ex.Code == 500 ? ex.Code : 400;
                return Tuple.Create(status, JsonConvert.SerializeObject(new { ex.Code, ex.Message }));
            }
        }

        private object Route(string route, string[] path, JObject json, string body, HttpListenerRequest request)
        {
            switch (route)
            {
                case "POST guest/pay":
                    return PayByQr(body.Trim());
                case "POST guest/tokens":
                    return IssueGuestToken(int.TryParse(request.QueryString["lifetime"], out int seconds) ? seconds : 300);
                case "POST terminals/*/registration":
                    return Register(Find(path[1]), (string)json["Code"]);
            }

            Terminal terminal = Find(path.ElementAtOrDefault(1));
            if (!terminal.Registered)
                throw new Error(401, "Терминал не зарегистрирован");

            switch (route)
            {
                case "GET terminals/*":
                    return Settings(terminal);
                case "GET terminals/*/sessions/*":
                case "GET terminals/*/sessions/*/report":
                    return Report(terminal, int.Parse(path[3]));
                case "POST terminals/*/invoices":
                    return CreateInvoice(terminal, json);
                case "GET terminals/*/invoices/*":
                    return Info(Check(FindInvoice(terminal, path[3])));
                case "POST terminals/*/invoices/*/cancel":
                    return Cancel(FindInvoice(terminal, path[3]));
                case "POST terminals/*/invoices/*/reversal":
                    return Reversal(terminal, FindInvoice(terminal, path[3]), json);
                default:
                    throw new Error(400, "Неизвестный запрос");
            }
        }

        private Terminal Find(string number)
        {
            if (number == null || !_terminals.TryGetValue(number, out Terminal terminal))
                throw new Error(400, "Терминал не найден");
            return terminal;
        }

        private static Invoice FindInvoice(Terminal terminal, string number)
        {
            if (!terminal.Invoices.TryGetValue(long.Parse(number), out Invoice invoice))
                throw new Error(404, "Счёт не найден");
            return invoice;
        }

        /// <summary>An invoice that the terminal canceled, or that expired unpaid, is refused.</summary>
        private static Invoice Check(Invoice invoice)
        {
            if (invoice.Canceled)
                throw new Error(609, "Счёт отменён терминалом");
            if (!invoice.Paid && invoice.Expires < DateTime.Now)
                throw new Error(408, "Время счёта истекло");
            return invoice;
        }

        private static object Register(Terminal terminal, string code)
        {
            if (code != terminal.Code)
                throw new Error(400, "Неверный код терминала");
            if (terminal.Registered)
                throw new Error(301, "Терминал уже зарегистрирован");
            terminal.Registered = true;
            return Settings(terminal);
        }

        private static object Settings(Terminal terminal)
        {
            return new { terminal.Number, terminal.QR, LastInvoiceNumber = terminal.Invoices.Keys.Cast<long?>().Max() };
        }

        private static object Report(Terminal terminal, int session)
        {
            var invoices = terminal.Invoices.Values.Where(i => i.Session == session && i.Paid && !i.Canceled).ToList();
            return new
            {
                Invoices = invoices.Count,
                Amount = invoices.Sum(i => i.Type == "Reversal" || i.Type == "Refund" ? -i.Amount : i.Amount),
                Groups = invoices.GroupBy(i => new { i.System, i.Type }).OrderBy(g => g.Key.System)
                    .Select(g => new { g.Key.System, Description = g.Key.Type, Invoices = g.Count(), Amount = g.Sum(i => i.Amount) })
            };
        }

        private object CreateInvoice(Terminal terminal, JObject json)
        {
            long number = (long)json["Number"];
            if (terminal.Invoices.ContainsKey(number))
                throw new Error(409, "Счёт с этим номером уже есть");

            var invoice = new Invoice { Amount = (long)json["Amount"], Session = (int)json["Session"], Date = DateTime.Now - Backdate };
            string token = (string)json["GuestToken"];
            if (token != null)
            {
                if (!_guestTokens.TryGetValue(token, out DateTime expires) || expires < DateTime.Now)
                    throw new Error(700, "QR гостя не выдавался, использован или просрочен");
                _guestTokens.Remove(token);
                invoice.Type = "Offline";
                invoice.System = "Sendy";
                invoice.Paid = true;
                invoice.Left = invoice.Amount;
            }
            else
            {
                invoice.Type = "Online";
                invoice.System = (string)json["PayType"] ?? "Sendy";
                invoice.QR = terminal.QR + number;
                invoice.Expires = invoice.Date.AddMinutes((int)json["LifeTime"]);
            }

            terminal.Invoices.Add(number, invoice);
            return Info(invoice);
        }

        private static object Cancel(Invoice invoice)
        {
            if (invoice.Canceled)
                throw new Error(600, "Счёт уже отменён");
            if (invoice.Paid)
                throw new Error(400, "Счёт оплачен: его можно только вернуть");
            invoice.Canceled = true;
            return new { };
        }

        /// <summary>Reversal on the invoice's day, refund after it, of no more than is left of the invoice.</summary>
        private static object Reversal(Terminal terminal, Invoice invoice, JObject json)
        {
            long number = (long)json["Number"];
            long amount = (long)json["Amount"];
            if (!Check(invoice).Paid)
                throw new Error(400, "Счёт не оплачен");
            if (terminal.Invoices.ContainsKey(number))
                throw new Error(409, "Счёт с этим номером уже есть");
            if (amount > invoice.Left)
                throw new Error(400, "Сумма больше того, что осталось от счёта");

            invoice.Left -= amount;
            var reversal = new Invoice
            {
                Amount = amount,
                Session = (int)json["Session"],
                Type = invoice.Date.Date == DateTime.Now.Date ? "Reversal" : "Refund",
                System = invoice.System,
                Date = DateTime.Now,
                Paid = true
            };
            terminal.Invoices.Add(number, reversal);
            return Info(reversal);
        }

        private object PayByQr(string qr)
        {
            Invoice invoice = Check(_terminals.Values.SelectMany(t => t.Invoices.Values).FirstOrDefault(i => i.QR == qr)
                ?? throw new Error(404, "Счёт не найден"));
            if (invoice.Paid)
                throw new Error(400, "Счёт уже оплачен");
            invoice.Paid = true;
            invoice.Left = invoice.Amount;
            return Info(invoice);
        }

        private object IssueGuestToken(int seconds)
        {
            string token = Guid.NewGuid().ToString("N");
            _guestTokens[token] = DateTime.Now.AddSeconds(seconds);
            return new { Token = token, Expires = _guestTokens[token] };
        }

        private static object Info(Invoice invoice)
        {
            bool sameDay = invoice.Date.Date == DateTime.Now.Date;
            return new
            {
                invoice.QR,
                invoice.Paid,
                invoice.Date,
                Reversible = sameDay ? invoice.Left : 0,
                Refundable = sameDay ? 0 : invoice.Left
            };
        }
    }
}
