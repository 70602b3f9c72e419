/*
 * Handles user_recording by reading a flag from the packet and storing it on the sending client
 * with SetRecording. It then broadcasts C() with the sender's qm and the flag as 0 or 1.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserRecordingCommand : Command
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
                return "user_recording";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                try
                {
                    // The flag is parsed inside the try, so if GetFlag throws, the catch logs it
                    // and replies V().
                    bool recording = packet.GetFlag(0);
                    client.SetRecording(recording);
                    // The flag travels as an integer: true becomes 1 and false becomes 0. The
                    // sender gets no reply apart from whatever Broadcast delivers.
                    server.Broadcast(CommandBuilder.C(client.GetUserData().qm, recording ? 1 : 0));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_recording() : " + ex.Message);
                }
            }
        }
    }
}
