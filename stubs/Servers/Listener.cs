// Part of the stand-in servers (see Program.cs): the HttpListener loop that they share.
// It answers one request at a time against the server's state and prints each request that it serves.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class Listener
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _name;
        private readonly string _contentType;

        /// <summary>Where each served request is printed.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        protected Listener(string name, string prefix, string contentType)
        {
            _name = name;
            _contentType = contentType;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>Answers a request: the HTTP status and the body.</summary>
        protected abstract Tuple<int, string> Handle(HttpListenerRequest request, string body);

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            Tuple<int, string> answer;
            try
            {
                lock (this)
                    answer = Handle(context.Request, body);
            }
            catch (Exception ex)
            {
                answer = Tuple.Create(500, ex.Message);
            }

            lock (Log)
                Log.WriteLine($"{DateTime.Now:HH:mm:ss} {_name}: {context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {body} -> {answer.Item1} {answer.Item2}");

            byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2);
            context.Response.StatusCode = answer.Item1;
            context.Response.ContentType = _contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
