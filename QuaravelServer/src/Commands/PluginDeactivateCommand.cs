/*
 * Deactivates a plugin for a server id by removing it through PluginEntry.ol, stopping it on the
 * matching server and broadcasting b(pluginName) to that server's clients. The permission rule
 * matches plugin_activate.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginDeactivateCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_deactivate";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			string pluginName = args.GetText(0);
			int serverId = args.GetNumber(1);
			try
			{
				if (serverId != clientServer.GetId() && !client.GetChannelAccess().HasValue("IP", 0))
				{
					client.SendNow(CommandBuilder.u());
				}
				else
				{
					// This is the reverse of activation: an unrecorded plugin gets ahh.
					if (!PluginEntry.bdu(this.Server.GetDatabase(), pluginName, serverId))
					{
						client.SendNow(CommandBuilder.ahh());
					}
					else
					{
						// This runs before the target lookup, so it happens even when no running
						// server matches, and aif is still sent.
						PluginEntry.ol(this.Server.GetDatabase(), pluginName, serverId);
						ServerBase target = this.Server.FindServerByPort(serverId);
						if (target == null)
						{
							client.SendNow(CommandBuilder.aif());
						}
						else
						{
							target.StopPlugin(pluginName);
							if (!target.IsPassive())
							{
								((ClientServer)target).Broadcast(CommandBuilder.b(pluginName));
							}
							client.SendNow(CommandBuilder.aif());
						}
					}
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_deactivate() : " + e.Message);
			}
		}
	}
}
