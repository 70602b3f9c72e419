/*
 * Handles server_add_userban: records a ban on the current remote IP of a user connected to a
 * running server. It finds the server by the given id through Server.FindServerByPort and treats a
 * missing or passive server as not found. It then reads the target client's address and refuses if
 * le returns true. Otherwise it stores a Bans record filled the same way as in server_add_ban, and
 * finally calls BroadcastPacketToPort with the user id, the caller's qm and the server id.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class ServerAddUserBanCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "server_add_userban";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetServerId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            string targetDescription = receivedData.GetText(2);
            DateTime targetExpire = receivedData.GetTimestamp(3);
            try {
				ClientServer tmpChannel = null;
				ServerBase tChannel = Server.FindServerByPort(targetServerId);
				// Only a non-passive server is cast to ClientServer. A passive one leaves
				// tmpChannel null and gets server-not-found.
				if(tChannel != null && tChannel.IsPassive() == false) {
					tmpChannel = (ClientServer)tChannel;
				}
				
				
				if(tmpChannel == null ) {
					client.SendNow(CommandBuilder.prServerIdNotFound());
					return;
				}
				
				ClientConnection2 targetClient = tmpChannel.GetClientById(targetUserId);
				if(targetClient == null) {
					client.SendNow(CommandBuilder.prUserIdNotFound());
					return;
				}
				

				// The ban uses the address the user is connected from right now, so the user must
				// be online on that server or the command stops with user-not-found.
				string targetAddress = targetClient.GetRemoteIp();
				
				Bans tmpBan = new Bans(Server.GetDatabase());
				if(tmpBan.le(targetServerId, targetAddress)) {
					client.SendNow(CommandBuilder.prAddrAlreadyBanned());
					return;
				}
				tmpBan.la = DateTime.Now;
				tmpBan.lb = client.GetUserData().qm;
				tmpBan.ky = targetServerId;
				tmpBan.kz = targetAddress;
				tmpBan.lc = targetDescription;
				tmpBan.ld = targetExpire;
				tmpBan.I();

				Server.BroadcastPacketToPort(targetUserId, client.GetUserData().qm, targetServerId, null);
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) {
				SvServer.LogException(e);
           client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::server_add_userban() : " + e.Message);
			}
            return;
        }
    }
}
