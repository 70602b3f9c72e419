/*
 * Handles vchannel_info for the owner. The channel record goes out as one immediate message. The
 * members from FileStore.GetMembersForVChannel then follow as a batch framed by begin and end
 * markers. Each member is sent as its kind cast to int plus its target id, the same pair that
 * add_member and remove_member take.
 */
using ServerCore;
using System.Collections.Generic;

namespace Commands
{
	// vchannel_info(int vcid)
	public class VChannelInfoCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_info";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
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
						// The info reply is sent with SendNow before the batch opens, so it is not
						// part of the framed member list.
						userstate.SendNow(CommandBuilder.VChannelInfo(vchannel));
						List<R.Subscription> members = FileStore.GetMembersForVChannel(base.Server.GetDatabase(), vcid);
						try
						{
							// EndBatch sits in finally so the batch is closed even if building a
							// member message throws, though the end marker is then skipped and the
							// outer catch reports InternalError.
							userstate.BeginBatch();
							userstate.Send(CommandBuilder.VChannelMembersBegin());
							// An empty member list still produces a begin and end pair with
							// nothing between.
							foreach (R.Subscription member in members)
							{
								userstate.Send(CommandBuilder.VChannelMember(vcid, (int)member.Kind, member.TargetId));
							}
							userstate.Send(CommandBuilder.VChannelMembersEnd());
						}
						finally
						{
							userstate.EndBatch();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_info() : " + ex.Message);
			}
		}
	}
}
