/*
 * Stand-in for the app's backend, which can't be had here: a small HTTP server on this machine
 * that keeps every JSON body posted to it and answers {"ok":true}. GET /received lists what it
 * has kept. Run it alone with: dotnet run --project stubs/Backend [url]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    public class BackendServer : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";
        readonly HttpListener listener = new HttpListener();
        public List<string> Received { get; } = new List<string>();

        public BackendServer(string url = DefaultUrl)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string answer;
                if (context.Request.HttpMethod == "POST")
                {
                    var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Received) Received.Add(body);
                    Console.WriteLine("BACKEND recebeu em " + context.Request.Url.AbsolutePath + ": " + body);
                    answer = "{\"ok\":true}";
                }
                else
                {
                    lock (Received) answer = "[" + string.Join(",", Received) + "]";
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();

        static void Main(string[] args)
        {
            using (new BackendServer(args.Length > 0 ? args[0] : DefaultUrl))
            {
                Console.WriteLine("Backend ouvindo; Enter encerra.");
                Console.ReadLine();
            }
        }
    }
}
