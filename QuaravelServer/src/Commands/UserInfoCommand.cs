/*
 * Answers a user_info request in three parts. First comes the D record for the requested id. Next
 * is a list of every row LoginInfo.bdx returns, framed by f() and F(). Last is a list built from
 * Authenticator.sa for that user, framed by a() and A(). Each list is sent inside its own
 * BeginBatch/EndBatch pair, and any exception replies y() and is logged.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;
    using System.Collections.Generic;

    public class UserInfoCommand : Command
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
                return "user_info";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                try
                {
                    D user = new D(((Command) self).Server.GetDatabase(), userId);
                    PermissionCache permissions = client.GetChannelAccess();
                    // Without SIP, qu is overwritten with "<invisible>" on the loaded copy before
                    // afx(user) is built, and this handler never calls j() to save it.
                    if (!permissions.GetValue("SIP"))
                    {
                        user.qu = "<invisible>";
                    }
                    client.SendNow(CommandBuilder.afx(user));
                    // This list is not filtered by the requested user, so it holds every row bdx
                    // returns.
                    List<LoginInfo> list = LoginInfo.bdx(((Command) self).Server.GetDatabase());
                    try
                    {
                        client.BeginBatch();
                        client.Send(CommandBuilder.f());
                        foreach (LoginInfo info in list)
                        {
                            client.Send(CommandBuilder.afw(info));
                        }
                        client.Send(CommandBuilder.F());
                    }
                    finally
                    {
                        // EndBatch sits in finally, so the batch is closed even when a send
                        // throws, before the outer catch replies y().
                        client.EndBatch();
                    }
                    list = Authenticator.sa(((Command) self).Server.GetDatabase(), userId);
                    try
                    {
                        client.BeginBatch();
                        client.Send(CommandBuilder.a());
                        foreach (LoginInfo info2 in list)
                        {
                            // Only each row's pg is sent, paired with the requested userId.
                            client.Send(CommandBuilder.afv(userId, info2.pg));
                        }
                        client.Send(CommandBuilder.A());
                    }
                    finally
                    {
                        client.EndBatch();
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    // This handler replies y() on error, where most commands in this set reply
                    // V().
                    client.SendNow(CommandBuilder.y());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_info() : " + ex.Message);
                }
            }
        }
    }
}
