// Stand-in for the game's config server: serves the server config document (serverconf.json
// beside this file) over HTTP on loopback, at the address that src/ServerEntry.txt names.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ConfigServer
{
    public sealed class ConfigServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly byte[] document;

        public ConfigServer(string url)
        {
            document = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "serverconf.json"));
            var uri = new Uri(url.Trim());
            listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentEncoding = Encoding.UTF8;
                await context.Response.OutputStream.WriteAsync(document);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }
    }
}
