/*
 * Forwards text data from a client to a named plugin on this ClientServer. Rejections: ahf if not
 * found, ahi if not a SERVERSIDE_PLUGIN, ahj if acceptsClients is false; V on exception.
 */
using System;
using ServerCore;
using Quaravel.API;
using static Quaravel.API.Types;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginDataCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_data";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			string pluginName = args.GetText(0);
			string data = args.GetText(1);
			try
			{
				Plugin plugin = clientServer.FindPlugin(pluginName);
				if (plugin == null)
				{
					client.SendNow(CommandBuilder.ahf());
				}
				else
				{
					if (plugin.getPluginType() != Quaravel.API.Types.PluginType.SERVERSIDE_PLUGIN)
					{
						client.SendNow(CommandBuilder.ahi());
					}
					else
					{
						ServerPlugin serverPlugin = (ServerPlugin)plugin;
						if (!serverPlugin.acceptsClients())
						{
							client.SendNow(CommandBuilder.ahj());
						}
						else
						{
							// The data goes in unchanged together with the client's API view, and
							// no reply is sent here on success.
							serverPlugin.incomingData(data, client.ToApiClient());
						}
					}
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_data() : " + e.Message);
			}
		}
	}
}
