// Stand-in for the Unity engine (not Unity): an HTTP GET started at once.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        readonly Task download;

        public WWW(string url)
        {
            download = Task.Run(() =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        text = client.DownloadString(url);
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
        }

        /// <summary>Null on success, else what failed: the connection or a non-success status.</summary>
        public string error { get; private set; }

        public string text { get; private set; }

        internal bool isDone
        {
            get { return download.IsCompleted; }
        }
    }
}
