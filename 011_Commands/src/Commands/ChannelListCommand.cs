using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelListCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_list";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            try
            {
                DataCache cache = server.GetContext();
                PermissionCache permissions = client.GetChannelAccess();
                try
                {
                    client.BeginBatch();
                    client.Send(CommandBuilder.ChannelListBegin());
                    lock (cache.Channels)
                    {
                        foreach (Channel2 channelinfo in cache.Channels)
                        {
                            if (!channelinfo.Hidden || permissions.GetValue("SHC"))
                            {
                                client.Send(CommandBuilder.ChannelListEntry(channelinfo));
                            }
                        }
                    }
                    client.Send(CommandBuilder.ChannelListEnd());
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
                Server.GetLog().LogComponentException(client, "Parser::channel_list() : " + err.Message);
                return;
            }
        }

    }
}
