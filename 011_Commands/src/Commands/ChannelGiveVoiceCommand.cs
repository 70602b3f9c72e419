using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelGiveVoiceCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_give_voice";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int userid = packet.GetNumber(1);
            try
            {
                bool bChannelExists = Channel2.Exists(Server.GetDatabase(), channelid);
                if (!bChannelExists)
                {
                    client.SendNow(CommandBuilder.ChannelNotExist());
                    return;
                }
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CMD", channelid))
                {
                    client.SendNow(CommandBuilder.NoPermission());
                    return;
                }

                if (null == server.GetClientById(userid))
                {
                    client.SendNow(CommandBuilder.UnknownUser());
                    return;
                }

                ChannelLink channel = server.GetChannelById(channelid);
                channel.GiveVoice(userid);

                server.Broadcast(CommandBuilder.UserRightsUpdate(channelid, userid));

                client.SendNow(CommandBuilder.CommitSuccess());
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_give_voice() : " + err.Message);
                return;
            }
        }

    }
}
