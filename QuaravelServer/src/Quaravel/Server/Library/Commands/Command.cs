/*
 * Abstract base for the packet handlers: one overload of __n5feceb66ffc86f38d952786c returns the
 * command keyword, and the other handles a packet for a client on a given server.
 */
using Attributes;
using ServerCore;
using Quaravel.Server.Library;

namespace Quaravel.Server.Library.Commands
{
    [PlainMarkerTwo]
    public abstract class Command
    {
        /// <summary>
        /// Most handlers reach the database, log and config through Server, so it must be set
        /// before a packet is handled.
        /// </summary>
        public SvServer Server;

        public abstract string __n5feceb66ffc86f38d952786c();
        public abstract void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server);
    }
}
