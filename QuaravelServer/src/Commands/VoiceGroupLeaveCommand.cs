/*
 * Handles voicegroup_leave, the counterpart of voicegroup_join. The group must have a live
 * ClientState, and the caller must currently be one of its sinks; otherwise VoiceGroupNotFound or
 * NotInVoiceGroup is sent. On success the subscription is removed from the caller's session and
 * the departure is broadcast, with no separate reply to the caller.
 */
using ServerCore;

namespace Commands
{
	// voicegroup_leave(int vc)
	public class VoiceGroupLeaveCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_leave";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vc = xmlreader.GetNumber(0); //numeric
			
			try
			{
				ClientState clc = daemonstate.GetVoiceGroupById(vc);
				if (clc == null) { userstate.SendNow(CommandBuilder.VoiceGroupNotFound()); return; }
				
				if (!clc.ContainsSink(userstate)) //not in voice group
				{
					userstate.SendNow(CommandBuilder.NotInVoiceGroup());
					return;
				}
				else
				{
					userstate.RemoveSubscription(clc);
					daemonstate.Broadcast(CommandBuilder.VoiceGroupLeft(vc, userstate.GetUserData().qm));
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_leave() : " + ex.Message);
			}
		}
	}
}
