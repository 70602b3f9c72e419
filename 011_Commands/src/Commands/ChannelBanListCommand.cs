using System;
using System.Collections.Generic;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelBanListCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_ban_list";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            try
            {
                PermissionCache permissions = client.GetChannelAccess();
                if (false == permissions.HasValue("CB", channelid))
                {
                    client.SendNow(CommandBuilder.NoPermission());
                    return;
                }

                List<ChannelAccess> channels = ChannelAccess.GetBans(Server.GetDatabase(), channelid);
                try
                {
                    client.BeginBatch();
                    client.Send(CommandBuilder.BanListBegin());
                    foreach (ChannelAccess channel in channels)
                    {
                        client.Send(CommandBuilder.BanListEntry(channel));
                    }
                    client.Send(CommandBuilder.BanListEnd());
                }
                finally
                {
                    client.EndBatch();
                }

            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_ban_list() : " + err.Message);
                return;
            }
        }

    }
}
