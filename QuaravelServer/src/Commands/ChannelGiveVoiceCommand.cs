/*
 * Handles "channel_give_voice": a caller with "CMD" on an existing channel adds a connected user
 * to that channel's allowed list. The change is broadcast and the caller gets aif.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelGiveVoiceCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_give_voice";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int userid = packet.GetNumber(1);
            try
            {
                bool bChannelExists = Channel2.bdn(Server.GetDatabase(), channelid);
                if (!bChannelExists)
                {
                    client.SendNow(CommandBuilder.w());
                    return;
                }
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CMD", channelid))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }

                // The target only needs to be connected; it does not have to be in the channel.
                if (null == server.GetClientById(userid))
                {
                    client.SendNow(CommandBuilder.y());
                    return;
                }

                ChannelLink channel = server.GetChannelById(channelid);
                channel.AddAllowedUser(userid);

                // The broadcast goes to every client via age, carrying the channel and user ids.
                server.Broadcast(CommandBuilder.age(channelid, userid));

                client.SendNow(CommandBuilder.aif());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_give_voice() : " + err.Message);
                return;
            }
        }

    }
}
