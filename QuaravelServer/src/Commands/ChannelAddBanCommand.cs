/*
 * Handles "channel_add_ban" by checking that the channel exists, that the caller holds "CB" on it,
 * that the target passes D.rp for this server's pg, and that no ban exists yet. If all pass, it
 * stores a ban with the packet's reason and expiry. If the target is online and in that channel,
 * they are removed and the kick is broadcast. Each failed check sends its own reply and stops
 * before any change.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelAddBanCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_add_ban";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int targetuserid = packet.GetNumber(1);
            string reason = packet.GetText(2);
            // Field 3 becomes the ban's end time as sent; it is not compared with the current time
            // here.
            DateTime expires = packet.GetTimestamp(3);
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
                if (false == D.rp(Server.GetDatabase(), targetuserid, server.GetData().pg))
                {
                    client.SendNow(CommandBuilder.y());
                    return;
                }
                ChannelBan banusers = new ChannelBan(Server.GetDatabase());
                // An existing ban for the same channel and user is kept; the request is refused
                // rather than replacing its reason or expiry.
                if (banusers.Exists(channelid, targetuserid))
                {
                    client.SendNow(CommandBuilder.BanExists());
                    return;
                }
                //
                // Add ban for user
                //
                banusers.channel_id = channelid;
                banusers.user_id = targetuserid;
                // The ban records the caller's qm as banned_by and the server's local time as its
                // date.
                banusers.banned_by = client.GetUserData().qm;
                banusers.date = DateTime.Now;
                banusers.reason = reason;
                banusers.endtime = expires;
                banusers.Insert();

                //
                // Kick user from channel if currently in
                //
                ClientConnection2 target_conn = server.GetClientById(targetuserid);
                // A target who is offline, or in another channel, only gets the stored ban.
                if (null != target_conn)
                {
                    ChannelLink target_channel = target_conn.GetCurrentChannel();
                    if (null != target_channel && target_channel.apu().ll == channelid)
                    {
                        target_channel.DisconnectSink(target_conn);
                        // Two broadcasts follow the disconnect: the kick naming the caller's qt,
                        // then aga with the target id and 0. ChannelKickUserCommand sends the same
                        // pair.
                        server.Broadcast(CommandBuilder.KickUser(targetuserid, client.GetUserData().qt));
                        server.Broadcast(CommandBuilder.aga(targetuserid, 0));
                    }
                }
                // The caller gets aif only after the ban is stored and any kick is done.
                client.SendNow(CommandBuilder.aif());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_add_ban() : " + err.Message);
                return;
            }
        }

    }
}
