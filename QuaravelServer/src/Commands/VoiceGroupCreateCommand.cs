/*
 * Handles voicegroup_create. The caller needs CV for the requested domain, the domain must pass
 * Channel2.mg for this server's id, and a positive role argument must name a role on this server.
 * A name already used in the domain is refused. Otherwise the group is inserted, the context cache
 * is invalidated, and a live ClientState is built and registered with the server. The creation is
 * then announced, only to sessions holding SHC when the domain's mc flag is set.
 */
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
			// All eight arguments are read before the try, so a failure while reading them is not
			// caught by this handler.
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
				if (!Channel2.mg(base.Server.GetDatabase(), daemonstate.GetId(), domain))
				{
					userstate.SendNow(CommandBuilder.DomainNotFound());
					return;
				}
				Channel2 shvoicedomain = new Channel2(base.Server.GetDatabase(), domain);
				// A value of 0 or below attaches no role and skips this lookup; the value is still
				// copied into sz unchanged.
				if (vchannel > 0)
				{
					if (!Role.ExistsOnServer(base.Server.GetDatabase(), vchannel, daemonstate.GetId()))
					{
						userstate.SendNow(CommandBuilder.RoleNotFound());
						return;
					}
				}
				VoiceGroup2 vc = new VoiceGroup2(base.Server.GetDatabase());
				// Uniqueness is checked per domain, so the same name may exist in other domains.
				if (vc.Exists(domain, name)) //verify domain_ptr, childptr are unique
				{
					userstate.SendNow(CommandBuilder.VoiceGroupNameInUse());
					return;
				}
				
				vc.date_created = System.DateTime.Now;
				vc.sw = domain;
				vc.created_by = userstate.GetUserData().qm;
				vc.sz = vchannel;
				vc.sx = name;
				vc.sy = description;
				// Insert returns the new id, which is kept in sv so the cache, the ClientState and
				// the broadcast all carry it.
				vc.sv = vc.Insert();

				// InvalidateRoom receives the whole record here, while voicegroup_delete passes
				// only the id.
				daemonstate.GetContext().InvalidateRoom(vc);
				
				ClientState vclc = new ClientState(vc, daemonstate, base.Server);
				daemonstate.AddVoiceGroup(vclc);

				// The Channel2 record loaded before the insert decides the audience: with mc set,
				// only sessions filtered by SHC hear about the group.
				if (shvoicedomain.mc) { daemonstate.BroadcastFiltered(CommandBuilder.VoiceGroupCreated(vc), "SHC"); }
				else { daemonstate.Broadcast(CommandBuilder.VoiceGroupCreated(vc)); }
				
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_create() : " + ex.Message);
			}
		}
	}
}
