/*
 * Rescans plugins through the server and replies aif; on an exception it replies V and logs the
 * message.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginRescanCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_rescan";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				this.Server.RescanPlugins();
				client.SendNow(CommandBuilder.aif());
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_rescan() : " + e.Message);
			}
		}
	}
}
