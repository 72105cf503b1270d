/*
 * Tests two HTTP paths against local servers. The raw path writes a request to a socket and parses
 * the status and body itself, reading Content-Length bytes and throwing when the connection closes
 * early. The timed path uses GetResponse with a timeout, which returns null when nobody answers.
 * It also uses read_response, which reads into a string or into a file with progress reports.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace g
{
    public class xhttp_test
    {
        [Fact]
        public void raw_request_reads_status_and_body_and_stops_at_a_short_body()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The first response sends more bytes than its Content-Length of 5, so only "hello"
            // may be read; the second promises 10 bytes but sends 5.
            string[] responses = { "HTTP/1.1 201 Created\r\nContent-Length: 5\r\nX: y\r\n\r\nhello, and more", "HTTP/1.1 200 OK\r\nContent-Length: 10\r\n\r\nhello" };
            var server = new Thread(() =>
            {
                foreach (string response in responses)
                {
                    using (TcpClient c = listener.AcceptTcpClient())
                    {
                        NetworkStream ns = c.GetStream();
                        while (xapi.read_line(ns).Length > 0) ;
                        byte[] res = Encoding.ASCII.GetBytes(response);
                        ns.Write(res, 0, res.Length);
                    }
                }
            });
            server.IsBackground = true;
            server.Start();

            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream s = client.GetStream();
                xhttp.write_request(s, "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                string body;
                Assert.Equal(201, xhttp.read_response(s, out body));
                Assert.Equal("hello", body);
            }
            using (var client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream s = client.GetStream();
                xhttp.write_request(s, "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                // Reading runs on a task so a hang would hit the 5-second wait instead of blocking
                // the test; the failure arrives wrapped in AggregateException.
                Task<int> read = Task.Run(() => { string body; return xhttp.read_response(s, out body); });
                var ex = Assert.Throws<AggregateException>(() => read.Wait(5000));
                Assert.IsType<EndOfStreamException>(ex.InnerException);
            }
            server.Join();
            listener.Stop();
        }

        [Fact]
        public void timed_request_reads_to_string_and_file()
        {
            // HttpListener needs a fixed port, so a TcpListener on port 0 borrows a free one and
            // releases it first.
            var port_finder = new TcpListener(IPAddress.Loopback, 0);
            port_finder.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)port_finder.LocalEndpoint).Port + "/";
            port_finder.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var server = new Thread(() =>
            {
                // Serves five requests in order: text, file, chunkedfile, missing and slow.
                for (int i = 0; i < 5; i++)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    // The slow request is never answered, so the client's 1 timeout runs out.
                    if (ctx.Request.Url.AbsolutePath == "/slow") continue;
                    byte[] body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath.EndsWith("file") ? new string('x', 10000) : "gone");
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                    // The chunked response has no Content-Length, so the file read must work
                    // without a known total.
                    if (ctx.Request.Url.AbsolutePath == "/chunkedfile") ctx.Response.SendChunked = true;
                    else ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            server.IsBackground = true;
            server.Start();

            using (HttpWebResponse res = ((HttpWebRequest)WebRequest.Create(prefix + "text")).GetResponse(5))
            {
                Assert.Equal("gone", res.read_response());
            }

            string path = Path.GetTempFileName();
            // The file starts with 20000 characters, more than the download, so the check shows
            // the file is replaced and not just overwritten at its start.
            File.WriteAllText(path, new string('y', 20000));
            int last_now = 0, last_total = 0;
            using (HttpWebResponse res = ((HttpWebRequest)WebRequest.Create(prefix + "file")).GetResponse(5))
            {
                Assert.True(res.read_response(path, (now, total) => { last_now = now; last_total = total; }));
            }
            Assert.Equal(new string('x', 10000), File.ReadAllText(path));
            // The last progress call reports all 10000 bytes out of a total of 10000.
            Assert.Equal(10000, last_now);
            Assert.Equal(10000, last_total);
            using (HttpWebResponse res = ((HttpWebRequest)WebRequest.Create(prefix + "chunkedfile")).GetResponse(5))
            {
                Assert.True(res.read_response(path));
            }
            Assert.Equal(new string('x', 10000), File.ReadAllText(path));
            File.Delete(path);

            // A 404 still comes back as a response, and its body can still be read.
            using (HttpWebResponse res = ((HttpWebRequest)WebRequest.Create(prefix + "missing")).GetResponse(5))
            {
                Assert.Equal(HttpStatusCode.NotFound, res.StatusCode);
                Assert.Equal("gone", res.read_response());
            }

            // A timeout gives null, not an exception.
            Assert.Null(((HttpWebRequest)WebRequest.Create(prefix + "slow")).GetResponse(1));
            server.Join();
            listener.Stop();
        }
    }
}
