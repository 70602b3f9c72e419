/*
 * Activates a plugin for a server id by recording a PluginEntry, starting the plugin on the
 * matching server and telling that server's clients. Replies: u for no permission, ahf for an
 * unknown plugin, ahg if already recorded, aif otherwise, V on exception.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginActivateCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_activate";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			string pluginName = args.GetText(0);
			int serverId = args.GetNumber(1);
			try
			{
				// Acting on this server's own id needs no further right; any other id requires
				// HasValue("IP", 0).
				if (serverId != clientServer.GetId() && !client.GetChannelAccess().HasValue("IP", 0))
				{
					client.SendNow(CommandBuilder.u());
				}
				else
				{
					if (!this.Server.HasPlugin(pluginName))
					{
						client.SendNow(CommandBuilder.ahf());
					}
					else
					{
						if (PluginEntry.bdu(this.Server.GetDatabase(), pluginName, serverId))
						{
							client.SendNow(CommandBuilder.ahg());
						}
						else
						{
							// The entry is saved with oj 0 before the target is looked up, so it
							// is stored even when no running server matches.
							PluginEntry entry = new PluginEntry(this.Server.GetDatabase());
							entry.oj = 0;
							entry.oi = serverId;
							entry.oh = pluginName;
							entry.I();
							ServerBase target = this.Server.FindServerByPort(serverId);
							if (target == null)
							{
								client.SendNow(CommandBuilder.aif());
							}
							else
							{
								target.StartPlugin(pluginName);
								// Passive servers start the plugin but get no client broadcast.
								if (!target.IsPassive())
								{
									((ClientServer)target).Broadcast(CommandBuilder.A(pluginName));
								}
								client.SendNow(CommandBuilder.aif());
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_activate() : " + e.Message);
			}
		}
	}
}
