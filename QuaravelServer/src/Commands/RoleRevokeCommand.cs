/*
 * Handles role_revoke. It checks the target user against the channel's pg through D.rp and then
 * loads the role. It requires IRA when the role's oq is not the channel's pg. It then removes the
 * assignment through RoleAssignmentStore.ru and refreshes the target's channel access if they are
 * connected here. Each refusal sends its own error code and stops.
 */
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
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_revoke";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetUserId = receivedData.GetNumber(1);
            int targetServerId = receivedData.GetNumber(2);
            try {
        		if(!D.rp(Server.GetDatabase(), targetUserId, channel.GetData().pg)) {
					client.SendNow(CommandBuilder.prRoleSourcePermissionDenied());
				return;
        		}

        		Role tmpRole = null;
        		// The role load has its own try, so a failed load is answered with role-not-found
        		// rather than the outer database error.
        		try {
        			tmpRole = new Role(Server.GetDatabase(), targetRoleId);
        		} catch {
                    SvServer.LogException(null);
					client.SendNow(CommandBuilder.prRoleNotFound());
					return;
        		}
				
				/*only user with IRA access can revoke role assignments of another server */		
				if ((tmpRole.oq != channel.GetData().pg) 
				  && (!client.GetChannelAccess().GetValue("IRA"))) {
						client.SendNow(CommandBuilder.prRevokePermissionDenied());
					return;
				}
				
				RoleAssignmentStore.ru(Server.GetDatabase(), targetUserId, targetRoleId, targetServerId);
				
				// The refresh runs after the store change, so a connected target's access reflects
				// the removed role. If the user is not on this channel, nothing is refreshed.
				ClientConnection2 targetClient = channel.GetClientById(targetUserId);
				if(targetClient != null) {
					targetClient.UpdateChannelAccess(true);
				}

				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_revoke() : " + e.Message);
			}
            return;
        }
    }
}
