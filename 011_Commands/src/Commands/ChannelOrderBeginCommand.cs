using Quaravel.Server.Library.Commands;
using ServerCore;

namespace Commands
{
    public class ChannelOrderBeginCommand : Command
    {

        public override string GetCommand()
        {
            return "channel_order_begin";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            client.gu();
        }

    }
}
