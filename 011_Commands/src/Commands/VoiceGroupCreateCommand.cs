using ServerCore;

namespace Commands
{
	// voicegroup_create(int domain_ptr, string name, string description, [mutable] int vchannel_ptr, int merge_strict)
	public class VoiceGroupCreateCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_create";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int domain = xmlreader.GetNumber(0); //numeric
			string name = xmlreader.GetText(1); //string
			string description = xmlreader.GetText(2); //string
			int vchannel = xmlreader.GetNumber(3); //numeric int
			xmlreader.GetFlag(4);
			xmlreader.GetFlag(5);
			xmlreader.GetFlag(6);
			xmlreader.GetFlag(7);
			
			try
				{
				PermissionCache vcstats = userstate.GetChannelAccess();
				if (!vcstats.HasValue("CV", domain))
				{
					userstate.SendNow(CommandBuilder.AccessDenied());
					return;
				}
				if (!Channel2.Exists(base.Server.GetDatabase(), daemonstate.GetId(), domain))
				{
					userstate.SendNow(CommandBuilder.DomainNotFound());
					return;
				}
				Channel2 shvoicedomain = new Channel2(base.Server.GetDatabase(), domain);
				if (vchannel > 0)
				{
					if (!Role.Exists(base.Server.GetDatabase(), vchannel, daemonstate.GetId()))
					{
						userstate.SendNow(CommandBuilder.RoleNotFound());
						return;
					}
				}
				VoiceGroup2 vc = new VoiceGroup2(base.Server.GetDatabase());
				if (vc.NameExists(domain, name)) //verify domain_ptr, childptr are unique
				{
					userstate.SendNow(CommandBuilder.VoiceGroupNameInUse());
					return;
				}
				
				vc.Created = System.DateTime.Now;
				vc.DomainId = domain;
				vc.CreatorId = userstate.GetUserData().UserId;
				vc.RoleId = vchannel;
				vc.Name = name;
				vc.Password = description;
				vc.Id = vc.Insert();

				daemonstate.GetContext().InvalidateRoom(vc);
				
				ClientState vclc = new ClientState(vc, daemonstate, base.Server);
				daemonstate.AddVoiceGroup(vclc);

				if (shvoicedomain.IsHub) { daemonstate.BroadcastFiltered(CommandBuilder.VoiceGroupCreated(vc), "SHC"); }
				else { daemonstate.Broadcast(CommandBuilder.VoiceGroupCreated(vc)); }
				
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().Write(userstate, "Parser::voicegroup_create() : " + ex.Message);
			}
		}
	}
}
