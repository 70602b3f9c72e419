/*
 * Handles the role_delete command. It reads a role id and rejects the request if no such role
 * exists. It also rejects it when the role's oq differs from the channel's pg and the client lacks
 * the IRM access flag. Otherwise it visits the users assigned to the role for this channel: for
 * each one the channel returns a client for, it calls DeleteUserRole and refreshes that client's
 * channel access. It then calls RoleAssignmentStore.rw and J on the role and replies with success.
 * Any exception is logged and answered with an internal database error.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleDeleteCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_delete";
        }
        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
				      // The role id is the first numeric argument, at index 0, of the received
				      // data.
				      int targetRoleId = receivedData.GetNumber(0);
				      
							//validate the role exists
				      if(!Role.ExistsById(Server.GetDatabase(), targetRoleId)) {
					       client.SendNow(CommandBuilder.prRoleNotFound()); //role not found error
					       return;
				      }
				
				      Role tmpRole = new Role(Server.GetDatabase(), targetRoleId);
				
					/* only user with IRM access can delete 
					 a role of another server */		
					if ((tmpRole.oq != channel.GetData().pg) 
					  && (!client.GetChannelAccess().GetValue("IRM"))) {
								client.SendNow(CommandBuilder.prPermissionDenied());
								return;
					}
			
					  System.Collections.Generic.List<int> assignedUsersList = RoleAssignmentStore.GetUserIds(Server.GetDatabase(), targetRoleId, channel.GetData().pg);
					  foreach(int assignedServerUserId in assignedUsersList) {
						     // This inner try stops one failing user from ending the loop, so the
						     // remaining users are still processed and the success reply is still
						     // sent.
						     try {
							         ClientConnection2 assignedClient = channel.GetClientById(assignedServerUserId);
							             if(assignedClient != null) {
								                  RoleAssignmentStore.DeleteUserRole(Server.GetDatabase(), assignedServerUserId, targetRoleId);
								                  assignedClient.UpdateChannelAccess(true);
							    }
				       } catch {
                        SvServer.LogException(null);
				       }
				  }
				RoleAssignmentStore.rw(Server.GetDatabase(), targetRoleId);
				
				tmpRole.J();
				
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
				 SvServer.LogException(e);
                 client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_delete() : " + e.Message);
			}
      return;
    }
  }
}
