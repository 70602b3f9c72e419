/*
 * Handles "channel_info" by sending a live channel's details together with a creator label. The
 * label is built from the user record whose key is stored in the channel's md.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelInfoCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_info";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            try
            {
                ChannelLink cc = server.GetChannelById(channelid);
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.w());
                    return;
                }

                // The label defaults to "<unknown>", and a failed user lookup is swallowed, so the
                // details are still sent. For a user with qn "host" and qm 7, the label reads
                // "host (7)".
                string CreatedBy = "<unknown>";
                try
                {
                    D userdata = new D(Server.GetDatabase(), cc.apu().md);
                    CreatedBy = userdata.qn + " (" + userdata.qm + ")";
                }
                catch { SvServer.LogException(null); }

                client.SendNow(CommandBuilder.ChannelDetails(cc.apu(), CreatedBy));
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_info() : " + err.Message);
                return;
            }
        }

    }
}
