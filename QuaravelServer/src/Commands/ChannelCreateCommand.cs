/*
 * Handles "channel_create" by reading eighteen packet fields and running checks in order: the
 * caller's right to create the requested modtype under the parent, the parent's limits on that
 * type, the sound group, and name uniqueness. Only then is a new Channel2 stored. The store
 * returns the new id, which is written into the channel before it is cached, wrapped in a
 * ChannelLink, added to the server and broadcast. Each failed check sends one reply and stops
 * before anything is written.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelCreateCommand : Command
    {

        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_create";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int parentid = packet.GetNumber(0);
            string name = packet.GetText(1);
            string topic = packet.GetText(2);
            int maxusers = packet.GetNumber(3);
            // Fields 4 and 5 are read out of order: 5 is modtype and 4 is the sound group id.
            int modtype = packet.GetNumber(5);
            int soundgroupid = packet.GetNumber(4);
            int order = packet.GetNumber(6);
            string password = packet.GetText(7);
            string comment = packet.GetText(8);
            bool spoken = packet.GetFlag(9);
            bool nodescendents = packet.GetFlag(10);
            bool nosubchans = packet.GetFlag(11);
            bool nosubvoice = packet.GetFlag(12);
            bool nosubtemps = packet.GetFlag(13);
            bool nodelete = packet.GetFlag(14);
            bool bHidden = packet.GetFlag(15);
            string soundgroupname = packet.GetText(16);
            int temptimeout = packet.GetNumber(17);

            try
            {
                PermissionCache permissions = client.GetChannelAccess();
                // Rights are checked on the parent: modtype 0 needs UC, CC or SC; 1 needs CC or
                // SC; 2 and every value outside 0 to 2 need SC. A caller holding only CC can
                // therefore create types 0 and 1 but not 2.
                if ((0 == modtype && false == permissions.HasValue("UC", parentid) && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (1 == modtype && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (2 == modtype && false == permissions.HasValue("SC", parentid)) ||
                    ((modtype < 0 || modtype > 2) && false == permissions.HasValue("SC", parentid)))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }
                // For parent id 0, no parent is loaded and its limits are skipped.
                if (0 != parentid)
                {
                    Channel2 parentchan = new Channel2(Server.GetDatabase(), parentid);
                    // The parent's ly, lz and ma flags each block one child type: ly blocks 0, lz
                    // blocks 1 and ma blocks 2. Further down, a new channel fills them from packet
                    // flags 11, 12 and 13.
                    if (parentchan.ly && 0 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                    if (parentchan.lz && 1 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                    if (parentchan.ma && 2 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                }

                // check if sound group exists
                DataCache cache = server.GetContext();
                bool bSoundGroupValid = false;
                // The sound group must match a ChannelToken in cache.Permissions by both name and
                // id, so a matching name with a different id fails. The collection is locked while
                // it is scanned.
                lock (cache.Permissions)
                {
                    foreach (ChannelToken sg in cache.Permissions)
                    {
                        if (sg.mt == soundgroupname && sg.mv == soundgroupid)
                        {
                            bSoundGroupValid = true;
                            break;
                        }
                    }
                }
                if (!bSoundGroupValid)
                {
                    client.SendNow(CommandBuilder.UnknownSoundGroup());
                    return;
                }

                Channel2 channel = new Channel2(Server.GetDatabase());
                // Names only need to be unique among channels with the same pg and parent.
                if (true == channel.ExistsByName(server.GetData().pg, parentid, name))
                {
                    client.SendNow(CommandBuilder.ChannelNameExists());
                    return;
                }
                channel.lm = parentid;
                channel.ln = server.GetData().pg;
                channel.lp = name;
                channel.lo = maxusers;
                channel.lq = topic;
                channel.me = modtype;
                channel.ls = password;
                channel.lr = comment;
                channel.lv = soundgroupid;
                channel.A = order;
                channel.lw = spoken;
                channel.lu = soundgroupname;
                channel.a = temptimeout;
                channel.mc = bHidden;
                // md takes the caller's qm; ChannelInfoCommand loads the user with this value to
                // name the creator.
                channel.md = client.GetUserData().qm;
                channel.lt = DateTime.Now;
                channel.lx = nodescendents;
                channel.ly = nosubchans;
                channel.lz = nosubvoice;
                channel.ma = nosubtemps;
                channel.mb = nodelete;

                // mi() returns the stored channel's id, which is copied into ll before the cache,
                // the link and the broadcast use the object.
                int newid = channel.mi();
                channel.ll = newid;
                server.GetContext().InvalidateChannel(channel);

                ChannelLink cc = new ChannelLink(channel, server, Server);

                server.AddChannel(cc);
                // A hidden channel is announced only to clients with "SHC", matching the filter
                // that ChannelListCommand applies.
                if (channel.mc)
                {
                    server.BroadcastFiltered(CommandBuilder.ChannelCreated(channel), "SHC");
                }
                else
                {
                    server.Broadcast(CommandBuilder.ChannelCreated(channel));
                }
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_create() : " + err.Message);
                return;
            }
        }

    }
}
