// Stand-in for the servers that can't be had here: the Diamant accounting web services
// (DiamantHandler, SOAP under /ws/) and an Exchange mailbox (ExchangeHandler, under /EWS/). It
// listens on 127.0.0.1 only and keeps its data, loaded from the XML files beside it, in memory.
// Start: mono StandInServer.exe <port>
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace StandInServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();

        public DiamantHandler Diamant { get; }
        public ExchangeHandler Exchange { get; }

        /// <param name="dataFolder">The folder holding diamant.xml and exchange.xml.</param>
        public Server(string dataFolder)
        {
            Diamant = new DiamantHandler(Path.Combine(dataFolder, "diamant.xml"));
            Exchange = new ExchangeHandler(Path.Combine(dataFolder, "exchange.xml"));
        }

        public void Start(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                lock (this)
                {
                    if (context.Request.Url.AbsolutePath.StartsWith("/EWS/", StringComparison.OrdinalIgnoreCase))
                        Exchange.Handle(context);
                    else
                        Diamant.Handle(context);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            new Server(AppDomain.CurrentDomain.BaseDirectory).Start(port);
            Console.WriteLine("Stand-in server listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
