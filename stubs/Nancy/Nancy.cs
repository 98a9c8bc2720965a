// Stand-in for the Nancy web framework, which the package registry does not serve.
// Only the members that Core.Nancy uses: NancyModule with Get[path, runAsync], Response,
// Responses.TextResponse and Hosting.Self.NancyHost, which serves each GET request with
// HttpListener and a new instance of the module that holds the request's route.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    public abstract class NancyModule
    {
        internal readonly Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>> Routes =
            new Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>>(StringComparer.OrdinalIgnoreCase);

        protected NancyModule()
        {
            Get = new RouteBuilder(this);
        }

        public RouteBuilder Get { get; }

        public class RouteBuilder
        {
            private readonly NancyModule _module;

            internal RouteBuilder(NancyModule module)
            {
                _module = module;
            }

            public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
            {
                // The runAsync flag is ignored, and the path is stored as an exact key
                // (case-insensitive, with one leading slash). Unlike Nancy, templates such as {id}
                // are never matched as parameters.
                set { _module.Routes["/" + path.TrimStart('/')] = value; }
            }
        }
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

        public string ContentType { get; set; }

        public Action<Stream> Contents { get; set; }
    }
}

namespace Nancy.Responses
{
    public class TextResponse : Response
    {
        public TextResponse(string contents, string contentType = "text/plain")
        {
            ContentType = contentType;
            Contents = stream =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(contents ?? string.Empty);
                stream.Write(bytes, 0, bytes.Length);
            };
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Type> _modules;

        public NancyHost(params Uri[] baseUris)
        {
            foreach (Uri uri in baseUris)
            {
                _listener.Prefixes.Add(uri.ToString().TrimEnd('/') + "/");
            }

            _modules = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private async Task Listen()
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

                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            HttpListenerResponse output = context.Response;
            try
            {
                Response response = null;
                if (context.Request.HttpMethod == "GET")
                {
                    foreach (Type type in _modules)
                    {
                        var module = (NancyModule)Activator.CreateInstance(type);
                        if (module.Routes.TryGetValue(context.Request.Url.AbsolutePath, out var route))
                        {
                            // Routes always receive an empty ExpandoObject, where Nancy passes the
                            // captured route parameters.
                            response = (Response)await route(new ExpandoObject(), CancellationToken.None);
                            break;
                        }
                    }
                }

                if (response == null)
                {
                    output.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                output.StatusCode = (int)response.StatusCode;
                output.ContentType = response.ContentType;
                response.Contents?.Invoke(output.OutputStream);
            }
            catch (Exception ex)
            {
                output.StatusCode = (int)HttpStatusCode.InternalServerError;
                byte[] bytes = Encoding.UTF8.GetBytes((ex.InnerException ?? ex).Message);
                output.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                output.Close();
            }
        }
    }
}
