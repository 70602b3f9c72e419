/*
 * Handles "channel_ban_list": a caller holding "CB" on the channel receives its bans as one batch,
 * framed by begin and end entries with one entry per ban. Without the permission, only a refusal
 * is sent.
 */
using System;
using System.Collections.Generic;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelBanListCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_ban_list";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            try
            {
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CB", channelid))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }

                List<ChannelBan> channels = ChannelBan.get(Server.GetDatabase(), channelid);
                // The finally block ends the batch even when a send or the list throws; the outer
                // catch then sends the error reply outside the batch.
                try
                {
                    client.BeginBatch();
                    client.Send(CommandBuilder.BanListBegin());
                    // An empty ban list still yields the begin and end entries, so the client sees
                    // an empty list.
                    foreach (ChannelBan channel in channels)
                    {
                        client.Send(CommandBuilder.BanListEntry(channel));
                    }
                    client.Send(CommandBuilder.BanListEnd());
                }
                finally
                {
                    client.EndBatch();
                }

            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_ban_list() : " + err.Message);
                return;
            }
        }

    }
}
