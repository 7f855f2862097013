// Stands in for the maker's cloud client library POPsServiceClient: the SignalR link to the maker's
// cloud. There is no cloud here: Connect fails, Connected stays false, every command sent answers
// with CommandProcessError set, no user is connected, and notifications go nowhere.
using System;
using System.Net;
using System.Threading.Tasks;
using POPsServiceClient.Models;

namespace POPsServiceClient
{
    public class SignalRManager : IDisposable
    {
        public IPEndPoint EndPoint { get; }
        public string User { get; }
        public bool ReconnectAlways { get; set; }
        public bool Connected => false;

        public SignalRManager(IPEndPoint endPoint, string user, int timeoutSeconds, ICommandReceiver receiver)
        {
            EndPoint = endPoint;
            User = user;
        }

        public Task Connect() => throw new InvalidOperationException("No cloud service to connect to at " + EndPoint);

        public Task<Response> SendAndWaitForResponse(string user, Request request, int? timeout = null)
            => Task.FromResult(new Response { CommandProcessError = true, CommandResult = "Not connected" });

        public Task<bool> IsUserConnected(string user) => Task.FromResult(false);

        public Task PublishNotification(Request request, string channel) => Task.FromResult(0);

        public void Close() { }
        public void Dispose() { }
    }
}
