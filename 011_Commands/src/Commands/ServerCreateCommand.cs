using System;

using ServerCore;
using Quaravel.Server.Library;

namespace Commands
{
    public class ServerCreateCommand : Quaravel.Server.Library.Commands.Command
    {
        /// <summary>
        /// Command string for this object type
        /// </summary>
        public override string getCommandString()
        {
            return "server_create";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void parseCommand(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            string sName = receivedData.GetText(0);
            string welcomeMessage = receivedData.GetText(1);
            string srvPassword = receivedData.GetText(2);
            int podType = receivedData.GetNumber(3);
            int podId = receivedData.GetNumber(4);
            bool isTempChannel = receivedData.GetFlag(5);
            bool makeTempChannel = receivedData.GetFlag(6);
            string ssl_cert_file = receivedData.GetText(7);
            bool persistent = receivedData.GetFlag(8);
            bool subchannel = receivedData.GetFlag(9);
            int defaultRoleId = receivedData.GetNumber(10);
            int defaultRxRoleId = receivedData.GetNumber(11);
            string channelPlugin = receivedData.GetText(12);
            int channelPluginMode = receivedData.GetNumber(13);
            bool chatLink = receivedData.GetFlag(14);
            string chatLinkAddress = receivedData.GetText(15);
            string chatLinkPassword = receivedData.GetText(16);
            string externalURL = receivedData.GetText(17);
            bool blindLink = receivedData.GetFlag(18);
            string blindToken = receivedData.GetText(19);
            string blindServerAddress = receivedData.GetText(20);
            bool chatLog = receivedData.GetFlag(21);

            LoginInfo tmpDb = new LoginInfo(Server.GetDatabase());
					
			if (tmpDb.svServerExiste(podId)) {
				client.SendNow(CommandBuilder.prDuplicate());
				return; // Already Exists
		    }
        	tmpDb.pod_type = podType;
			tmpDb.svr_name = sName;
            tmpDb.description = welcomeMessage;
        	tmpDb.svr_password = srvPassword;
        	tmpDb.svr_dateTime = DateTime.Now;
        	tmpDb.pod_id = podId;
        	tmpDb.auto_restart = isTempChannel;
        	tmpDb.temp_channel = makeTempChannel;
        	tmpDb.ssl_cert_file = ssl_cert_file;
        	tmpDb.persistent = persistent;
			tmpDb.subchannel = subchannel;
			tmpDb.default_rxrole = defaultRxRoleId;
			tmpDb.default_role = defaultRoleId;
			tmpDb.plugin_file = channelPlugin;
			tmpDb.plugin_mode = channelPluginMode;
			tmpDb.log_chat = chatLog;
			/* chat bridge defaults */
			tmpDb.chatlink = chatLink;
			tmpDb.chatlink_host = chatLinkAddress;
			tmpDb.chatlink_pass = chatLinkPassword;
			tmpDb.url_external = externalURL;
			/* blind link */
			tmpDb.blindlink = blindLink;
			tmpDb.blindlink_token = blindToken;
			tmpDb.blindlink_host = blindServerAddress;
       	
            int intServerKeyId = 0;
            try {
				intServerKeyId = tmpDb.svSQLAddServer();
				
                RuleApplier.ApplyRules(Server, intServerKeyId, client.GetUserData().qUserId, channelPlugin, channelPluginMode);
                DefaultRoleInstaller.InstallDefaultRoles(Server, intServerKeyId);

                client.SendNow(CommandBuilder.serverCreated(intServerKeyId));
                   
            } catch (System.Exception e) {
                SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().LogEvent(client, "Parser::server_create() : " + e.Message);
				return;
            }
			
			try {
				if(makeTempChannel) {
				   Server.CreateServer(intServerKeyId);
				}
					client.SendNow(CommandBuilder.serverStarted(intServerKeyId));
				} catch (System.Exception x) {
					SvServer.LogException(x);
					client.SendNow(CommandBuilder.prServerIdErrNotCreated());
					Server.GetLog().LogEvent(client, "Parser::server_create() : " + x.Message);
				}
            return;
    }
  }
}
