/*
 * Answers "measure" by sending aik at once with SendNow; a failure is only logged, and no error
 * reply is attempted.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class MeasureCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "measure";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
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
