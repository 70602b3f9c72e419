/*
 * Handles vchannel_delete, allowed only for the channel's owner. FileStore.su is called with the
 * channel id before the channel record itself is deleted. The channel is then dropped from the
 * caller's session and Ok is sent.
 */
using ServerCore;

namespace Commands
{
	// vchannel_delete(int vcid)
	public class VChannelDeleteCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_delete";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
				// Unlike add_member, the argument is read inside the try, so a failure while
				// reading it is answered with InternalError.
				int vcid = xmlreader.GetNumber(0); //numeric
				if (!VirtualChannel.ExistsById(base.Server.GetDatabase(), vcid))
				{
					userstate.SendNow(CommandBuilder.VChannelNotFound());
				}
				else
				{
					VirtualChannel vchannel = new VirtualChannel(base.Server.GetDatabase(), vcid);
					if (vchannel.owner_id != userstate.GetUserData().qm)
					{
						userstate.SendNow(CommandBuilder.AccessDenied());
					}
					else
					{
						FileStore.su(base.Server.GetDatabase(), vcid);
						vchannel.Delete();
						// The session entry is removed only after the database delete succeeded,
						// so a failed delete leaves the session unchanged.
						userstate.RemoveChannel(vcid);
						userstate.SendNow(CommandBuilder.Ok());
					}
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_delete() : " + ex.Message);
			}
		}
	}
}
