/*
 * Handles the "anonlogin" packet by reading a password, nick, client version and an encryption
 * request, then running a chain of admission checks. Each failed check sends one reply and
 * disconnects the client. Encryption is settled before any check. A client that passes every check
 * gets an anonymous user record and the shared login response from LoginCommand. Any exception
 * also ends in logging, a reply and a disconnect.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class AnonLoginCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "anonlogin";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            string password = packet.GetText(0);
            // The nick is trimmed, so spaces around it do not count toward the name-taken check or
            // the stored name.
            string nick = packet.GetText(1).Trim();
            int version = packet.GetNumber(2);
            bool encrypt = packet.GetFlag(3);

            try
            {
                Server.GetLog().Log(server.GetId(), "Login attempt: 'anonymous' nick:'" + nick + "' version:'" + version + "' encrypt:'" + encrypt + "'");

                // Config value ih overrides the client's request: 1 forces encryption on, 2 forces
                // it off, and 0 or any other value keeps what the client sent.
                switch (Server.GetConfig().ih)
                {
                    case 1:
                        encrypt = true;
                        break;
                    case 2:
                        encrypt = false;
                        break;
                    case 0:
                        break;
                }
                client.SetEncryptionEnabled(encrypt);

                server.SaveData();

                // While ConnectionLimitPerIp is set, the login is refused, and the reply carries
                // the limited IP and the per-IP maximum.
                if (server.GetData().ConnectionLimitPerIp)
                {
                    client.SendNow(CommandBuilder.LoginRejectIpLimit(server.GetData().LimitedIp, server.GetData().MaximumConnectionsPerIp));
                    server.DisconnectClient(client);
                    return;
                }
                // The login is refused when the data's ph value is below this server's type.
                if (server.GetData().ph < server.GetServerType())
                {
                    client.SendNow(CommandBuilder.X());
                    server.DisconnectClient(client);
                    return;
                }
                // Versions below 2900 are refused, so 2899 fails and 2900 passes; client flags are
                // derived from the version only after it passes.
                if (2900 > version)
                {
                    client.SendNow(CommandBuilder.agw());
                    server.DisconnectClient(client);
                    return;
                }
                client.SetFlags(version);

                if (server.GetData().po)
                {
                    client.SendNow(CommandBuilder.LoginRejectAnonymous());
                    server.DisconnectClient(client);
                    return;
                }

                string md5_pass = server.GetData().pk;
                string pass = server.GetTemporaryPassword();

                // With a non-empty pk, the password is accepted if its MD5 equals pk or if it
                // equals the server's temporary password as sent. It is refused only when both
                // comparisons differ. With an empty pk, no password is checked.
                if (md5_pass.Length > 0)
                {
                    string md5_password = Crypt.md5(password);

                    if ((md5_pass.CompareTo(md5_password) != 0) && (pass.CompareTo(password) != 0))
                    {
                        client.SendNow(CommandBuilder.v());
                        server.DisconnectClient(client);
                        return;
                    }
                }
                if (server.IsNameTaken(nick))
                {
                    // A taken nick sends two replies before the disconnect.
                    client.SendNow(CommandBuilder.ahc());
                    client.SendNow(CommandBuilder.v());
                    server.DisconnectClient(client);
                    return;
                }

                // The record is created for the client's remote IP and nick under the data's pg
                // value. Its integer result goes to LoginCommand.SendLoginResponse, which finishes
                // the login.
                int config = D.CreateAnonymous(Server.GetDatabase(), client.GetRemoteIp(), nick, server.GetData().pg);
                LoginCommand.SendLoginResponse(config, Server, server, client);
                return;
            }
            catch (Exception err)
            {
                // The exception is logged twice, once to the general log and once to this server's
                // log, before the client is told and dropped.
                SvServer.LogException(err);
                Server.GetLog().LogException(server.GetId(), "Parser::anonlogin() : " + err.Message);
                client.SendNow(CommandBuilder.V());
                server.DisconnectClient(client);
                return;
            }
        }

    }
}
