/*
 * Handles role_modify. It loads the role by id and checks that the caller may change it, then sets
 * the role's op to the supplied text and calls Update before replying with success.
 */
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
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_modify";
        }
        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            int targetRoleId = receivedData.GetNumber(0);
            int targetServerId = receivedData.GetNumber(1);
            string targetName = receivedData.GetText(2);
            try {
        		Role tmpRole = new Role(Server.GetDatabase(), targetRoleId);
        	
      			// IRM is required when the role's oq differs from either the channel's pg or the
      			// requested server id. For example, with pg 5, oq 5 and a request for server 7,
      			// the caller still needs IRM.
      			if(tmpRole.oq != channel.GetData().pg || 
      				tmpRole.oq != targetServerId) {
			       if(!client.GetChannelAccess().GetValue("IRM")) {
				       client.SendNow(CommandBuilder.prPermissionDenied());
				       return;
			       }
      			}
      			// Only op is written here; the role's oq stays as it was loaded.
      			tmpRole.op = targetName;
			    tmpRole.Update();
			    client.SendNow(CommandBuilder.prSuccess());
			} catch (System.Exception e) { 
				SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_modify() : " + e.Message);
			}
        	return;
        }
    }
}
