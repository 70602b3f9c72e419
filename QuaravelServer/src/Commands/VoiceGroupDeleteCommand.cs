/*
 * Handles voicegroup_delete. A loaded sv that differs from the requested id means the group is not
 * found, and the caller needs CV for the group's sw domain. Subscription.tp is then called with
 * the id, the record is deleted, and the context cache is invalidated. Any live ClientState is
 * passed to z and unregistered, and the deletion is announced, only to SHC holders when the
 * domain's mc flag is set.
 */
using ServerCore;

namespace Commands
{
	// voicegroup_delete(int vc)
	public class VoiceGroupDeleteCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_delete";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vc = xmlreader.GetNumber(0); //numeric
			
			try
			{
				VoiceGroup2 vcsettings = new VoiceGroup2(base.Server.GetDatabase(), vc);
				// A missing group is detected by this id comparison rather than by an exception.
				if (vcsettings.sv != vc)
				{
					userstate.SendNow(CommandBuilder.VoiceGroupNotFound());
					return;
				}
				
				PermissionCache vcstats = userstate.GetChannelAccess();
				if (!vcstats.HasValue("CV", vcsettings.sw))
				{
					userstate.SendNow(CommandBuilder.AccessDenied());
					return;
				}
					
				ServerCore.Subscription.tp(base.Server.GetDatabase(), vc);
				vcsettings.Delete();
				
				daemonstate.GetContext().InvalidateRoom(vc);
				
				ClientState vclc = daemonstate.GetVoiceGroupById(vc);
				// A stored group may have no live ClientState, in which case teardown is skipped
				// and the broadcast still happens.
				if (vclc != null)
				{
					vclc.z();
					daemonstate.RemoveVoiceGroup(vclc);
				}
				
				// vcsettings is still in memory after Delete, so its sw value can still pick the
				// domain here.
				Channel2 shvoicedomain = new Channel2(base.Server.GetDatabase(), vcsettings.sw);
				if (shvoicedomain.mc) { daemonstate.BroadcastFiltered(CommandBuilder.VoiceGroupDeleted(vc), "SHC"); }
				else { daemonstate.Broadcast(CommandBuilder.VoiceGroupDeleted(vc)); }

			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_delete() : " + ex.Message);
			}
		}
	}
}
