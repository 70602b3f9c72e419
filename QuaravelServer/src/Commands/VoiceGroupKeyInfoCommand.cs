/*
 * Handles voicegroupkey_info by sending the caller's Subscription row for the given uid as a
 * single VoiceGroupKeyInfo reply. A missing row answers VoiceGroupKeyNotFound and returns early.
 * The row is loaded with the same qm and uid pair that the existence check used.
 */
using ServerCore;

namespace Commands
{
	// voicegroupkey_info(int uid)
	public class VoiceGroupKeyInfoCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroupkey_info";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int uid = xmlreader.GetNumber(0); //numeric
			
			try
			{
				if (!ServerCore.Subscription.Exists(base.Server.GetDatabase(), userstate.GetUserData().qm, uid))
				{
					userstate.SendNow(CommandBuilder.VoiceGroupKeyNotFound());
					return;
				}
				ServerCore.Subscription userkey = new ServerCore.Subscription(base.Server.GetDatabase(), userstate.GetUserData().qm, uid);
				userstate.SendNow(CommandBuilder.VoiceGroupKeyInfo(userkey));
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroupkey_info() : " + ex.Message);
			}
		}
	}
}
