/*
 * Handles voicegroup_info by sending the group record as one reply. Existence is checked by
 * comparing the loaded sv with the requested id. A group in a domain whose mc flag is set is
 * hidden from callers lacking SHC for it. Both the missing and the hidden case get the same
 * VoiceGroupNotFound reply, so the caller cannot tell them apart.
 */
using ServerCore;

namespace Commands
{
	// voicegroup_info(int vc)
	public class VoiceGroupInfoCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_info";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vc = xmlreader.GetNumber(0); //numeric
			
			try
			{
				VoiceGroup2 vcsettings = new VoiceGroup2(base.Server.GetDatabase(), vc);
				if (vcsettings.sv != vc)
				{
					userstate.SendNow(CommandBuilder.VoiceGroupNotFound());
					return;
				}
				
				Channel2 shvoicedomain = new Channel2(base.Server.GetDatabase(), vcsettings.sw);
				if (shvoicedomain.mc)
				{
					PermissionCache vcstats = userstate.GetChannelAccess();
					if (!vcstats.HasValue("SHC", vcsettings.sw))
					{
						userstate.SendNow(CommandBuilder.VoiceGroupNotFound());
						return;
					}
				}
				
				userstate.SendNow(CommandBuilder.VoiceGroupInfo(vcsettings));
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_info() : " + ex.Message);
			}
		}
	}
}
