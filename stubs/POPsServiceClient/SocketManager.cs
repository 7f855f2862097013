// Stands in for the maker's cloud client library POPsServiceClient: the LAN command listener.
// It listens for real on the loopback TCP port SOCKET_PORT of the pos.settings file beside the program
// (default 9000). Each line a client sends is a JSON Request; it is handed to the ICommandReceiver's
// public method named like the command (case ignored) that takes one object[] (the command data),
// and the answer goes back as one JSON Response line: CommandResult is the method's return value
// (a Task is awaited), CommandProcessError is set when there is no receiver or method, the line is
// not a Request, or the method throws. A connection idle longer than the timeout is closed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using POPsServiceClient.Models;

namespace POPsServiceClient
{
    public class SocketManager
    {
        public const int DefaultPort = 9000;
        private readonly TimeSpan timeout;
        private readonly ICommandReceiver receiver;
        private TcpListener listener;

        public int Port { get; }
        public bool IsListening { get; private set; }

        public SocketManager(TimeSpan timeout, ICommandReceiver receiver)
        {
            this.timeout = timeout;
            this.receiver = receiver;
            Port = ReadPort();
        }

        private static int ReadPort()
        {
            return int.TryParse(Stubs.PosSettings.Get("SOCKET_PORT", ""), out int port) ? port : DefaultPort;
        }

        /// <summary>Starts listening; if the port cannot be had, IsListening stays false.</summary>
        public void StartReceiving()
        {
            lock (this)
            {
                if (IsListening) return;
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, Port);
                    listener.Start();
                    IsListening = true;
                }
                catch (SocketException)
                {
                    listener = null;
                    return;
                }
            }
            TcpListener l = listener;
            Task.Run(() => AcceptLoop(l));
        }

        public void SutdownListener()
        {
            lock (this)
            {
                IsListening = false;
                listener?.Stop();
                listener = null;
            }
        }

        private async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = await l.AcceptTcpClientAsync(); }
                catch { return; } // stopped
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    while (IsListening && (line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        Response response = await Handle(line);
                        writer.WriteLine(JsonConvert.SerializeObject(response));
                    }
                }
                catch (IOException) { } // idle past the timeout, or the client went away
                catch (ObjectDisposedException) { }
            }
        }

        private async Task<Response> Handle(string line)
        {
            try
            {
                Request request = JsonConvert.DeserializeObject<Request>(line);
                if (request?.CommandName == null) return Error("Not a command request");
                MethodInfo method = receiver?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                    m.Name.Equals(request.CommandName, StringComparison.OrdinalIgnoreCase) && !m.IsGenericMethodDefinition
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(object[]));
                if (method == null) return Error("Unknown command: " + request.CommandName);
                object result = method.Invoke(receiver, new object[] { request.CommandData ?? new object[0] });
                if (result is Task task)
                {
                    await task;
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                }
                return new Response { CommandResult = result };
            }
            catch (Exception ex)
            {
                return Error((ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message);
            }
        }

        private static Response Error(string message) => new Response { CommandProcessError = true, CommandResult = message };
    }
}
