/*
 * Handles role_reevaluate. After confirming that the role exists and that the caller may manage
 * it, it refreshes channel access for connected clients tied to that role and then replies with
 * success. Clients are refreshed in up to three passes: by the channel's ps role, by its pt role,
 * and by stored assignments. Two flags let the last pass skip clients the first two passes already
 * refreshed.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleReevaluateCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_reevaluate";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
	        		int targetRoleId = receivedData.GetNumber(0);

					//validate the role exists
					if(!Role.ExistsById(Server.GetDatabase(), targetRoleId)) {
					    client.SendNow(CommandBuilder.prRoleNotFound()); //role not found error
					    return;
					}
				
					Role tmpRole = new Role(Server.GetDatabase(), targetRoleId);
					if(tmpRole.oq != channel.GetData().pg 
						&& (!client.GetChannelAccess().GetValue("IRM"))) {
					    client.SendNow(CommandBuilder.prPermissionDenied()); //permission denied
					    return;
					}
				
					bool foundPublic = false;
					bool foundDefaultRx = false;
					//recheck all clients in case their default role has changed
					if(channel.GetData().ps == targetRoleId) {
						lock(channel.clients) {
							foreach(ClientConnection2 tmpClient in channel.clients) {
								try {
									if (tmpClient.GetUserData().qs) {
										tmpClient.UpdateChannelAccess(true);
									}
								} catch { /* some client error */
				                    SvServer.LogException(null);
								}
							}
						}
						foundPublic = true;
					}
				
					// This is the same pass for the pt role, this time over clients whose qs is
					// false.
					if(channel.GetData().pt == targetRoleId) {
						lock(channel.clients) {
							foreach(ClientConnection2 tmpClient in channel.clients) {
								try {
									if (!tmpClient.GetUserData().qs) {
										tmpClient.UpdateChannelAccess(true);
									}
								} catch { /* some client error */
				                    SvServer.LogException(null);
								}
							}
						}
						foundDefaultRx = true;
					}
					// Assigned users are looked up by role and the channel's pg. A user who is not
					// connected to this channel comes back as null and is skipped. For example,
					// when foundPublic is set, an assigned client whose qs is true was already
					// refreshed in the first pass and is skipped here.
					System.Collections.Generic.List<int> assignedUsersList = RoleAssignmentStore.GetUserIds(Server.GetDatabase(), targetRoleId, channel.GetData().pg);
					ClientConnection2 tmpUser;
					foreach(int assignedUserId in assignedUsersList) {
						try {
							tmpUser = channel.GetClientById(assignedUserId);
							if(tmpUser != null) {
								if(tmpUser.GetUserData().qs == true && foundPublic == true) {
									continue;
								}
								if(tmpUser.GetUserData().qs == false && foundDefaultRx == true) {
									continue;
								}
								tmpUser.UpdateChannelAccess(true);
							}
						} catch { /* some client error */
				            SvServer.LogException(null);
						}
					}
					client.SendNow(CommandBuilder.prSuccess());
	      } catch (System.Exception e) { 
	        SvServer.LogException(e);
          client.SendNow(CommandBuilder.prErrorIntDatabase());
	        Server.GetLog().wt(client, "Parser::role_reevaluate() : " + e.Message);
	      }
	      return;
    }
  }
}
