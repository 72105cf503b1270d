/*
 * Minimal HTTP exchange over a raw stream. write_request sends a ready-made header block encoded
 * with the system default encoding. read_response parses the status line and headers up to the
 * blank line, then reads exactly Content-Length body bytes into an optional stream. The string
 * overload buffers that body and decodes it as UTF-8.
 */
using System;
using System.IO;
using System.Text;

namespace g
{
    class xhttp
    {
        public xhttp()
        {

        }

        public static void write_request(Stream s, string header)
        {
            byte[] bytesreq = Encoding.Default.GetBytes(header);
            s.Write(bytesreq, 0, bytesreq.Length);
        }

        public static int read_response(Stream s)
        {
            return read_response(s, null);
        }

        public static int read_response(Stream s, Stream sbody)
        {
            int statuscode = 0;
            int contentlength = 0;

            string line;
            // The first line is the status line, so "HTTP/1.1 200 OK" gives 200 from its second
            // space-separated field. Later lines are headers, and only Content-Length is used.
            while ((line = xapi.read_line(s)) != null)
            {
                if (line.Length == 0)//empty line ==> end
                {
                    break;
                }
                if (statuscode == 0)
                {
                    statuscode = int.Parse(line.Split(' ')[1]);
                }
                else
                {
                    string[] hx = line.Split(':');
                    if (string.Equals(hx[0], "Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        contentlength = int.Parse(hx[1].Trim());
                    }
                }
            }

            // Without a positive Content-Length, no body bytes are taken from the stream.
            if (contentlength > 0)
            {
                byte[] bytesBody = new byte[4096];
                int readlen = 0;
                while (readlen < contentlength)
                {
                    // Reads at most the remaining count, so bytes after the body stay in the
                    // stream; a stream that ends early throws EndOfStreamException.
                    Int32 nByte = s.Read(bytesBody, 0, Math.Min(contentlength - readlen, bytesBody.Length));
                    if (nByte == 0) throw new EndOfStreamException();
                    // A null sbody still consumes the body and discards it.
                    if (sbody != null) sbody.Write(bytesBody, 0, nByte);
                    readlen += nByte;
                }
            }

            return statuscode;
        }
        public static int read_response(Stream s, out string body)
        {
            MemoryStream ms = new MemoryStream();
            int ret = read_response(s, ms);
            body = Encoding.UTF8.GetString(ms.ToArray());
            return ret;
        }
    }
}
