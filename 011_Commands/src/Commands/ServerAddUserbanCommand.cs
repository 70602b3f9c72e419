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
        public override string getCommandString()
        {
            return "server_add_userban";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetServerId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            string targetDescription = receivedData.GetText(2);
            DateTime targetExpire = receivedData.GetTimestamp(3);
            try {
				ClientServer tmpChannel = null;
				ServerBase tChannel = Server.FindServerByPort(targetServerId);
				if(tChannel.IsPassive() == false) {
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
				

				string targetAddress = targetClient.GetRemoteIp();
				
				Bans tmpBan = new Bans(Server.GetDatabase());
				if(tmpBan.svAddrBanIsBanned(targetServerId, targetAddress)) {
					client.SendNow(CommandBuilder.prAddrAlreadyBanned());
					return;
				}
				tmpBan.banDateTime = DateTime.Now;
				tmpBan.banFromUser = client.GetUserData().qUserId;
				tmpBan.banServerId = targetServerId;
				tmpBan.banAddrLo = targetAddress;
				tmpBan.banReason = targetDescription;
				tmpBan.banExpires = targetExpire;
				tmpBan.createRecord();

				Server.BroadcastPacketToPort(targetUserId, client.GetUserData().qUserId, targetServerId, null);
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) {
				SvServer.LogException(e);
           client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::server_add_userban() : " + e.Message);
			}
            return;
        }
    }
}
