/*
 * Handles "audio_over_tcp": flag 0 of the packet sets whether the client's audio is relay-only. A
 * failure is only logged, and the client gets no reply either way.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using ServerCore;

namespace Commands
{
    public class AudioOverTcpCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "audio_over_tcp";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            try
            {
                bool tcp = packet.GetFlag(0);
                client.SetRelayOnly(tcp);
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
            }
        }

    }
}
