using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleRevokeCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string getCommandString()
        {
            return "role_revoke";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            int targetServerId = receivedData.GetNumber(2);
            try {
        		if(!AccessControl.serverUserValid(Server.GetDatabase(), targetUserId, channel.GetData().svr_id)) {
					client.SendNow(CommandBuilder.prRoleSourcePermissionDenied());
				return;
        		}

        		Role tmpRole = null;
        		try {
        			tmpRole = new Role(Server.GetDatabase(), targetRoleId);
        		} catch {
                    SvServer.LogException(null);
					client.SendNow(CommandBuilder.prRoleNotFound());
					return;
        		}
				
				/*only user with IRA access can revoke role assignments of another server */		
				if ((tmpRole.roleServerId != channel.GetData().svr_id) 
				  && (!client.GetChannelAccess().clientAccess("IRA"))) {
						client.SendNow(CommandBuilder.prRevokePermissionDenied());
					return;
				}
				
				RoleAssignmentStore.deleteUserRole(Server.GetDatabase(), targetUserId, targetRoleId, targetServerId);
				
				ClientConnection2 targetClient = channel.GetClientById(targetUserId);
				if(targetClient != null) {
					targetClient.UpdateChannelAccess(true);
				}

				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::role_revoke() : " + e.Message);
			}
            return;
        }
    }
}
