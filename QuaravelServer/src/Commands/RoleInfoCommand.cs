/*
 * Handles role_info. It loads the role whose id is the first numeric argument and refuses it
 * unless its oq matches the channel's pg or the caller holds IRM. It then sends the role record,
 * followed by a batched list of the role's permissions. Any exception along the way is logged and
 * reported to the client as an internal database error.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleInfoCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_info";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
				int targetRoleId = receivedData.GetNumber(0);
				
				Role tmpRole = new Role(Server.GetDatabase(), targetRoleId);
				if(tmpRole.oq != channel.GetData().pg 
					&& (!client.GetChannelAccess().GetValue("IRM"))) {
					client.SendNow(CommandBuilder.prPermissionDenied());
					return;
				}
				
				// The role record goes out before the permissions are queried, so if
				// RolePermission.pc throws, the client has already received roleInfo and then gets
				// the error reply.
				client.SendNow(CommandBuilder.roleInfo(tmpRole));
				
				System.Collections.Generic.List<RolePermission> permissions = RolePermission.pc(Server.GetDatabase(), targetRoleId);
				try {
                    // EndBatch sits in the finally block, so the batch is closed even when a Send
                    // throws.
                    client.BeginBatch();
					
			    		client.Send(CommandBuilder.rolePermissionList());
			    		foreach(RolePermission permission in permissions) {
						   client.Send(CommandBuilder.listItem(permission));
			    		}
			    		client.Send(CommandBuilder.rolePermissionList_end());
                } finally {
                    client.EndBatch();
                }
			} catch (System.Exception e) {
			       SvServer.LogException(e);
                   client.SendNow(CommandBuilder.prErrorIntDatabase());
					Server.GetLog().wt(client, "Parser::role_info() : " + e.Message);
			}
            return;
        }
    }
}
