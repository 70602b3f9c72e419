/*
 * Lets a connection that user_allow_register granted a guest override create its own account. The
 * handler first checks the override, and a name for which D.rk returns true with the server's pg
 * gets ahl(). Otherwise it inserts a D whose password is the Crypt.md5 result, with qr false and
 * qv set to the server's pg. It then refreshes the cached users, clears the override and replies
 * aiq().
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using Quaravel.Tools;
    using System;

    public class UserRegisterCommand : Command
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
                return "user_register";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                string name = packet.GetText(0);
                string password = packet.GetText(1);
                try
                {
                    // Without the override that user_allow_register sets, the reply is u() and
                    // nothing is created.
                    if (!client.IsGuestOverride())
                    {
                        client.SendNow(CommandBuilder.u());
                    }
                    else if (D.rk(((Command) self).Server.GetDatabase(), name, server.GetData().pg))
                    {
                        client.SendNow(CommandBuilder.ahl());
                    }
                    else
                    {
                        // The new account is always tied to this server's pg through qv and never
                        // gets qr, whatever the packet holds.
                        D user = new D(((Command) self).Server.GetDatabase()) {
                            qn = name,
                            qo = Crypt.md5(password),
                            qp = DateTime.Now,
                            qr = false,
                            qv = server.GetData().pg
                        };
                        try
                        {
                            user.rn();
                            server.GetContext().InvalidateUser(user);
                            // The override is cleared only after the insert and the cache refresh
                            // succeed. After a failure the connection still holds it and can try
                            // again.
                            client.SetGuestOverride(false);
                            client.SendNow(CommandBuilder.aiq());
                        }
                        catch (Exception innerEx)
                        {
                            // An inner failure sends V() and rethrows. The outer catch logs it
                            // again and sends a second V().
                            SvServer.LogException(innerEx);
                            client.SendNow(CommandBuilder.V());
                            throw new Exception("Parser::user_register() : " + innerEx.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_register() : " + ex.Message);
                }
            }
        }
    }
}
