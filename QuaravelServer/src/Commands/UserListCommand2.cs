/*
 * Handles "user_list" by sending every D in the server context's Users cache through afv, framed
 * by agb() and agc() inside one batch. This is the same reply sequence that user_list_server
 * produces.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserListCommand2 : Command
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
                return "user_list";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                try
                {
                    DataCache cache = server.GetContext();
                    try
                    {
                        client.BeginBatch();
                        client.Send(CommandBuilder.agb());
                        // Users stays locked for the whole loop, so other code that also locks
                        // Users can't change the collection while it is being enumerated.
                        lock (cache.Users)
                        {
                            foreach (D user in cache.Users)
                            {
                                client.Send(CommandBuilder.afv(user));
                            }
                        }
                        client.Send(CommandBuilder.agc());
                    }
                    finally
                    {
                        // EndBatch runs in finally, also when the lock or a send throws, before
                        // the catch replies V().
                        client.EndBatch();
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    // Any failure sends V() and logs the message tagged with the command name.
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_list() : " + ex.Message);
                }
            }
        }
    }
}
