/*
 * Answers user_role_info with two batched lists. The first is every Role that Role.bdv returns for
 * this server, framed by c() and C(). The second holds the roles RoleAssignmentStore.rt returns
 * for the requested user on this server, framed by h() and H(), each sent as afv(userId, oo, os).
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;
    using System.Collections.Generic;

    public class UserRoleInfoCommand : Command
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
                return "user_role_info";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                try
                {
                    // The first list depends only on the server id, and the packet's user id is
                    // used only for the second.
                    List<Role> list = Role.bdv(((Command) self).Server.GetDatabase(), server.GetId());
                    try
                    {
                        client.BeginBatch();
                        client.Send(CommandBuilder.c());
                        foreach (Role role in list)
                        {
                            client.Send(CommandBuilder.afv(role));
                        }
                        client.Send(CommandBuilder.C());
                    }
                    finally
                    {
                        // Closing the batch in finally ensures the first batch ends before a
                        // failure reaches the catch, or before the second batch opens.
                        client.EndBatch();
                    }
                    // The list variable is reused for the second query.
                    list = RoleAssignmentStore.rt(((Command) self).Server.GetDatabase(), userId, server.GetId());
                    try
                    {
                        client.BeginBatch();
                        client.Send(CommandBuilder.h());
                        foreach (Role role2 in list)
                        {
                            // Each entry pairs the requested userId with the role's oo and os
                            // values.
                            client.Send(CommandBuilder.afv(userId, role2.oo, role2.os));
                        }
                        client.Send(CommandBuilder.H());
                    }
                    finally
                    {
                        client.EndBatch();
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    // Errors reply y() here rather than V().
                    client.SendNow(CommandBuilder.y());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_role_info() : " + ex.Message);
                }
            }
        }
    }
}
