using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelKickUserCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_kickuser";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int userid = packet.GetNumber(0);
            try
            {
                ClientConnection2 cc = server.GetClientById(userid);
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.UnknownUser());
                    return;
                }
                ChannelLink channel = cc.GetCurrentChannel();
                if (null == channel)
                {
                    client.SendNow(CommandBuilder.ChannelNotExist());
                    return;
                }
                int channelid = channel.GetChannelInfo().ChannelID;
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CK", channelid))
                {
                    client.SendNow(CommandBuilder.NoPermission());
                    return;
                }

                // ban user from channel for 1 minute
                //
                ChannelAccess banusers = new ChannelAccess(Server.GetDatabase());
                if (!banusers.HasUserBan(channelid, userid))
                {
                    banusers.ChannelBanID = channelid;
                    banusers.BannedUserID = userid;
                    banusers.CreatorNick = client.GetUserData().Nick;
                    banusers.DateCreated = DateTime.Now;
                    banusers.Reason = "Autoban created for kick";
                    banusers.Expires = DateTime.Now.AddMinutes(1);
                    banusers.Create();
                }

                // do kick
                //
                channel.Leave(cc);
                server.Broadcast(CommandBuilder.KickUser(userid, client.GetUserData().Nick));
                server.Broadcast(CommandBuilder.UserChannelUpdate(userid, 0));

                client.SendNow(CommandBuilder.CommitSuccess());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_kickuser() : " + err.Message);
                return;
            }
        }

    }
}
