// A stand-in for the CMS site services (preview and production), which can't be had here.
// Usage: mono SiteService.exe <global password> <url> [<url> ...], each url a loopback prefix such
// as http://127.0.0.1:8081/. It answers GET <url>cms/?rtype=clear&box_id=N&pwd=P with "ok" when P
// is CryptoCore.Encrypt of the global password, and prints which box it cleared on which url.
using System;
using System.Net;
using System.Text;
using UtilityLibrary;

namespace SiteService
{
    static class Program
    {
        static void Main(string[] args)
        {
            string msg = "";
            string pwd = CryptoCore.Encrypt(args[0], ref msg, null);
            HttpListener listener = new HttpListener();
            for (int i = 1; i < args.Length; i++)
            {
                listener.Prefixes.Add(args[i]);
            }
            listener.Start();
            Console.WriteLine("listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                HttpListenerRequest req = ctx.Request;
                string url = req.Url.GetLeftPart(UriPartial.Authority) + "/";
                int box_id;
                string answer;
                if (!req.Url.AbsolutePath.EndsWith("/cms/") || req.QueryString["rtype"] != "clear")
                {
                    answer = "unknown request";
                }
                else if (!int.TryParse(req.QueryString["box_id"], out box_id))
                {
                    answer = "bad box_id";
                }
                else if (req.QueryString["pwd"] != pwd)
                {
                    answer = "wrong password";
                }
                else
                {
                    answer = "ok";
                    Console.WriteLine("cleared box " + box_id + " on " + url);
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
