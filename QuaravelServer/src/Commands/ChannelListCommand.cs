/*
 * Handles "channel_list" by sending every channel in the server cache as one batch framed by afx
 * and afy. Hidden channels are left out unless the caller has "SHC".
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelListCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_list";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            try
            {
                DataCache cache = server.GetContext();
                PermissionCache permissions = client.GetChannelAccess();
                try
                {
                    client.BeginBatch();
                    client.Send(CommandBuilder.afx());
                    // cache.Channels stays locked while it is walked, and the sends happen inside
                    // the lock.
                    lock (cache.Channels)
                    {
                        foreach (Channel2 channelinfo in cache.Channels)
                        {
                            // Hidden means the mc flag, which ChannelCreateCommand sets from
                            // packet flag 15.
                            if (!channelinfo.mc || permissions.GetValue("SHC"))
                            {
                                client.Send(CommandBuilder.afw(channelinfo));
                            }
                        }
                    }
                    client.Send(CommandBuilder.afy());
                }
                finally
                {
                    // EndBatch runs in finally, so the batch is closed even when a send throws.
                    client.EndBatch();
                }

            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_list() : " + err.Message);
                return;
            }
        }

    }
}
