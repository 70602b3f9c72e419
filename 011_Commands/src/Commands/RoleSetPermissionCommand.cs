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
        public override string getCommandString()
        {
            return "role_set_permission";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetRefId = receivedData.GetNumber(1);
            int targetValue = receivedData.GetNumber(2);
            int targetClass = receivedData.GetNumber(3);
            try {
						Quaravel.Database.DbConn perm_edb = Server.GetDatabase();

						if(!Role.roleValid(perm_edb, targetRoleId)) {
							client.SendNow(CommandBuilder.prRoleNotFound());
							return;
						}
			
						if(!PermissionDefinition.permissionValid(perm_edb, targetRefId)) {
							client.SendNow(CommandBuilder.prPermissionTypeNotFound());
							return;
						}
            
				if(!client.GetChannelAccess().clientAccessVirtual()) {
					System.Collections.Generic.List<PermissionDefinition> refList = PermissionDefinition.getPermissionList(Server.GetDatabase());
					foreach(PermissionDefinition part in refList) {
						if(targetRefId == part.refId) {
							int setterPermVal = client.GetChannelAccess().clientAccess(part.refName, 0);
							if(setterPermVal < targetValue || setterPermVal < targetClass) {
								return; //a) parameter miss-match or b) attempt to assign to higher class that is currently in place by an admin
							}
						}
					}
				}

				if(RolePermission.permissionExists(perm_edb, targetRoleId, targetRefId)) {
						RolePermission permRef = new RolePermission(perm_edb, targetRoleId, targetRefId);
						permRef.rpValue = targetValue;
						permRef.rpClass = targetClass;
						permRef.updateRecord();
				} else {
						RolePermission rolePerm = new RolePermission(perm_edb);
						rolePerm.rpRoleId = targetRoleId;
						rolePerm.rpSrcId = targetRefId;
						rolePerm.rpValue = targetValue;
						rolePerm.rpClass = targetClass;
						rolePerm.createRecord();
				}
			} catch (System.Exception e) { 
                SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::role_set_permission() : " + e.Message);
			}
        	return;
        }
    }
}
