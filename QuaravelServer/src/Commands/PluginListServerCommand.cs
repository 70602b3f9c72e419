/*
 * Lists the PluginEntry records stored for one server id, framed by m() and M() in one batch, with
 * the same error handling as plugin_list.
 */
using System;
using System.Collections.Generic;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginListServerCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_list_server";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				// The argument is read inside the try, so a bad argument also yields a V reply.
				int serverId = args.GetNumber(0);
				List<PluginEntry> list = PluginEntry.ol(this.Server.GetDatabase(), serverId);
				try
				{
					client.BeginBatch();
					client.Send(CommandBuilder.m());
					foreach (PluginEntry entry in list)
					{
						client.Send(CommandBuilder.afv(entry));
					}
					client.Send(CommandBuilder.M());
				}
				finally
				{
					client.EndBatch();
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_list_server() : " + e.Message);
			}
		}
	}
}
