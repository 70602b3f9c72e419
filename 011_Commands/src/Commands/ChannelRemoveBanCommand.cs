using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelRemoveBanCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_remove_ban";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int banuserid = packet.GetNumber(1);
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
                if (false == AccessControl.IsKnownUser(Server.GetDatabase(), banuserid, server.GetData().Name))
                {
                    client.SendNow(CommandBuilder.UnknownUser());
                    return;
                }
                ChannelAccess banusers = new ChannelAccess(Server.GetDatabase());
                if (false == banusers.HasUserBan(channelid, banuserid))
                {
                    client.SendNow(CommandBuilder.UnknownBan());
                    return;
                }
                banusers.RemoveBan(channelid, banuserid);
                client.SendNow(CommandBuilder.CommitSuccess());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_remove_ban() : " + err.Message);
                return;
            }
        }

    }
}
