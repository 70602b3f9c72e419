/*
 * Handles voicegroup_join against the live ClientState registered with the server, so a group with
 * no ClientState is reported as not found. A caller already among its sinks is refused. The caller
 * must then pass a password check and a role check, and holding SJV for the group's sw domain
 * skips both. On success the caller is subscribed and the join is broadcast.
 */
using ServerCore;

namespace Commands
{
	// voicegroup_join(int vc, string password)
	public class VoiceGroupJoinCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_join";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vc = xmlreader.GetNumber(0); //numeric
			string password = xmlreader.GetText(1); //string
			
			try
			{
				ClientState clc = daemonstate.GetVoiceGroupById(vc);
				if (clc == null) { userstate.SendNow(CommandBuilder.VoiceGroupNotFound()); return; }
				VoiceGroup2 vcsettings = clc.aqs();
				
				if (clc.ContainsSink(userstate)) //already in voice group
				{
					userstate.SendNow(CommandBuilder.AlreadyInVoiceGroup());
					return;
				}
				
				PermissionCache vcstats = userstate.GetChannelAccess();
				// A non-empty sy must equal Crypt.md5 of the supplied password unless the caller
				// holds SJV; an empty sy sends VoiceGroupNoPassword and the join continues.
				if (vcsettings.sy.Length > 0)
				{
					if (!vcstats.HasValue("SJV", vcsettings.sw)) { if (vcsettings.sy != Quaravel.Tools.Crypt.md5(password)) { userstate.SendNow(CommandBuilder.WrongVoiceGroupPassword(vc)); return; } }
				}
				else
				{
					userstate.SendNow(CommandBuilder.VoiceGroupNoPassword(vc));
				}
					
				// Without SJV, a positive sz is allowed if RoleAssignmentStore.rv is true for the
				// caller's qm and sz, or if sz equals pt (caller's qs false) or ps (qs true); e.g.
				// qs false, pt 7, sz 7 clears privchange and the join proceeds.
				if (vcsettings.sz > 0) //vchannel assigned
				{
					if (!vcstats.HasValue("SJV", vcsettings.sw))
					{
						if (!ServerCore.RoleAssignmentStore.rv(base.Server.GetDatabase(), userstate.GetUserData().qm, vcsettings.sz))
						{
							bool privchange = true;
							if (!userstate.GetUserData().qs && daemonstate.GetData().pt == vcsettings.sz) { privchange = false; }
							if (userstate.GetUserData().qs && daemonstate.GetData().ps == vcsettings.sz) { privchange = false; }
							if (privchange) { userstate.SendNow(CommandBuilder.AccessDenied()); return; }
						}
					}
				}
				
				// The caller gets no separate reply; the broadcast of VoiceGroupJoined with the
				// caller's qm is the only confirmation sent.
				userstate.AddSubscription(clc);
				daemonstate.Broadcast(CommandBuilder.VoiceGroupJoined(vc, userstate.GetUserData().qm));
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_join() : " + ex.Message);
			}
		}
	}
}
