/*
 * 测试用的本机HTTP服务器：在127.0.0.1的空闲端口上用给定的方法应答请求，方法返回null时应答404。
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public TestServer(Func<HttpListenerRequest, byte[]> handler)
        {
            // Binding port 0 lets the OS pick a free port; the port is released again so that
            // HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // Requests are served one at a time on a background thread. The handler's bytes become
            // the body with the default status 200, and null becomes an empty 404.
            Thread thread = new Thread(() =>
            {
                // Closing the listener makes GetContext throw, which ends the loop. An exception
                // thrown by the handler also stops the server.
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = handler(context.Request);
                        context.Response.StatusCode = body == null ? 404 : context.Response.StatusCode;
                        body = body ?? new byte[0];
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    //服务器已关闭
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 提供目录下的文件
        /// </summary>
        public static TestServer Files(string root, Func<string, byte[], byte[]> change)
        {
            return new TestServer(request =>
            {
                // Maps the URL path to a file under root. A missing file gets 404, and change may
                // rewrite a file's content based on its path.
                string file = Path.Combine(root, request.Url.AbsolutePath.TrimStart('/'));
                return File.Exists(file) ? change(request.Url.AbsolutePath, File.ReadAllBytes(file)) : null;
            });
        }

        public void Dispose()
        {
            // Closing the listener ends the serving thread through the exception it raises.
            listener.Close();
        }
    }
}
