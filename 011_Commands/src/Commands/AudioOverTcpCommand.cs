using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using ServerCore;

namespace Commands
{
    public class AudioOverTcpCommand : Command
    {

        public override string GetCommand()
        {
            return "audio_over_tcp";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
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
