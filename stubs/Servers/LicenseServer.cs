// Stand-in for the licence server, which can't be had here: it refuses every request.
using System;
using System.Net;
using Newtonsoft.Json;

namespace Stubs
{
    public class LicenseServer : Listener
    {
        public LicenseServer(string prefix) : base("License", prefix, "application/json; charset=utf-8")
        {
        }

        protected override Tuple<int, string> Handle(HttpListenerRequest request, string body)
        {
            return Tuple.Create(403, JsonConvert.SerializeObject(new { Message = "Лицензия не найдена: здесь лицензий нет" }));
        }
    }
}
