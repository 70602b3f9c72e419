using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class ServerAddBanCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "server_add_ban";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            // All four arguments are read outside the try, so a failure while reading them is not
            // answered with the database error reply from this method.
            int targetServerId = receivedData.GetNumber(0);
            string targetAddress = receivedData.GetText(1);
            string targetDescription = receivedData.GetText(2);
            DateTime targetExpire = receivedData.GetTimestamp(3);
            try {
	       	if (!Quaravel.Tools.IpTools.verifyBanAddress(targetAddress)) {
			client.SendNow(CommandBuilder.prBadParameter());
			return;
	       	}
			
			LoginInfo tmpServer = new LoginInfo(Server.GetDatabase());
			if(!tmpServer.ql(targetServerId)) {
				client.SendNow(CommandBuilder.svrServerNotFound());
				return;
			}
			
			//check if address is already banned
			Bans tmpBan = new Bans(Server.GetDatabase());
			if(tmpBan.le(targetServerId, targetAddress)) {
				client.SendNow(CommandBuilder.prAddrAlreadyBanned());
				return;
			}
			
			
			// la takes DateTime.Now, the server's local time, while ld keeps the expiry exactly as
			// the client sent it.
			tmpBan.la = DateTime.Now;
			tmpBan.lb = client.GetUserData().qm;
			tmpBan.ky = targetServerId;
			tmpBan.kz = targetAddress;
			tmpBan.lc = targetDescription;
			tmpBan.ld = targetExpire;
			tmpBan.I();

			client.SendNow(CommandBuilder.prSuccess());
		} catch (System.Exception e) {
			SvServer.LogException(e);
            client.SendNow(CommandBuilder.prErrorIntDatabase());
			Server.GetLog().wt(client, "Parser::server_add_ban() : " + e.Message);
		}
		return;
    }
    }
}
