/*
 * Sets a plugin's quota for one server id. A negative quota gets Z and an unrecorded plugin gets
 * ahh; otherwise the entry is loaded, its oj is set and j() is called, then aif is sent.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class PluginSetQuotaCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "plugin_set_quota";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			string pluginName = args.GetText(0);
			int serverId = args.GetNumber(1);
			int quota = args.GetNumber(2);
			try
			{
				// For example, -1 is rejected while 0 is accepted and stored.
				if (quota < 0)
				{
					client.SendNow(CommandBuilder.Z());
				}
				else
				{
					if (!PluginEntry.bdu(this.Server.GetDatabase(), pluginName, serverId))
					{
						client.SendNow(CommandBuilder.ahh());
					}
					else
					{
						new PluginEntry(this.Server.GetDatabase(), pluginName, serverId)
						{
							oj = quota
						}.j();
						client.SendNow(CommandBuilder.aif());
					}
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::plugin_set_quota() : " + e.Message);
			}
		}
	}
}
