/*
 * Extensions for HttpWebRequest and HttpWebResponse. One is a GetResponse with a timeout in
 * seconds, built on the asynchronous begin/end pattern. The others read a response as text or copy
 * it to a file or stream, reporting progress as they go.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace g
{
    static class xhttp_ext
    {
        /// <summary>
        /// The callback stores the response, including the error response carried by a
        /// protocol-error WebException, and then sets finish. Other failures and a timeout leave
        /// the result null.
        /// </summary>
        public static HttpWebResponse GetResponse(this HttpWebRequest req, int second_timeout)
        {
            HttpWebResponse res = null;
            bool finish = false;
            IAsyncResult ia = req.BeginGetResponse((iar) =>
            {
                var _req = iar.AsyncState as HttpWebRequest;
                try
                {
                    res = _req.EndGetResponse(iar) as HttpWebResponse;
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.RequestCanceled)
                    {
                    }
                    else if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        res = ex.Response as HttpWebResponse;
                    }
                }
                finish = true;
            }, req);

            bool ret = ia.AsyncWaitHandle.WaitOne(second_timeout * 1000);

            if (ret)
            {
                // Spinning until finish makes sure the callback has assigned res before it is
                // returned.
                SpinWait.SpinUntil(() => finish);
                return res;
            }
            else
            {
                // On timeout the pending request is aborted, and res is returned without waiting
                // for the callback.
                req.Abort();
                return res;
            }
        }

        public static string read_response(this HttpWebResponse res)
        {
            Stream s = res.GetResponseStream();
            using (StreamReader sv = new StreamReader(s))
            {
                return sv.ReadToEnd();
            }
        }

        /// <summary>
        /// File.Create overwrites an existing file; a download that ends early leaves the partial
        /// file in place and returns false.
        /// </summary>
        public static bool read_response(this HttpWebResponse res, string path, xapi.progress_total_delegate progress = null)
        {
            using (FileStream fs = File.Create(path))
            {
                return read_response(res, fs, progress);
            }
        }

        public static bool read_response(this HttpWebResponse res, Stream s, xapi.progress_total_delegate progress = null)
        {
            using (Stream rs = res.GetResponseStream())
            {
                int bytes_now = 0;
                // ContentLength is -1 when the server sends none; the loop then reads until end of
                // stream, and the result is true. Example: length 10000 gives reads of 4096, 4096
                // and 1808, then true.
                int bytes_total = (int)res.ContentLength;

                byte[] buf = new byte[4096];
                while (bytes_total < 0 || bytes_now < bytes_total)
                {
                    int n = rs.Read(buf, 0, bytes_total < 0 ? buf.Length : Math.Min(buf.Length, bytes_total - bytes_now));
                    if (n == 0)
                    {
                        break;
                    }
                    s.Write(buf, 0, n);
                    bytes_now += n;
                    if (progress != null)
                    {
                        progress.Invoke(bytes_now, bytes_total);
                    }
                }
                // False only when the stream ended before the announced length was reached.
                return bytes_total < 0 || bytes_now == bytes_total;
            }
        }
    }
}
