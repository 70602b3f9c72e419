using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class ServerAddUserCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string getCommandString()
        {
            return "server_add_user";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetServerId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            try {
				if(!AccessControl.userValid(Server.GetDatabase(), targetUserId)) {
					client.SendNow(CommandBuilder.prUserIdNotFound());
					return;
				}
				
				if(Authenticator.isServerMember(Server.GetDatabase(), targetUserId, targetServerId)) {
					client.SendNow(CommandBuilder.prServerIdAlreadyMember());
					return;
				}
				
				AccessControl memSvUser = new AccessControl(Server.GetDatabase(), targetUserId);
				
				if(memSvUser.uServerId != 0) {
					return;
				}
				
				if(targetServerId != channel.GetId() && (!client.GetChannelAccess().clientAccess("IU"))) {
					client.SendNow(CommandBuilder.prServerIdOwnerPermDenied());
					return;
				}
				
				
				Authenticator.addServerMember(Server.GetDatabase(), targetUserId, targetServerId);
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) {
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::server_add_user() : " + e.Message);
			}
            return;
        }
    }
}
