/*
 * Lists every plugin known to the server, framed by l() and L() in one batch. The inner finally
 * closes the batch even if a send fails, and the outer catch then replies V with SendNow.
 */
using System;
using System.Collections.Generic;
using ServerCore;
using Quaravel.API;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginListCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_list";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				List<Plugin> list = this.Server.GetPlugins();
				try
				{
					client.BeginBatch();
					client.Send(CommandBuilder.l());
					foreach (Plugin plugin in list)
					{
						client.Send(CommandBuilder.afv(plugin));
					}
					client.Send(CommandBuilder.L());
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
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_list() : " + e.Message);
			}
		}
	}
}
