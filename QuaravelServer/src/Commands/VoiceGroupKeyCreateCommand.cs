/*
 * Handles voicegroupkey_create as an upsert keyed on the caller's qm and the given uid. An
 * existing Subscription row has only its tn value replaced. Otherwise a new row is inserted with
 * tl set to the caller's qm, tm to uid and tn to the supplied string. Both paths answer Ok.
 */
using ServerCore;

namespace Commands
{
	// voicegroupkey_create(int uid, string keystr)
	public class VoiceGroupKeyCreateCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroupkey_create";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int uid = xmlreader.GetNumber(0); //numeric
			string keystr = xmlreader.GetText(1); //string
			
			try
			{
				// The check and the load both pass the caller's qm together with uid, so only the
				// caller's own row for that uid is updated.
				if (ServerCore.Subscription.Exists(base.Server.GetDatabase(), userstate.GetUserData().qm, uid))
				{
					ServerCore.Subscription userkeyexisting = new ServerCore.Subscription(base.Server.GetDatabase(), userstate.GetUserData().qm, uid);
					userkeyexisting.tn = keystr;
					userkeyexisting.Update();
				}
				else
				{
					ServerCore.Subscription userkey = new ServerCore.Subscription(base.Server.GetDatabase());
					userkey.tl = userstate.GetUserData().qm;
					userkey.tm = uid;
					userkey.tn = keystr;
					userkey.Insert();
				}
				
				userstate.SendNow(CommandBuilder.Ok());
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroupkey_create() : " + ex.Message);
			}
		}
	}
}
