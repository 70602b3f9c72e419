using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class RoleListCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string getCommandString()
        {
            return "role_list";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            try {
				System.Collections.Generic.List<Role> roleList = Role.getServerRoleList(Server.GetDatabase(), channel.GetId());
				bool irmClient = client.GetChannelAccess().clientAccess("IRM");
				int serverUserId = channel.GetData().svr_id;
				try {
                    client.BeginBatch();
					client.Send(CommandBuilder.prtList());
					foreach(Role role in roleList) {
						if ((role.roleServerId == serverUserId) || (irmClient)) {
							client.Send(CommandBuilder.listItem(role));
						}
					}
					client.Send(CommandBuilder.prtList_end());
                } finally {
                    client.EndBatch();
                }
			} catch (System.Exception e) {
				SvServer.LogException(e);
      client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::role_list() : " + e.Message);
			}
            return;
        }
    }
}
