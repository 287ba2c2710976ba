// Stand-in for the Unity engine (UnityEngine core): WWW downloads of file://, http(s):// and jar:file:// URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly string m_Url;
        volatile bool m_Done;
        volatile float m_Progress;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        // Host-facing: web addresses the game names, sent to this machine instead (prefix -> prefix).
        public static readonly Dictionary<string, string> redirects = new Dictionary<string, string>();

        static string Redirect(string url)
        {
            lock (redirects)
                foreach (var r in redirects)
                    if (url.StartsWith(r.Key, StringComparison.OrdinalIgnoreCase)) return r.Value + url.Substring(r.Key.Length);
            return url;
        }

        public WWW(string url)
        {
            m_Url = url;
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    Task.Run(Download);
                    return;
                }
                m_Bytes = ReadLocal(url);
            }
            catch (Exception ex) { m_Error = ex.Message; }
            Complete();
        }

        void Complete() { m_Progress = 1f; m_Done = true; }

        static byte[] ReadLocal(string url)
        {
            if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase))
            {
                var rest = url.Substring("jar:file://".Length);
                int bang = rest.IndexOf("!/", StringComparison.Ordinal);
                var archive = LocalPath(bang < 0 ? rest : rest.Substring(0, bang));
                var entry = bang < 0 ? "" : rest.Substring(bang + 2);
                if (Directory.Exists(archive))
                {
                    var f = Path.Combine(archive, entry);
                    // The APK's assets/ folder is the StreamingAssets folder.
                    if (!File.Exists(f) && entry.StartsWith("assets/") && Path.GetFullPath(archive) == Path.GetFullPath(Application.dataPath))
                        f = Path.Combine(Application.streamingAssetsPath, entry.Substring(7));
                    return File.ReadAllBytes(f);
                }
                using var zip = ZipFile.OpenRead(archive);
                var e = zip.GetEntry(entry) ?? throw new FileNotFoundException(entry);
                using var s = e.Open();
                var ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return File.ReadAllBytes(LocalPath(url.Substring(7)));
            return File.ReadAllBytes(url);
        }

        static string LocalPath(string p)
        {
            if (p.Length > 2 && p[0] == '/' && p[2] == ':') p = p.Substring(1);   // file:///C:/...
            return File.Exists(p) || Directory.Exists(p) ? p : Uri.UnescapeDataString(p);
        }

        async Task Download()
        {
            try
            {
                using var resp = await http.GetAsync(Redirect(m_Url), HttpCompletionOption.ResponseHeadersRead);
                if (!resp.IsSuccessStatusCode) { m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase; return; }
                long total = resp.Content.Headers.ContentLength ?? -1;
                using var s = await resp.Content.ReadAsStreamAsync();
                var ms = new MemoryStream();
                var buf = new byte[81920];
                int n;
                while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0)
                {
                    ms.Write(buf, 0, n);
                    if (total > 0) m_Progress = Math.Min(0.99f, (float)ms.Length / total);
                }
                m_Bytes = ms.ToArray();
            }
            catch (Exception ex) { m_Error = ex.Message; }
            finally { Complete(); }
        }

        internal static string Decode(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }

        public string url => m_Url;
        public bool isDone => m_Done;
        public float progress => m_Progress;
        public string error => m_Done ? m_Error : null;
        /// <summary>
        /// Before completion this quietly gives an empty array, where Unity reports that the
        /// download is not finished.
        /// </summary>
        public byte[] bytes => m_Done ? m_Bytes : new byte[0];
        public string text => Decode(bytes);
        public override bool keepWaiting => !m_Done;

        public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            // Only the texture's size follows the image, with 8 by 8 when no size is read; Unity
            // decodes the PNG or JPG data into the texture's pixels.
            var (w, h) = Texture2D.ImageSize(bytes);
            texture.Resize(w > 0 ? w : 8, h > 0 ? h : 8);
        }

        /// <summary>
        /// Both flags are ignored and the data is always read as MP3, while Unity takes the format
        /// from the URL and streams when asked.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromMp3(Path.GetFileNameWithoutExtension(m_Url), bytes);

        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        /// <summary>
        /// Dispose does nothing here; in Unity it aborts a download still running and releases it.
        /// </summary>
        public void Dispose() { }
    }
}
