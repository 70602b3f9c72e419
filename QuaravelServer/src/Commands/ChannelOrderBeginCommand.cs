/*
 * Handles "channel_order_begin" by calling the client's gu() and nothing else. Unlike the other
 * handlers it has no try/catch, so exceptions reach the caller.
 */
using Quaravel.Server.Library.Commands;
using ServerCore;

namespace Commands
{
    public class ChannelOrderBeginCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_order_begin";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            client.gu();
        }

    }
}
