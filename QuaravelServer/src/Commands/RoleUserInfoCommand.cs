/*
 * Handles role_user_info by reading the roles assigned to a user id for this channel's id and
 * sending them as one batch. Each item carries the user id along with the role's oq and oo.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleUserInfoCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_user_info";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
	       	int targetUserId = receivedData.GetNumber(0);
		System.Collections.Generic.List<Role> userRoleList = RoleAssignmentStore.rt(Server.GetDatabase(), targetUserId, channel.GetId());
		try {
                client.BeginBatch();
		client.Send(CommandBuilder.prUserRoleList());
		foreach(Role userRole in userRoleList) {
			client.Send(CommandBuilder.listItem(targetUserId,userRole.oq,userRole.oo));
		}
		client.Send(CommandBuilder.prUserRoleList_end());
                } finally {
                    client.EndBatch();
                }
		}catch (System.Exception e) { 
		// Any exception, whether from the lookup or from sending, is answered with
		// user-id-not-found rather than the database error the other commands use.
		SvServer.LogException(e);
           client.SendNow(CommandBuilder.prUserIdNotFound());
		Server.GetLog().wt(client, "Parser::role_user_info() : " + e.Message);
   	}
   	return;
    }
    }
}
