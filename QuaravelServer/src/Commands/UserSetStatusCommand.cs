/*
 * Handles user_set_status by validating a number from the packet and storing it on the sender's
 * connection as ClientConnection2.ClientStatus. It then confirms with aif() and broadcasts agb
 * with the sender's qm and the status.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserSetStatusCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return Handler.GetName(this);
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            Handler.Handle(this, packet, client, server);
        }

        internal class Handler
        {
            internal static string GetName(object self)
            {
                return "user_set_status";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int status = packet.GetNumber(0);
                try
                {
                    // Only 0 to 7 are accepted before the value is cast to
                    // ClientConnection2.ClientStatus. For example, 8 or -1 get Z().
                    if ((status < 0) || (status > 7))
                    {
                        client.SendNow(CommandBuilder.Z());
                    }
                    else if (client.HasUserData())
                    {
                        // This is reached only when HasUserData is true. Otherwise a valid status
                        // ends the request with no reply and no change.
                        client.SetClientStatus((ClientConnection2.ClientStatus) status);
                        client.SendNow(CommandBuilder.aif());
                        // The raw integer is broadcast, not the enum, together with the sender's
                        // qm.
                        server.Broadcast(CommandBuilder.agb(client.GetUserData().qm, status));
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_set_status() : " + ex.Message);
                }
            }
        }
    }
}
