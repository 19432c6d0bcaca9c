// Stand-in for the TOOLCAZ licence portal (toolcaz_autocad.php and the pages beside it): a small
// HTTP server on 127.0.0.1 that refuses every request with "[]", the answer frmLogin shows as
// "Error al loguearse, contacte al administrador". Usage: mono LicensePortal.exe [port]
// (default 8765); then set the plug-in setting PortalUrl to http://127.0.0.1:<port>/.
// Stops at Ctrl+C or when its standard input ends.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicensePortal
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Portal de licencias (rechaza todo) en http://127.0.0.1:" + port + "/");
            new Thread(() => { while (Console.In.ReadLine() != null) { } listener.Close(); }) { IsBackground = true }.Start();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; listener.Close(); };

            byte[] refusal = Encoding.UTF8.GetBytes("[]");
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(refusal, 0, refusal.Length);
                context.Response.Close();
            }
        }
    }
}
