/*
 * Handles server_ban_list by reading every ban stored for the requested server id and sending them
 * as one batch between prBanList and prBanList_end. The server id comes straight from the client
 * and is never compared with this channel.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class ServerBanListCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "server_ban_list";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetServerId = receivedData.GetNumber(0);
            try {
				// The list is loaded before BeginBatch, so a query failure sends only the error
				// reply.
				System.Collections.Generic.List<Bans> banList = Bans.get(Server.GetDatabase(), targetServerId);
				try {
                    client.BeginBatch();
				client.Send(CommandBuilder.prBanList());
				foreach(Bans ban in banList) {
					client.Send(CommandBuilder.listItem(ban));
				}
				client.Send(CommandBuilder.prBanList_end());
                } finally {
                    client.EndBatch();
                }
			} catch (System.Exception e) { 
                SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::server_ban_list() : " + e.Message);
			}
            return;
        }
    }
}
