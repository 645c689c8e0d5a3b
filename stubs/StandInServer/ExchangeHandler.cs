using System.Net;

namespace StandInServer
{
    public class ExchangeHandler
    {
        public ExchangeHandler(string dataFile)
        {
        }

        public void Handle(HttpListenerContext context)
        {
            context.Response.StatusCode = 404;
        }
    }
}
