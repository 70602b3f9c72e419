/*
 * Handles voicegroupkey_list. The rows returned by Subscription.bel for this server's id and the
 * caller's qm are sent as one batch framed by list begin and end messages.
 */
using ServerCore;
using System.Collections.Generic;

namespace Commands
{
	// voicegroupkey_list()
	public class VoiceGroupKeyListCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroupkey_list";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
				List<ServerCore.Subscription> userkeys = ServerCore.Subscription.bel(base.Server.GetDatabase(), daemonstate.GetId(), userstate.GetUserData().qm);
				try
				{
					userstate.BeginBatch();
					userstate.Send(CommandBuilder.VoiceGroupKeyListBegin());
					foreach (ServerCore.Subscription userkey in userkeys)
					{
						userstate.Send(CommandBuilder.VoiceGroupKeyListItem(userkey));
					}
				}
				finally
				{
					// The end marker is sent in finally together with EndBatch, so the client gets
					// a closed list even when an item fails; the outer catch then adds
					// InternalError, whereas vchannel_list skips its end marker on failure.
					userstate.Send(CommandBuilder.VoiceGroupKeyListEnd());
					userstate.EndBatch();
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroupkey_list() : " + ex.Message);
			}
		}
	}
}
