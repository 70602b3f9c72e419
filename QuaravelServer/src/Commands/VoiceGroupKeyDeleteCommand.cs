/*
 * Handles voicegroupkey_delete by removing the caller's Subscription row for the given uid and
 * answering Ok, or answering VoiceGroupKeyNotFound when no such row exists. The caller's qm is
 * passed to both the check and the delete, so only rows under that qm are looked up or removed.
 */
using ServerCore;

namespace Commands
{
	// voicegroupkey_delete(int uid)
	public class VoiceGroupKeyDeleteCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroupkey_delete";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int uid = xmlreader.GetNumber(0); //numeric
			
			try
			{
				if (!ServerCore.Subscription.Exists(base.Server.GetDatabase(), userstate.GetUserData().qm, uid))
				{
					userstate.SendNow(CommandBuilder.VoiceGroupKeyNotFound());
				}
				else
				{
					ServerCore.Subscription.Delete(base.Server.GetDatabase(), userstate.GetUserData().qm, uid);
					userstate.SendNow(CommandBuilder.Ok());
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroupkey_delete() : " + ex.Message);
			}
		}
	}
}
