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
        public override string getCommandString()
        {
            return "role_user_info";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
	       	int targetServerId = receivedData.GetNumber(0);
		System.Collections.Generic.List<AccessControl> userRoleList = RoleAssignmentStore.getAssignedRoles(Server.GetDatabase(), targetServerId, channel.GetId());
		try {
                client.BeginBatch();
		client.Send(CommandBuilder.prUserRoleList());
		foreach(AccessControl userRole in userRoleList) {
			client.Send(CommandBuilder.listItem(userRole.qUserId,targetServerId,userRole.roleId));
		}
		client.Send(CommandBuilder.prUserRoleList_end());
                } finally {
                    client.EndBatch();
                }
		}catch (System.Exception e) { 
		SvServer.LogException(e);
           client.SendNow(CommandBuilder.prUserIdNotFound());
		Server.GetLog().LogEvent(client, "Parser::role_user_info() : " + e.Message);
   	}
   	return;
    }
    }
}
