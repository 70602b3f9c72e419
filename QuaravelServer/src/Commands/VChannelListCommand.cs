/*
 * Handles vchannel_list. VirtualChannel.beh is called with this server's pg value and the caller's
 * qm. The returned channels are streamed as one batch bracketed by list begin and end messages. No
 * ownership check is made because the query itself is given the caller's qm.
 */
using ServerCore;
using System.Collections.Generic;

namespace Commands
{
	// vchannel_list()
	public class VChannelListCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_list";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
				int uid = userstate.GetUserData().qm;
				int domain = daemonstate.GetData().pg;
				List<VirtualChannel> vchannels = VirtualChannel.beh(base.Server.GetDatabase(), domain, uid);
				try
				{
					// The batch is closed in finally even when sending an item fails, but the end
					// marker is then not sent and the client receives InternalError instead.
					userstate.BeginBatch();
					userstate.Send(CommandBuilder.VChannelListBegin());
					foreach (VirtualChannel vchannel in vchannels)
					{
						userstate.Send(CommandBuilder.VChannelListItem(vchannel));
					}
					userstate.Send(CommandBuilder.VChannelListEnd());
				}
				finally
				{
					userstate.EndBatch();
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_list() : " + ex.Message);
			}
		}
	}
}
