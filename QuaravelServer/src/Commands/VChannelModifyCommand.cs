/*
 * Handles vchannel_modify. Once the channel exists and the caller owns it, both name and password
 * are overwritten and saved with Update. The session copy is then renamed to the stored name. Both
 * fields are always replaced, so a client wanting only a new name must resend the current
 * password.
 */
using ServerCore;

namespace Commands
{
	// vchannel_modify(int vcid, string name, string password)
	public class VChannelModifyCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_modify";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			int vcid = xmlreader.GetNumber(0); //numeric
			string name = xmlreader.GetText(1); //string
			string password = xmlreader.GetText(2); //string
			
			try
			{
				if (!VirtualChannel.ExistsById(base.Server.GetDatabase(), vcid))
				{
					userstate.SendNow(CommandBuilder.VChannelNotFound());
				}
				else
				{
					VirtualChannel vchannel = new VirtualChannel(base.Server.GetDatabase(), vcid);
					if (vchannel.owner_id != userstate.GetUserData().qm)
					{
						userstate.SendNow(CommandBuilder.AccessDenied());
					}
					else
					{
						vchannel.name = name;
						vchannel.shortcuts = password;
						// Update runs before RenameChannel, so if the save throws the session
						// keeps the old name.
						vchannel.Update();
						userstate.RenameChannel(vcid, name);
						userstate.SendNow(CommandBuilder.VChannelModified(vcid));
					}
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_modify() : " + ex.Message);
			}
		}
	}
}
