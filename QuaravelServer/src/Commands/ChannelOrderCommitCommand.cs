/*
 * Commits a client's pending transfers by first matching each one to a channel through the server.
 * It then writes every transfer's Offset to lm and saves it, and only after all of those saves
 * writes Size to A and saves again in a second pass. Each changed channel is broadcast, filtered
 * by "SHC" when mc is set. The client's pending list is then replaced and the channel cache
 * reloaded. Any exception is logged and answered with V, and the pending list is left in place.
 */
using System;
using System.Collections.Generic;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelOrderCommitCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_order_commit";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            try
            {
                List<ClientConnection2.PendingTransfer> channels = client.GetPendingTransfers();

                Dictionary<Channel2, ClientConnection2.PendingTransfer> channelDict = new Dictionary<Channel2, ClientConnection2.PendingTransfer>();
                foreach (ClientConnection2.PendingTransfer chan in channels)
                {
                    ChannelLink cc = server.GetChannelById(chan.Id);
                    // A transfer whose id finds no link, or whose link has no channel, is dropped
                    // without notice.
                    if (null != cc)
                    {
                        Channel2 channel = cc.apu();
                        if (null != channel)
                        {
                            // Add throws on a channel listed twice, which reaches the catch before
                            // any channel has been written, so nothing is saved.
                            channelDict.Add(channel, chan);
                        }
                    }
                }

                // Give them their proper parents
                foreach (KeyValuePair<Channel2, ClientConnection2.PendingTransfer> c in channelDict)
                {
                    c.Key.lm = c.Value.Offset;
                    c.Key.SetConnection(Server.GetDatabase());
                    c.Key.j();
                }

                // Do orders last so they don't get confused
                foreach (KeyValuePair<Channel2, ClientConnection2.PendingTransfer> c in channelDict)
                {
                    c.Key.A = c.Value.Size;
                    c.Key.SetConnection(Server.GetDatabase());
                    c.Key.j();
                }

                // Update everybody
                foreach (KeyValuePair<Channel2, ClientConnection2.PendingTransfer> ci in channelDict)
                {
                    if (ci.Key.mc)
                    {
                        server.BroadcastFiltered(CommandBuilder.ChannelOrderUpdate(ci.Key), "SHC");
                    }
                    else
                    {
                        server.Broadcast(CommandBuilder.ChannelOrderUpdate(ci.Key));
                    }
                }

                // This is reached only after every save and broadcast has succeeded, and gu swaps
                // in a new empty list instead of clearing the one read above.
                client.gu();

                server.GetContext().ReloadChannels();
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_order_commit() : " + err.Message);
                return;
            }
        }

    }
}
