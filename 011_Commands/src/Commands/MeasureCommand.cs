using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class MeasureCommand : Command
	{
		public override string getName()
		{
			return "measure";
		}
		public override void exec(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				client.SendNow(CommandBuilder.aik());
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				this.Server.GetLog().LogComponentException(client, "Parser::measure() : " + e.Message);
			}
		}
	}
}
