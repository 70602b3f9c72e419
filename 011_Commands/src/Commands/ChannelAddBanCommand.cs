using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelAddBanCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_add_ban";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int targetuserid = packet.GetNumber(1);
            string reason = packet.GetText(2);
            DateTime expires = packet.GetTimestamp(3);
            try
            {
                if (false == Channel2.Exists(Server.GetDatabase(), channelid))
                {
                    client.SendNow(CommandBuilder.ChannelNotExist());
                    return;
                }
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CB", channelid))
                {
                    client.SendNow(CommandBuilder.NoPermission());
                    return;
                }
                if (false == AccessControl.UserExists(Server.GetDatabase(), targetuserid, server.GetData().Name))
                {
                    client.SendNow(CommandBuilder.UnknownUser());
                    return;
                }
                ChannelAccess banusers = new ChannelAccess(Server.GetDatabase());
                if (banusers.HasUserBan(channelid, targetuserid))
                {
                    client.SendNow(CommandBuilder.BanExists());
                    return;
                }
                //
                // Add ban for user
                //
                banusers.ChannelBanID = channelid;
                banusers.BannedUserID = targetuserid;
                banusers.CreatorNick = client.GetUserData().Nick;
                banusers.DateCreated = DateTime.Now;
                banusers.Reason = reason;
                banusers.Expires = expires;
                banusers.Create();

                //
                // Kick user from channel if currently in
                //
                ClientConnection2 target_conn = server.GetClientById(targetuserid);
                if (null != target_conn)
                {
                    ChannelLink target_channel = target_conn.GetCurrentChannel();
                    if (null != target_channel && target_channel.GetChannelInfo().ChannelID == channelid)
                    {
                        target_channel.Leave(target_conn);
                        server.Broadcast(CommandBuilder.KickUser(targetuserid, client.GetUserData().Nick));
                        server.Broadcast(CommandBuilder.UserChannelUpdate(targetuserid, 0));
                    }
                }
                client.SendNow(CommandBuilder.CommitSuccess());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_add_ban() : " + err.Message);
                return;
            }
        }

    }
}
