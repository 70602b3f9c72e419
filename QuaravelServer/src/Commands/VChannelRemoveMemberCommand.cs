/*
 * Handles vchannel_remove_member, the reverse of add_member. After the existence and ownership
 * checks, the (vcid, type, uid) row must exist. It is then deleted from FileStore, and the
 * matching subscription is removed from the caller's in-memory channel. The target itself is not
 * looked up here, only the stored membership row.
 */
using ServerCore;

namespace Commands
{
	// vchannel_remove_member(int vcid, int type, int uid)
	public class VChannelRemoveMemberCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_remove_member";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vcid = xmlreader.GetNumber(0); //numeric
			int vchanneltype = xmlreader.GetNumber(1); //numeric
			int uid = xmlreader.GetNumber(2); //numeric
			
			try
			{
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
						// A missing membership answers MemberNotFound rather than a silent Ok.
						if (!FileStore.Exists(base.Server.GetDatabase(), vcid, vchanneltype, uid))
						{
							userstate.SendNow(CommandBuilder.MemberNotFound());
						}
						else
						{
							FileStore.Delete(base.Server.GetDatabase(), vcid, vchanneltype, uid);
							// The type is cast only after a stored row with that same number was
							// found and deleted.
							R.TargetKind vt = (R.TargetKind)vchanneltype;
							R member = userstate.GetChannelById(vcid);
							member.RemoveSubscription(vt, uid);
							userstate.SendNow(CommandBuilder.Ok());
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_remove_member() : " + ex.Message);
			}
		}
	}
}
