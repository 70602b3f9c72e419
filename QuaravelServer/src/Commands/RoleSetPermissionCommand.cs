/*
 * Handles the role_set_permission command, which stores a value and a class for one permission
 * definition on one role. Four numbers are read in order: role id, permission definition id, value
 * and class. The role and the definition must both exist. The IRM flag is needed when the role's
 * oq differs from the channel's pg. A restricted client may not set a value or class above its own
 * limit for that permission. An existing RolePermission is updated; otherwise a new one is filled
 * in and passed to I, and success is then sent.
 */
using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleSetPermissionCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_set_permission";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetRefId = receivedData.GetNumber(1);
            int targetValue = receivedData.GetNumber(2);
            int targetClass = receivedData.GetNumber(3);
            try {
						Quaravel.Database.DbConn perm_edb = Server.GetDatabase();

						if(!Role.ExistsById(perm_edb, targetRoleId)) {
							client.SendNow(CommandBuilder.prRoleNotFound());
							return;
						}
			
						if(!PermissionDefinition.ExistsById(perm_edb, targetRefId)) {
							client.SendNow(CommandBuilder.prPermissionTypeNotFound());
							return;
						}

						if(new Role(perm_edb, targetRoleId).oq != channel.GetData().pg && !client.GetChannelAccess().GetValue("IRM")) {
							client.SendNow(CommandBuilder.prPermissionDenied());
							return;
						}
            
				// Unrestricted clients skip this check. For everyone else, the definition whose no
				// equals the requested id is found, and the client's limit for its np, read with a
				// default of 0, must be at least both the value and the class. For example, a
				// limit of 3 with value 2 and class 5 fails, and no reply is sent.
				if(!client.GetChannelAccess().IsUnrestricted()) {
					System.Collections.Generic.List<PermissionDefinition> refList = PermissionDefinition.nw(Server.GetDatabase());
					foreach(PermissionDefinition part in refList) {
						if(targetRefId == part.no) {
							int setterPermVal = client.GetChannelAccess().GetLimit(part.np, 0);
							if(setterPermVal < targetValue || setterPermVal < targetClass) {
								return; //a) parameter miss-match or b) attempt to assign to higher class that is currently in place by an admin
							}
						}
					}
				}

				// The existing pair is changed in place, so the same role and definition do not
				// get a second entry.
				if(RolePermission.HasPermission(perm_edb, targetRoleId, targetRefId)) {
						RolePermission permRef = new RolePermission(perm_edb, targetRoleId, targetRefId);
						permRef.pa = targetValue;
						permRef.pb = targetClass;
						permRef.Update();
				} else {
						RolePermission rolePerm = new RolePermission(perm_edb);
						rolePerm.oy = targetRoleId;
						rolePerm.oz = targetRefId;
						rolePerm.pa = targetValue;
						rolePerm.pb = targetClass;
						rolePerm.I();
				}
				client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
                SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_set_permission() : " + e.Message);
			}
        	return;
        }
    }
}
