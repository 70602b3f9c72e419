/*
 * Deletes an account together with the data tied to it. Permission checks depend on whether the
 * requester is deleting itself, on the target's qv and on D.rp. After they pass, the handler
 * broadcasts ail(), then removes role assignments, plugin files on disk and their rows, channel
 * bans, Authenticator entries, and virtual channels with their file stores. It then handles
 * subscriptions and the record itself, refreshes the cached users and replies aif(). The steps run
 * one after another, so an exception part way leaves the earlier steps done and the client
 * receives V().
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class UserDeleteCommand : Command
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
                return "user_delete";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                try
                {
                    // The record is loaded before any check because its qv and qr feed the
                    // permission tests below.
                    D user = new D(((Command) self).Server.GetDatabase(), userId);
                    // When the requester deletes its own account, the IU and SU checks are
                    // skipped, and only the qr check further down still applies.
                    if (client.GetUserData().qm != userId)
                    {
                        // IU is required when the target's qv is 0 or differs from this server's
                        // id. Example: with server id 3, a target with qv 3 skips this check,
                        // while qv 0 or qv 4 needs IU.
                        if ((user.qv == 0) || (user.qv != server.GetId()))
                        {
                            if (!client.GetChannelAccess().HasValue("IU", 0))
                            {
                                client.SendNow(CommandBuilder.u());
                                return;
                            }
                        }
                        // If D.rp returns true for this user and server, SU is required; otherwise
                        // IU is required.
                        if (D.rp(((Command) self).Server.GetDatabase(), userId, server.GetId()))
                        {
                            if (!client.GetChannelAccess().HasValue("SU", 0))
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
                    // A target whose qr is set can be deleted only by a requester whose own qr is
                    // set, and this check also runs for self-deletion.
                    if (user.qr && !client.GetUserData().qr)
                    {
                        client.SendNow(CommandBuilder.u());
                        return;
                    }
                    ((Command) self).Server.BroadcastPacket(userId, client.GetUserData().qm, CommandBuilder.ail());
                    RoleAssignmentStore.rx(((Command) self).Server.GetDatabase(), userId);
                    // The plugin file rows are listed before PluginFile.nn runs, because each
                    // row's nb and nc build the disk path passed to File.Delete.
                    List<PluginFile> files = PluginFile.ni(((Command) self).Server.GetDatabase(), userId);
                    foreach (PluginFile file in files)
                    {
                        File.Delete("pluginfiles/" + file.nb + "/" + file.nc);
                    }
                    PluginFile.nn(((Command) self).Server.GetDatabase(), userId);
                    ChannelBan.ms(((Command) self).Server.GetDatabase(), userId);
                    Authenticator.sc(((Command) self).Server.GetDatabase(), userId);
                    // The channels are listed first so that each channel's se can reach
                    // FileStore.su before VirtualChannel.so runs for the user.
                    List<VirtualChannel> channels = VirtualChannel.bed(((Command) self).Server.GetDatabase(), userId);
                    foreach (VirtualChannel channel in channels)
                    {
                        FileStore.su(((Command) self).Server.GetDatabase(), channel.se);
                    }
                    VirtualChannel.so(((Command) self).Server.GetDatabase(), userId);
                    Subscription.a(((Command) self).Server.GetDatabase(), userId);
                    // server.c and user.rn(userId) run only after all dependent rows and files
                    // have been processed, and the cache is refreshed last, just before the aif()
                    // reply.
                    server.c(userId);
                    user.rn(userId);
                    server.GetContext().InvalidateUser(userId);
                    client.SendNow(CommandBuilder.aif());
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_delete() : " + ex.Message);
                }
            }
        }
    }
}
