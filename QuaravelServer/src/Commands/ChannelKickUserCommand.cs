/*
 * Handles "channel_kickuser": the channel is whichever one the target is in now, and the caller
 * needs "CK" on it. The target is removed from that channel, the kick is broadcast and the caller
 * gets aif.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelKickUserCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_kickuser";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int userid = packet.GetNumber(0);
            try
            {
                ClientConnection2 cc = server.GetClientById(userid);
                // A target who is not connected, or who is in no channel, gets its own reply
                // before any permission check.
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.y());
                    return;
                }
                ChannelLink channel = cc.GetCurrentChannel();
                if (null == channel)
                {
                    client.SendNow(CommandBuilder.w());
                    return;
                }
                int channelid = channel.apu().ll;
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CK", channelid))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }

                // ban user from channel for 1 minute
                //
                ChannelBan banusers = new ChannelBan(Server.GetDatabase());
                // A one-minute ban is added only if none exists, so the kicked user cannot rejoin
                // at once. An existing ban, shorter or longer, is kept unchanged.
                if (!banusers.Exists(channelid, userid))
                {
                    banusers.channel_id = channelid;
                    banusers.user_id = userid;
                    banusers.banned_by = client.GetUserData().qm;
                    banusers.date = DateTime.Now;
                    banusers.reason = "Autoban created for kick";
                    // The expiry is server local time plus one minute, so a kick at 10:00:00 bans
                    // until 10:01:00.
                    banusers.endtime = DateTime.Now.AddMinutes(1);
                    banusers.Insert();
                }

                // do kick
                //
                channel.DisconnectSink(cc);
                // This is the same broadcast pair as in ChannelAddBanCommand: the kick with the
                // caller's qt, then aga with the user id and 0.
                server.Broadcast(CommandBuilder.KickUser(userid, client.GetUserData().qt));
                server.Broadcast(CommandBuilder.aga(userid, 0));

                client.SendNow(CommandBuilder.aif());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_kickuser() : " + err.Message);
                return;
            }
        }

    }
}
