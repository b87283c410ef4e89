// Stand-in for Unity's UnityEngine.Networking web requests: file:// URLs (and plain paths) read the local file; other URLs fail.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike Unity's DownloadHandler, this one has no data or text property. The bytes read are
    /// reachable only through the internal m_Data.
    /// </summary>
    public class DownloadHandler { internal byte[] m_Data; }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        // Reads only the header to learn the clip's length (WAV or Ogg Vorbis); other data gives null.
        public static AudioClip GetContent(UnityWebRequest www)
        {
            var d = www.downloadHandler?.m_Data;
            if (d == null || d.Length < 44) return null;
            string magic = Encoding.ASCII.GetString(d, 0, 4);
            if (magic == "RIFF")
            {
                int byteRate = 0, dataSize = 0;
                for (int p = 12; p + 8 <= d.Length; p += 8 + BitConverter.ToInt32(d, p + 4))
                {
                    string id = Encoding.ASCII.GetString(d, p, 4);
                    if (id == "fmt ") byteRate = BitConverter.ToInt32(d, p + 16);
                    if (id == "data") { dataSize = BitConverter.ToInt32(d, p + 4); break; }
                }
                return byteRate > 0 ? new AudioClip { length = (float)dataSize / byteRate } : null;
            }
            if (magic == "OggS")
            {
                int rate = BitConverter.ToInt32(d, 40);
                int last = d.Length - 14;
                while (last > 0 && Encoding.ASCII.GetString(d, last, 4) != "OggS") last--;
                return rate > 0 ? new AudioClip { length = (float)BitConverter.ToInt64(d, last + 6) / rate } : null;
            }
            return null;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url;
        public DownloadHandler downloadHandler;
        public string error { get; private set; }
        public bool isNetworkError => error != null;

        public UnityWebRequest(string url) { this.url = url; }

        // Done at once: the file is read here and the returned operation is already finished.
        public AsyncOperation Send()
        {
            string p = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url.Contains("://") ? null : url;
            if (p != null && !File.Exists(p) && File.Exists(p.TrimStart('/'))) p = p.TrimStart('/');
            if (p != null && File.Exists(p)) (downloadHandler ??= new DownloadHandler()).m_Data = File.ReadAllBytes(p);
            else error = "Cannot connect to destination host";
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored here, and the header bytes alone choose the format, whereas Unity
        /// decodes by the given type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() };
    }
}
