/*
 * Creates a stored account from a user_create packet that carries a name, a password, a flag, a
 * role id, a second flag and a timestamp. A chain of checks runs first. It looks at the
 * requester's own qr, its IU channel access and the role id against the server's pg, then at
 * LoginInfo.qf, and last at whether the name is free. On success it inserts a new D record, copies
 * the returned id into the record, refreshes the server's cached users and replies with the new
 * id. Each rejection sends a single reply and stops, and any exception replies V() and is logged.
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserCreateCommand : Command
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
                return "user_create";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                // All six fields are parsed before the try block, so a parse exception is not
                // caught by this handler.
                string name = packet.GetText(0);
                string password = packet.GetText(1);
                bool isSuperUser = packet.GetFlag(2);
                int roleId = packet.GetNumber(3);
                bool option = packet.GetFlag(4);
                DateTime date = packet.GetTimestamp(5);
                try
                {
                    // Only a requester whose own qr is set may create an account with the flag
                    // read as isSuperUser. Everyone else gets u().
                    if (isSuperUser && !client.GetUserData().qr)
                    {
                        client.SendNow(CommandBuilder.u());
                    }
                    else if ((roleId == 0) && !client.GetChannelAccess().GetValue("IU"))
                    {
                        // Role id 0 requires IU in the requester's channel access, and without it
                        // the reply is u().
                        client.SendNow(CommandBuilder.u());
                    }
                    else
                    {
                        // A non-zero role id must pass two more checks. A role other than the
                        // server's own pg needs IU, and the role must pass LoginInfo.qf, or agh()
                        // is sent.
                        if (roleId != 0)
                        {
                            // Example: if server.GetData().pg is 5, roleId 5 passes without IU,
                            // while roleId 7 from a client lacking IU gets u() and the handler
                            // returns.
                            if ((roleId != server.GetData().pg) && !client.GetChannelAccess().GetValue("IU"))
                            {
                                client.SendNow(CommandBuilder.u());
                                return;
                            }
                            if (!LoginInfo.qf(((Command) self).Server.GetDatabase(), roleId))
                            {
                                client.SendNow(CommandBuilder.agh());
                                return;
                            }
                        }
                        // The literal name "anonymous" is always refused, as is any name for which
                        // D.rk returns true with the server's pg. Both cases get z().
                        if ((name == "anonymous") || D.rk(((Command) self).Server.GetDatabase(), name, server.GetData().pg))
                        {
                            client.SendNow(CommandBuilder.z());
                        }
                        else
                        {
                            // qp is stamped with local server time, and qx and qw are fixed to
                            // true and false whatever the packet holds.
                            D user = new D(((Command) self).Server.GetDatabase()) {
                                qn = name,
                                qo = password,
                                qp = DateTime.Now,
                                qr = isSuperUser,
                                qv = roleId,
                                qy = option,
                                qz = date,
                                qx = true,
                                qw = false
                            };
                            // The id returned by rn() is written into qm before the record is
                            // handed to InvalidateUser, and it is then echoed to the requester in
                            // c(newId).
                            int newId = user.rn();
                            user.qm = newId;
                            server.GetContext().InvalidateUser(user);
                            client.SendNow(CommandBuilder.c(newId));
                        }
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_create() : " + ex.Message);
                }
            }
        }
    }
}
