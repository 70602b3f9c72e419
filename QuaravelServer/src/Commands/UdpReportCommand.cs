/*
 * Handles the "udp_report" command by draining two integer values from the client, incoming first
 * and then outgoing, and sending both back in one reply. The two overrides of
 * __n5feceb66ffc86f38d952786c pass the call to the nested static Handler: one returns the command
 * name, and the other runs the command with the packet, the sending client and the server.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UdpReportCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return Handler.GetName(this);
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            Handler.Handle(this, packet, client, server);
        }

        internal class Handler
        {
            internal static string GetName(object self)
            {
                return "udp_report";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                try
                {
                    // Incoming is drained before outgoing, but afy takes them in the opposite
                    // order, outgoing first. Keep that argument order while the reply layout stays
                    // the same.
                    int incoming = client.DrainIncoming();
                    int outgoing = client.DrainOutgoing();
                    client.SendNow(CommandBuilder.afy(outgoing, incoming));
                }
                catch (Exception ex)
                {
                    // A failure is logged to the global exception log and to the per-client server
                    // log. Unlike every other command in this set, it sends no error reply to the
                    // client.
                    SvServer.LogException(ex);
                    ((Command) self).Server.GetLog().wt(client, "Parser::udp_report() : " + ex.Message);
                }
            }
        }
    }
}
