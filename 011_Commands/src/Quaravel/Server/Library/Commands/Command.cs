using Attributes;
using ServerCore;
using Quaravel.Server.Library;

namespace Quaravel.Server.Library.Commands
{
    [PlainMarkerTwo]
    public abstract class Command
    {
        public SvServer Server;

        public abstract string GetCommand();
        public abstract void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server);
    }
}
