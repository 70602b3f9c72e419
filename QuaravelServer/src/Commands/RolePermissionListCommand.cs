/*
 * Handles role_permissionlist by fetching all permission definitions from the database and sending
 * them as one batch, framed by svPermList and svPermList_end. The reply does not depend on the
 * caller, the channel or any argument.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RolePermissionListCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_permissionlist";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
				      // The whole list is read before the batch starts, so a database failure
				      // produces only the error reply and no partial list.
				      System.Collections.Generic.List<PermissionDefinition> refList = PermissionDefinition.nw(Server.GetDatabase());
          try {
                        client.BeginBatch();
				client.Send(CommandBuilder.svPermList());
				      foreach(PermissionDefinition refItem in refList) {
					  client.Send(CommandBuilder.listItem(refItem));
				      }
				client.Send(CommandBuilder.svPermList_end());
                } finally {
                    client.EndBatch();
                }
			} catch (System.Exception e) {
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_permissionlist() : " + e.Message);
			}
            return;
        }
    }
}
