using ServerCore;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PingResponseCommand : Command
	{
		public override string getName()
		{
			return "ping_response";
		}
		public override void exec(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			this.Server.GetLog().LogNoOp(client.GetUserData().qm, "Ping Response!");
		}
	}
}
