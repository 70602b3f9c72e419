/*
 * Handles user_mute by recording a connected user's id on the requesting client's connection
 * through AddPendingId and confirming with H(userId). user_unmute reverses this with
 * RemovePendingId, so the state lives on the requester's connection.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserMuteCommand : Command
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
                return "user_mute";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                try
                {
                    // The target must be connected at the time of the request. Otherwise y() is
                    // sent and nothing is recorded.
                    if (server.GetClientById(userId) == null)
                    {
                        client.SendNow(CommandBuilder.y());
                        return;
                    }
                    // The id is added to the requester's connection and not the target's, so the
                    // target's own connection is left unchanged.
                    client.AddPendingId(userId);
                    client.SendNow(CommandBuilder.H(userId));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    // On failure the client gets V() and the message is logged with the command's
                    // tag.
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_mute() : " + ex.Message);
                }
            }
        }
    }
}
