/*
 * Handles user_set_away_message. It trims the received text, stores it on the sender's connection
 * and confirms with aif(). It then broadcasts afx with the sender's qm and the trimmed message.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserSetAwayMessageCommand : Command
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
                return "user_set_away_message";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                // Trimming happens before the try. A whitespace-only message becomes empty and is
                // still accepted, because no length check is made here.
                string message = packet.GetText(0).Trim();
                try
                {
                    // The sender is confirmed before the broadcast, so if Broadcast throws, the
                    // sender has already received aif() and then also gets V().
                    client.SetAwayMessage(message);
                    client.SendNow(CommandBuilder.aif());
                    server.Broadcast(CommandBuilder.afx(client.GetUserData().qm, message));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_set_away_message() : " + ex.Message);
                }
            }
        }
    }
}
