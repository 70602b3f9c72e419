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
			int vcid = xmlreader.GetNumber(0); //numeric
			int vchanneltype = xmlreader.GetNumber(1); //numeric
			int uid = xmlreader.GetNumber(2); //numeric
			
			try
			{
				if (!VirtualChannel.Exists(base.Server.GetDatabase(), vcid))
				{
					userstate.SendNow(CommandBuilder.VChannelNotFound());
				}
				else
				{
					VirtualChannel vchannel = new VirtualChannel(base.Server.GetDatabase(), vcid);
					if (vchannel.OwnerId != userstate.GetUserData().UserId)
					{
						userstate.SendNow(CommandBuilder.AccessDenied());
					}
					else
					{
						RelaySubscriber.TargetKind vt = (RelaySubscriber.TargetKind)vchanneltype;
						int domain = daemonstate.GetData().DomainId;
						RelaySubscriber member;
						switch (vt)
						{
							case RelaySubscriber.TargetKind.SHAREDUSER:
								{
									if (!Channel2.Exists(base.Server.GetDatabase(), domain, uid))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
							case RelaySubscriber.TargetKind.USERGROUP:
								{
									if (!ServerCore.Role.Exists(base.Server.GetDatabase(), uid, domain))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
							case RelaySubscriber.TargetKind.USER:
								{
									if (!AccessControl.Exists(base.Server.GetDatabase(), uid, domain))
									{
										userstate.SendNow(CommandBuilder.MemberTargetNotFound());
										return;
									}
									break;
								}
						}
						if (FileStore.HasMember(base.Server.GetDatabase(), vcid, vchanneltype, uid))
						{
							userstate.SendNow(CommandBuilder.MemberAlreadyAdded());
						}
						else
						{
							FileStore.AddMember(base.Server.GetDatabase(), vcid, vchanneltype, uid);
							member = userstate.GetChannelById(vcid);
							member.AddSubscription(vt, uid);
							userstate.SendNow(CommandBuilder.Ok());
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().Write(userstate, "Parser::vchannel_add_member() : " + ex.Message);
			}
		}
	}
}
