/*
 * Keeps at most one self-hosted Nancy web host on localhost; starting disposes any running host
 * first, so starting again on another port replaces it.
 */
using System;
using Nancy.Hosting.Self;

namespace Core.Nancy
{
    /// <summary>
    /// Запускает и останавливает веб-хост страницы отчёта.
    /// </summary>
    public static class NancyHelper
    {
        private static NancyHost _host;

        public static void StartNancyHosting(int port)
        {
            StopNancyHosting();
            _host = new NancyHost(new Uri($"http://localhost:{port}"));
            _host.Start();
        }

        public static void StopNancyHosting()
        {
            _host?.Dispose();
            _host = null;
        }
    }
}
