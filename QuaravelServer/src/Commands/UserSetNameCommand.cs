/*
 * Handles user_set_name. It trims the requested name, checks its length and whether IsNameTaken
 * reports it, then stores it on the sender's connection. It confirms with aif() and broadcasts afw
 * with the sender's qm and the new name.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserSetNameCommand : Command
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
                return "user_set_name";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                string name = packet.GetText(0).Trim();
                try
                {
                    // The trimmed name must be 1 to 0x40 (64) characters long. For example, "  bob
                    // " becomes "bob" (3) and passes, while an all-space name trims to length 0
                    // and gets Z().
                    if ((name.Length == 0) || (name.Length > 0x40))
                    {
                        client.SendNow(CommandBuilder.Z());
                    }
                    else if (server.IsNameTaken(name))
                    {
                        // IsNameTaken sees the trimmed name, and a true result sends ahc() and
                        // leaves the current name unchanged.
                        client.SendNow(CommandBuilder.ahc());
                    }
                    else
                    {
                        // The order is set, confirm, broadcast, so the sender's aif() goes out
                        // before other clients are told.
                        client.SetClientName(name);
                        client.SendNow(CommandBuilder.aif());
                        server.Broadcast(CommandBuilder.afw(client.GetUserData().qm, name));
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_set_name() : " + ex.Message);
                }
            }
        }
    }
}
