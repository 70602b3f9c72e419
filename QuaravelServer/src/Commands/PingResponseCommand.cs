/*
 * Handles "ping_response" by logging under the user's qm id only, with no reply and no catch, so
 * exceptions reach the caller.
 */
using ServerCore;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PingResponseCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "ping_response";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			this.Server.GetLog().LogNoOp(client.GetUserData().qm, "Ping Response!");
		}
	}
}
