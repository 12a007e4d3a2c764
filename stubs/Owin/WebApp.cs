// Stand-in for Katana's Microsoft.Owin.Hosting.WebApp (packages Microsoft.Owin.Hosting and
// Microsoft.Owin.Host.HttpListener), which the package registry here does not serve.
// Start<T> runs T.Configuration(IAppBuilder), then hands each request of an HttpListener on the url
// to Web API's own HttpServer; disposing the result stops the listener.
namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using global::Owin;

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string pUrl)
        {
            var builder = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            // Only the HttpConfiguration that UseWebApi stored under this key is served, unlike
            // Katana, which runs every middleware the startup registers. A startup that never
            // calls UseWebApi makes this lookup throw KeyNotFoundException.
            var configuration = (HttpConfiguration)builder.Properties[WebApiAppBuilderExtensions.ConfigurationKey];
            return new ListenerHost(pUrl, new HttpServer(configuration));
        }

        private sealed class AppBuilder : IAppBuilder
        {
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        }

        private sealed class ListenerHost : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly HttpMessageInvoker _invoker;

            public ListenerHost(string pUrl, HttpServer pServer)
            {
                _invoker = new HttpMessageInvoker(pServer, true);
                _listener.Prefixes.Add(pUrl);
                _listener.Start();
                Task.Run(AcceptAsync);
            }

            private async Task AcceptAsync()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    _ = HandleAsync(context);
                }
            }

            private async Task HandleAsync(HttpListenerContext pContext)
            {
                HttpListenerRequest source = pContext.Request;
                HttpListenerResponse target = pContext.Response;
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url);
                    if (source.HasEntityBody)
                    {
                        request.Content = new StreamContent(source.InputStream);
                    }
                    foreach (string name in source.Headers)
                    {
                        string[] values = source.Headers.GetValues(name);
                        if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(name, values);
                        }
                    }

                    using (HttpResponseMessage response = await _invoker.SendAsync(request, CancellationToken.None))
                    {
                        target.StatusCode = (int)response.StatusCode;
                        foreach (var header in response.Headers)
                        {
                            target.Headers.Add(header.Key, string.Join(", ", header.Value));
                        }
                        if (response.Content != null)
                        {
                            foreach (var header in response.Content.Headers)
                            {
                                if (header.Key != "Content-Length")
                                {
                                    target.Headers.Add(header.Key, string.Join(", ", header.Value));
                                }
                            }
                            byte[] body = await response.Content.ReadAsByteArrayAsync();
                            target.ContentLength64 = body.Length;
                            await target.OutputStream.WriteAsync(body, 0, body.Length);
                        }
                    }
                }
                finally
                {
                    target.Close();
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
                _invoker.Dispose();
            }
        }
    }
}
