using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace zenneTo.Tests
{
    /// <summary>The network between the phone and the service, for the apps started while it is in use: a request
    /// whose path holds Failing gets an answer that breaks off (as when the phone loses its network), or the status
    /// Answer when one is set; every other request is passed on to the service.</summary>
    public sealed class FlakyNetwork : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string Failing;
        public HttpStatusCode? Answer;

        public FlakyNetwork()
        {
            var port = TestApp.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Environment.SetEnvironmentVariable("ZENNETO_URL", $"http://127.0.0.1:{port}/api/");
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Pass(c));
            }
        }

        async Task Pass(HttpListenerContext c)
        {
            var path = c.Request.RawUrl;
            if (Failing != null && path.Contains(Failing))
            {
                if (Answer == null) { c.Response.ContentLength64 = 1; c.Response.Abort(); return; } // a byte promised, none sent
                c.Response.StatusCode = (int)Answer;
                c.Response.Close();
                return;
            }
            var request = new HttpRequestMessage(new HttpMethod(c.Request.HttpMethod), TestApp.Url + path.Substring("/api/".Length));
            if (c.Request.HasEntityBody)
            {
                request.Content = new StreamContent(c.Request.InputStream);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(c.Request.ContentType);
            }
            var response = await TestApp.Http.SendAsync(request);
            c.Response.StatusCode = (int)response.StatusCode;
            c.Response.ContentType = response.Content.Headers.ContentType?.ToString();
            await response.Content.CopyToAsync(c.Response.OutputStream);
            c.Response.Close();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ZENNETO_URL", TestApp.Url);
            listener.Close();
        }
    }
}
