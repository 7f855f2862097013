// Stands in for the maker's cloud client library POPsServiceClient: the receiver of incoming commands.
// It declares what POPsAPI.Common.CommandsReceiver implements. Command handlers are the receiver's
// public methods named like the command and taking the command data (object[]); see SocketManager.
namespace POPsServiceClient
{
    public interface ICommandReceiver
    {
        T GetOptionalCommandData<T>(object[] commandData, int index, bool useJsonDeseriallizer = false);
    }
}
