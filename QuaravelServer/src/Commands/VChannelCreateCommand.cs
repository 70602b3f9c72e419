/*
 * Handles vchannel_create. It first enforces a per-user quota taken from the caller's permission
 * cache. It then rejects a name the caller already uses on this server. Otherwise it inserts the
 * channel and registers it in the caller's session under the id that Insert returns.
 */
using ServerCore;

namespace Commands
{
	// vchannel_create(string name, string password)
	public class VChannelCreateCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_create";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			string name = xmlreader.GetText(0); //string
			string password = xmlreader.GetText(1); //string
			
			try
			{
				PermissionCache vcstats = userstate.GetChannelAccess();
				int vcounter = VirtualChannel.GetCountForUser(base.Server.GetDatabase(), userstate.GetUserData().qm);
				// Callers whose permission cache is unrestricted skip the quota entirely.
				if (!vcstats.IsUnrestricted())
				{
					// UVC is the allowed count and defaults to 0, so a restricted caller with no
					// UVC entry can create nothing; e.g. UVC 3 with 3 existing channels gives 3 <=
					// 3 and is refused.
					if (vcstats.GetValue("UVC", 0) <= vcounter)
					{
						userstate.SendNow(CommandBuilder.VChannelLimitReached());
						return;
					}
				}
				int creator = userstate.GetUserData().qm;
				int domain = daemonstate.GetData().pg;
				// Names only need to be unique for this creator on this server.
				if (VirtualChannel.Exists(base.Server.GetDatabase(), creator, domain, name))
				{
					userstate.SendNow(CommandBuilder.VChannelNameInUse());
				}
				else
				{
					VirtualChannel vchannel = new VirtualChannel(base.Server.GetDatabase());
					vchannel.owner_id = userstate.GetUserData().qm;
					vchannel.name = name;
					// The password argument is stored in the shortcuts field.
					vchannel.shortcuts = password;
					vchannel.server_id = daemonstate.GetData().pg;
					// Insert returns the new id, which both the session entry and the
					// VChannelCreated reply need.
					int vcid = vchannel.Insert();
					userstate.AddChannel(vcid, name);
					userstate.SendNow(CommandBuilder.VChannelCreated(vcid));
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::vchannel_create() : " + ex.Message);
			}
		}
	}
}
