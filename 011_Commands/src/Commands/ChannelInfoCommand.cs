using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelInfoCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_info";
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
                    return;
                }

                string CreatedBy = "<unknown>";
                try
                {
                    AccessControl userdata = new AccessControl(Server.GetDatabase(), cc.GetChannelInfo().Owner);
                    CreatedBy = userdata.Name + " (" + userdata.UserID + ")";
                }
                catch { SvServer.LogException(null); }

                client.SendNow(CommandBuilder.ChannelDetails(cc.GetChannelInfo(), CreatedBy));
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_info() : " + err.Message);
                return;
            }
        }

    }
}
