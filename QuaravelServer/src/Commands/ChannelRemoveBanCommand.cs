/*
 * Handles "channel_remove_ban" with the same channel, "CB" permission and user checks as
 * ChannelAddBanCommand. It refuses with agz when no ban exists for that channel and user;
 * otherwise it deletes the ban and answers with aif.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelRemoveBanCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_remove_ban";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int banuserid = packet.GetNumber(1);
            try
            {
                if (false == Channel2.bdn(Server.GetDatabase(), channelid))
                {
                    client.SendNow(CommandBuilder.w());
                    return;
                }
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CB", channelid))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }
                if (false == D.rp(Server.GetDatabase(), banuserid, server.GetData().pg))
                {
                    client.SendNow(CommandBuilder.y());
                    return;
                }
                ChannelBan banusers = new ChannelBan(Server.GetDatabase());
                if (false == banusers.Exists(channelid, banuserid))
                {
                    client.SendNow(CommandBuilder.agz());
                    return;
                }
                // The ban is deleted by its channel and user key. No broadcast is sent, and nobody
                // is moved.
                banusers.DeleteByKey(channelid, banuserid);
                client.SendNow(CommandBuilder.aif());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_remove_ban() : " + err.Message);
                return;
            }
        }

    }
}
