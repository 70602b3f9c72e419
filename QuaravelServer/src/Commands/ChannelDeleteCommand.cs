/*
 * Handles "channel_delete" by finding the live channel and checking the caller's right on its
 * parent for the channel's own modtype. It then removes the channel from the server and drops it
 * from the cache.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelDeleteCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_delete";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            try
            {
                ChannelLink cc = server.GetChannelById(channelid);
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.w());
                }
                else
                {
                    Channel2 channel = cc.apu();
                    int parent_id = channel.lm;

                    PermissionCache permissions = client.GetChannelAccess();
                    // The rule matches creation: type 0 needs UC, CC or SC on the parent, type 1
                    // needs CC or SC, and type 2 needs SC.
                    if ((0 == channel.me && false == permissions.HasValue("UC", parent_id) && false == permissions.HasValue("CC", parent_id) && false == permissions.HasValue("SC", parent_id)) ||
                        (1 == channel.me && false == permissions.HasValue("CC", parent_id) && false == permissions.HasValue("SC", parent_id)) ||
                        (2 == channel.me && false == permissions.HasValue("SC", parent_id)))
                    {
                        client.SendNow(CommandBuilder.u());
                        return;
                    }
                    // Removal from the server comes before the cache entry is invalidated. On
                    // success the caller receives no reply.
                    server.DeleteChannel(cc);
                    server.GetContext().InvalidateChannel(channelid);
                }
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_delete() : " + err.Message);
            }
        }

    }
}
