/*
 * Looks up a plugin by name on this ClientServer. It replies a(pluginName) when the plugin is
 * found and ahf when it is not; any exception yields V and is logged.
 */
using System;
using ServerCore;
using Quaravel.API;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginExistsCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_exists";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			string pluginName = args.GetText(0);
			try
			{
				Plugin plugin = clientServer.FindPlugin(pluginName);
				if (plugin == null)
				{
					client.SendNow(CommandBuilder.ahf());
					return ;
				}
				client.SendNow(CommandBuilder.a(pluginName));
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_exists() : " + e.Message);
			}
		}
	}
}
