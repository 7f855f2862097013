// Stands in for the maker's cloud client library POPsServiceClient: the command message types
// carried by SignalRManager and SocketManager (sent as JSON).
namespace POPsServiceClient.Models
{
    public class Request
    {
        public string CommandName { get; set; }
        public object[] CommandData { get; set; }
        public string SourceAddress { get; set; }

        public Request() { }
        public Request(string commandName, object[] commandData, string sourceAddress)
        {
            CommandName = commandName;
            CommandData = commandData;
            SourceAddress = sourceAddress;
        }
    }

    public class Response
    {
        public bool CommandProcessError { get; set; }
        public object CommandResult { get; set; }
    }
}
