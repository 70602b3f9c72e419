/*
 * Handles role_list by loading every role for the channel's id and streaming them in one batch
 * between the prtList and prtList_end markers. Each role is filtered on its own: a caller without
 * IRM sees only roles whose oq equals the channel's pg, while an IRM holder sees the whole list.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleListCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_list";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
				System.Collections.Generic.List<Role> roleList = Role.bdv(Server.GetDatabase(), channel.GetId());
				// The IRM flag and pg are read once before the loop, so every item is tested
				// against the same values.
				bool irmClient = client.GetChannelAccess().GetValue("IRM");
				int serverUserId = channel.GetData().pg;
				try {
                    client.BeginBatch();
					client.Send(CommandBuilder.prtList());
					foreach(Role role in roleList) {
						if ((role.oq == serverUserId) || (irmClient)) {
							client.Send(CommandBuilder.listItem(role));
						}
					}
					client.Send(CommandBuilder.prtList_end());
                } finally {
                    client.EndBatch();
                }
			} catch (System.Exception e) {
				SvServer.LogException(e);
      client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_list() : " + e.Message);
			}
            return;
        }
    }
}
