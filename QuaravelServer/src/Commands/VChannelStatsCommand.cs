/*
 * Handles vchannel_stats by replying with the caller's UVC value from the permission cache, the
 * same value vchannel_create compares against; it is 0 when no UVC entry exists, and no channels
 * are counted here.
 */
using ServerCore;

namespace Commands
{
	// vchannel_stats()
	public class VChannelStatsCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_stats";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
				PermissionCache vcstats = userstate.GetChannelAccess();
				int vcounter = vcstats.GetValue("UVC", 0);
				
				userstate.SendNow(CommandBuilder.VChannelStats(vcounter));
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_stats() : " + ex.Message);
			}
		}
	}
}
