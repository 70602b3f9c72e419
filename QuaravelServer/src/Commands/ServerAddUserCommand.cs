/*
 * Handles server_add_user: makes a registered user a member of a server. Before doing so it checks
 * that the user exists, is not already a member, and has a qv of zero. It also requires that the
 * caller either targets this channel's id or holds IU.
 */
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
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "server_add_user";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetServerId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            try {
				if(!D.ExistsRegistered(Server.GetDatabase(), targetUserId)) {
					client.SendNow(CommandBuilder.prUserIdNotFound());
					return;
				}
				
				if(Authenticator.sa(Server.GetDatabase(), targetUserId, targetServerId)) {
					client.SendNow(CommandBuilder.prServerIdAlreadyMember());
					return;
				}
				
				D memSvUser = new D(Server.GetDatabase(), targetUserId);
				
				if(memSvUser.qv != 0) {
					return;
				}
				
				// This check uses akn rather than GetValue, and it compares the server id with
				// channel.GetId rather than with pg as the role commands do.
				if(targetServerId != channel.GetId() && (!client.GetChannelAccess().akn("IU"))) {
					client.SendNow(CommandBuilder.prServerIdOwnerPermDenied());
					return;
				}
				
				
				// Membership is written only after every check passes, so a refused request leaves
				// the membership table untouched.
				Authenticator.Insert(Server.GetDatabase(), targetUserId, targetServerId);
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) {
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::server_add_user() : " + e.Message);
			}
            return;
        }
    }
}
