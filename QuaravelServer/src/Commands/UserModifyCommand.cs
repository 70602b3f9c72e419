/*
 * Updates a stored account from a user_modify packet that carries a target id, name, qr flag, role
 * id, two option flags and a timestamp. When the requester edits another user, permission checks
 * come first. The new values are then validated, and the record is loaded, overwritten and saved
 * with j(). After a save that changes qr, a connected target has its live qr updated and its
 * channel access refreshed. The cached copy is then refreshed, Authenticator.sc runs for a
 * non-zero role id, and the reply is age(userId).
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserModifyCommand : Command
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
                return "user_modify";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                string name = packet.GetText(1);
                bool isSuperUser = packet.GetFlag(2);
                int roleId = packet.GetNumber(3);
                bool firstOption = packet.GetFlag(4);
                bool secondOption = packet.GetFlag(5);
                DateTime date = packet.GetTimestamp(6);
                try
                {
                    // When the requester edits its own account, the whole permission block is
                    // skipped.
                    if (client.GetUserData().qm != userId)
                    {
                        // This check compares the requested roleId with the server id, where
                        // user_delete uses the stored qv. Example: with server id 3, roleId 3
                        // skips this IU check, while roleId 0 or 4 requires IU.
                        if ((roleId == 0) || (roleId != server.GetId()))
                        {
                            if (!client.GetChannelAccess().HasValue("IU", 0))
                            {
                                client.SendNow(CommandBuilder.u());
                                return;
                            }
                        }
                        // When D.rp is true for the target, HasValue receives "SU,SUM", where
                        // user_delete passes "SU". Otherwise IU is needed.
                        if (D.rp(((Command) self).Server.GetDatabase(), userId, server.GetId()))
                        {
                            if (!client.GetChannelAccess().HasValue("SU,SUM", 0))
                            {
                                client.SendNow(CommandBuilder.u());
                                return;
                            }
                        }
                        else if (!client.GetChannelAccess().HasValue("IU", 0))
                        {
                            client.SendNow(CommandBuilder.u());
                            return;
                        }
                    }
                    // Setting the qr flag requires IsUnrestricted() channel access, whereas
                    // user_create checks the requester's own qr.
                    if (isSuperUser && !client.GetChannelAccess().IsUnrestricted())
                    {
                        client.SendNow(CommandBuilder.u());
                    }
                    else if ((roleId != 0) && !LoginInfo.qf(((Command) self).Server.GetDatabase(), roleId))
                    {
                        // A non-zero role id must pass LoginInfo.qf or agh() is sent, and role 0
                        // skips this check.
                        client.SendNow(CommandBuilder.agh());
                    }
                    else if ((name == "anonymous") || D.rk(((Command) self).Server.GetDatabase(), name, userId, server.GetData().pg))
                    {
                        // "anonymous" is refused outright. D.rk here also receives the target's
                        // userId, and a true result means z().
                        client.SendNow(CommandBuilder.z());
                    }
                    else
                    {
                        D user = new D(((Command) self).Server.GetDatabase(), userId);
                        // A stored target whose qr is set can be edited only by a requester whose
                        // own qr is set.
                        if (user.qr && !client.GetUserData().qr)
                        {
                            client.SendNow(CommandBuilder.u());
                        }
                        else
                        {
                            // This is computed before qr is overwritten, and it decides whether
                            // the live connection is updated after the save.
                            bool superUserChanged = !(user.qr == isSuperUser);
                            user.qn = name;
                            user.qr = isSuperUser;
                            // qs is always cleared. The first flag lands in qx and the second in
                            // qy, and the date in qz.
                            user.qs = false;
                            user.qv = roleId;
                            user.qy = secondOption;
                            user.qz = date;
                            user.qx = firstOption;
                            try
                            {
                                // The live connection and the cache are touched only after j()
                                // returns, so a failed save leaves them as they were.
                                user.j();
                                if (superUserChanged)
                                {
                                    // Only a target that is currently connected gets its live qr
                                    // and channel access updated.
                                    ClientConnection2 target = server.GetClientById(userId);
                                    if (target != null)
                                    {
                                        target.GetUserData().qr = isSuperUser;
                                        target.UpdateChannelAccess(true);
                                    }
                                }
                                server.GetContext().InvalidateUser2(user);
                                if (roleId != 0)
                                {
                                    Authenticator.sc(((Command) self).Server.GetDatabase(), userId);
                                }
                                client.SendNow(CommandBuilder.age(userId));
                            }
                            catch (Exception innerEx)
                            {
                                // An inner failure sends V() here and rethrows. The outer catch
                                // then logs it again and sends a second V().
                                SvServer.LogException(innerEx);
                                client.SendNow(CommandBuilder.V());
                                throw new Exception("Parser::user_modify() : " + innerEx.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    // The client gets V() and the log entry carries the "user_modify" tag.
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_modify() : " + ex.Message);
                }
            }
        }
    }
}
