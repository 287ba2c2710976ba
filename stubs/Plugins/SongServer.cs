// Stand-in for the game's song download servers (the CDN mirrors named in Songs_MIDI_Path and
// RootPath): a small HTTP server on this machine that serves the files of one folder. A file asked
// for in a Preview/ folder is answered with the song itself, which stands in for its preview clip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace StandIns
{
    public sealed class SongServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;
        public readonly List<string> Requests = new List<string>();
        public string Url { get; }

        public SongServer(string root)
        {
            this.root = Path.GetFullPath(root);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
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
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                lock (Requests) Requests.Add(path);
                path = path.Replace("Preview/", string.Empty);
                string file = Path.GetFullPath(Path.Combine(root, path));
                try
                {
                    if (file.StartsWith(root) && File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = data.Length;
                        await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
