/*
 * Handles the vchannel_add_member request. The virtual channel must exist and its owner_id must
 * equal the caller's qm. The target id must then exist for the requested kind, and duplicates are
 * refused. Finally the membership is written through FileStore.Insert and mirrored on the caller's
 * in-memory channel through AddSubscription. Every refusal is a single SendNow reply that ends the
 * request.
 */
using ServerCore;

namespace Commands
{
	// vchannel_add_member(int vcid, int type, int uid)
	public class VChannelAddMemberCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_add_member";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			// The three arguments are read before the try block, so a failure while reading them
			// is not caught or reported by this handler.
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
					// Only the owner may change the member list; anyone else gets AccessDenied.
					if (vchannel.owner_id != userstate.GetUserData().qm)
					{
						userstate.SendNow(CommandBuilder.AccessDenied());
					}
					else
					{
						// The raw type number is cast straight to R.TargetKind, and a value
						// matching none of the three cases below passes the switch with no
						// existence lookup.
						R.TargetKind vt = (R.TargetKind)vchanneltype;
						// Each kind uses a different lookup (Channel2.mg, Role.ExistsOnServer,
						// D.rp), and all three are given this server's pg value; a false result
						// answers MemberTargetNotFound and returns.
						int domain = daemonstate.GetData().pg;
						R member;
						switch (vt)
						{
							case R.TargetKind.Room:
								{
									if (!Channel2.mg(base.Server.GetDatabase(), domain, uid))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
							case R.TargetKind.Multiple:
								{
									if (!ServerCore.Role.ExistsOnServer(base.Server.GetDatabase(), uid, domain))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
							case R.TargetKind.Single:
								{
									if (!D.rp(base.Server.GetDatabase(), uid, domain))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
						}
						// A membership is the triple (vcid, type, uid), so the same uid can be
						// added once for each kind.
						if (FileStore.Exists(base.Server.GetDatabase(), vcid, vchanneltype, uid))
						{
							userstate.SendNow(CommandBuilder.MemberAlreadyAdded());
						}
						else
						{
							FileStore.Insert(base.Server.GetDatabase(), vcid, vchanneltype, uid);
							// The session's channel object receives the same subscription that was
							// just stored, so the caller's live view follows the stored rows.
							member = userstate.GetChannelById(vcid);
							member.AddSubscription(vt, uid);
							userstate.SendNow(CommandBuilder.Ok());
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any failure is written both to the library's exception log and to the server log
				// tagged with the caller, while the client only sees InternalError.
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_add_member() : " + ex.Message);
			}
		}
	}
}
