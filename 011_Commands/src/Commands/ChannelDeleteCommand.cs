using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelDeleteCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_delete";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            try
            {
                ChannelLink cc = server.GetChannelById(channelid);
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.ChannelNotExist());
                }
                else
                {
                    Channel2 channel = cc.GetChannelInfo();
                    int parent_id = channel.ParentID;

                    PermissionCache permissions = client.GetChannelAccess();
                    if ((0 == channel.ModType && false == permissions.HasValue("UC", parent_id) && false == permissions.HasValue("CC", parent_id) && false == permissions.HasValue("SC", parent_id)) ||
                        (1 == channel.ModType && false == permissions.HasValue("CC", parent_id) && false == permissions.HasValue("SC", parent_id)) ||
                        (2 == channel.ModType && false == permissions.HasValue("SC", parent_id)))
                    {
                        client.SendNow(CommandBuilder.NoPermission());
                        return;
                    }
                    server.DeleteChannel(cc);
                    server.GetContext().InvalidateChannel(channelid);
                }
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_delete() : " + err.Message);
            }
        }

    }
}
