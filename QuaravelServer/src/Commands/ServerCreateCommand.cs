/*
 * Handles server_create. It reads twenty-two arguments, refuses with prDuplicate when qi returns
 * true for the podId, copies the values onto a new LoginInfo record and saves it with qh, whose
 * result is the new server key. With that key it applies rules for the plugin, installs default
 * roles and sends serverCreated. It then starts the server only if the make-temp flag is set, and
 * sends serverStarted in either case. Failures in the save stage and in the start stage are caught
 * separately and answered with different errors.
 */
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
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "server_create";
        }

        /// <summary>
        /// Parse a command received by a client
        /// </summary>
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog receivedData, ClientConnection2 client, ClientServer channel)
        {
            // The argument order is fixed, so indexes 0 to 21 must match what the client sends.
            // The flags at indexes 5 and 6 are both stored, but only index 6 decides below whether
            // the server is started.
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
					
			if (tmpDb.qi(podId)) {
				client.SendNow(CommandBuilder.prDuplicate());
				return; // Already Exists
		    }
        	tmpDb.ph = podType;
			tmpDb.pi = sName;
            tmpDb.pj = welcomeMessage;
        	tmpDb.pk = srvPassword;
        	tmpDb.pl = DateTime.Now;
        	tmpDb.pm = podId;
        	tmpDb.po = isTempChannel;
        	tmpDb.pn = makeTempChannel;
        	tmpDb.pp = ssl_cert_file;
        	tmpDb.pq = persistent;
			tmpDb.pr = subchannel;
			// pt receives defaultRxRoleId and ps receives defaultRoleId; role_reevaluate reads
			// these same two fields when refreshing clients.
			tmpDb.pt = defaultRxRoleId;
			tmpDb.ps = defaultRoleId;
			tmpDb.pv = channelPlugin;
			tmpDb.pu = channelPluginMode;
			tmpDb.qd = chatLog;
			/* chat bridge defaults */
			tmpDb.pw = chatLink;
			tmpDb.px = chatLinkAddress;
			tmpDb.py = chatLinkPassword;
			tmpDb.pz = externalURL;
			/* blind link */
			tmpDb.qa = blindLink;
			tmpDb.qb = blindToken;
			tmpDb.qc = blindServerAddress;
       	
            // The key starts at 0 and is used only after qh succeeds, because any failure in that
            // block returns before the start stage.
            int intServerKeyId = 0;
            try {
				intServerKeyId = tmpDb.qh();
				
                // Rules and default roles need the new key, so they run after the save. If either
                // throws, the client gets the database error instead of serverCreated, and the
                // start stage is skipped.
                RuleApplier.ApplyRules(Server, intServerKeyId, client.GetUserData().qm, channelPlugin, channelPluginMode);
                DefaultRoleInstaller.InstallDefaultRoles(Server, intServerKeyId);

                client.SendNow(CommandBuilder.serverCreated(intServerKeyId));
                   
            } catch (System.Exception e) {
                SvServer.LogException(e);
                client.SendNow(CommandBuilder.prErrorIntDatabase());
				Server.GetLog().wt(client, "Parser::server_create() : " + e.Message);
				return;
            }
			
			try {
				// A failure while creating the server is reported as prServerIdErrNotCreated,
				// after serverCreated has already been sent.
				if(makeTempChannel) {
				   Server.CreateServer(intServerKeyId);
				}
					client.SendNow(CommandBuilder.serverStarted(intServerKeyId));
				} catch (System.Exception x) {
					SvServer.LogException(x);
					client.SendNow(CommandBuilder.prServerIdErrNotCreated());
					Server.GetLog().wt(client, "Parser::server_create() : " + x.Message);
				}
            return;
    }
  }
}
