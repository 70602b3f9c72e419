/*
 * Handles "logout" by logging the user's display name and disconnecting the connection; any
 * exception is logged and no reply is sent.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class LogoutCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "logout";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				// Logging comes first, so the display name is read while the connection is still
				// registered.
				this.Server.GetLog().LogComponent(client, "User '" + client.GetDisplayName() + "' logged out");
				clientServer.DisconnectClient(client);
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				this.Server.GetLog().LogComponentException(client, "Parser::logout() : " + e.Message);
			}
		}
	}
}
