using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleCreateCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "role_create";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            // Arguments are read outside the try, so a reading error is not answered with
            // prErrorIntDatabase.
            int targetServerId = receivedData.GetNumber(0);
            string targetName = receivedData.GetText(1);
            try {
        		//validate the target server exists
        		if(!LoginInfo.qf(Server.GetDatabase(), targetServerId)) {
        			client.SendNow(CommandBuilder.svrServerNotFound());
			       return;
        		}
        		
        		Role serverRole = new Role(Server.GetDatabase());
        		// The permission check below reads oq from this object, so it is assigned first.
        		serverRole.oq = targetServerId;
        		serverRole.op = targetName;
        		
        		/* only user with IRM access can create a role 
			        for another server */		
			        if (((serverRole.oq != channel.GetData().pg) 
			            && (!client.GetChannelAccess().GetValue("IRM")))) {
                     client.SendNow(CommandBuilder.prPermissionDenied());
                     return;
                  }
                  
        		// ov is reached only after both checks pass; whatever it returns is sent back in
        		// roleCreated.
        		int rVal = serverRole.ov();
				client.SendNow(CommandBuilder.roleCreated(rVal));
				
			} catch (System.Exception e) { 
				 SvServer.LogException(e);
                 client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::role_create() : " + e.Message);
			}
            return;
        }
    }
}
