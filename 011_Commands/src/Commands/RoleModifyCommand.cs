using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleModifyCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string getCommandString()
        {
            return "role_modify";
        }
        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetServerId = receivedData.GetNumber(1);
            string targetName = receivedData.GetText(2);
            try {
        		Role tmpRole = new Role(Server.GetDatabase(), targetRoleId);
        	
      			if(tmpRole.roleServerId != channel.GetData().svr_id || 
      				tmpRole.roleServerId != targetServerId) {
			       if(!client.GetChannelAccess().clientAccess("IRM")) {
				       client.SendNow(CommandBuilder.prPermissionDenied());
				       return;
			       }
      			}
      			tmpRole.roleName = targetName;
			    tmpRole.updateRecord();
			    client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::role_modify() : " + e.Message);
			}
        	return;
        }
    }
}
