using System;
using System.IO;
using System.Net;
using System.Threading;

namespace LansaLin.ClientSession
{
    /// <summary>
    /// Downloads an http(s) address into memory on a background thread; readers wait for the
    /// bytes they need, or fetch bytes not yet arrived with a Range request.
    /// </summary>
    internal class UrlDownload : DisposableClass
    {
        readonly Uri myUrl;
        readonly MemoryStream myData = new MemoryStream();
        readonly object myLock = new object();
        bool myFinished;
        bool myNoRanges;
        WebResponse myResponse;

        public UrlDownload(Uri url)
        {
            myUrl = url;
            new Thread(Download) { IsBackground = true, Name = "UrlDownload" }.Start();
        }

        /// <summary>
        /// Bytes received so far.
        /// </summary>
        public long Received { get { lock (myLock) return myData.Length; } }

        void Download()
        {
            try
            {
                myResponse = WebRequest.Create(myUrl).GetResponse();
                using (var stream = myResponse.GetResponseStream())
                {
                    var buffer = new byte[64 * 1024];
                    int read;
                    while (!IsDisposed && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (myLock)
                        {
                            myData.Position = myData.Length;
                            myData.Write(buffer, 0, read);
                            Monitor.PulseAll(myLock);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsDisposed) D.Dump(D.LEVEL.ERROR, ex);
            }
            lock (myLock)
            {
                myFinished = true;
                Monitor.PulseAll(myLock);
            }
        }

        /// <summary>
        /// Copies up to count bytes at position. Bytes past what has arrived come from a Range
        /// request; a server without ranges makes the call wait for the download. Returns 0 at
        /// the end of the data.
        /// </summary>
        public int ReadAt(long position, byte[] buffer, int offset, int count)
        {
            bool ahead;
            lock (myLock) ahead = position + count > myData.Length && !myFinished;
            if (ahead && !myNoRanges)
            {
                int ranged = ReadRange(position, buffer, offset, count);
                if (ranged >= 0) return ranged;
            }
            lock (myLock)
            {
                while (position + count > myData.Length && !myFinished) Monitor.Wait(myLock);
                if (position >= myData.Length) return 0;
                int n = (int)Math.Min(count, myData.Length - position);
                Array.Copy(myData.GetBuffer(), position, buffer, offset, n);
                return n;
            }
        }

        int ReadRange(long position, byte[] buffer, int offset, int count)
        {
            var request = (HttpWebRequest)WebRequest.Create(myUrl);
            request.AddRange(position, position + count - 1);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        myNoRanges = true;
                        return -1;
                    }
                    using (var stream = response.GetResponseStream())
                    {
                        int total = 0, read;
                        while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0) total += read;
                        return total;
                    }
                }
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                return 0;
            }
        }

        protected override void FreeRessources()
        {
            try { myResponse?.Close(); } catch { }
        }
    }
}
