/*
 * Handles "channel_modify" by reading eighteen packet fields, with field 0 naming the channel and
 * field 1 the requested parent. It checks the target, the caller's rights, the parent's limits,
 * the name and the sound group before overwriting the live ChannelLink's Channel2. After the
 * write, the cache entry is invalidated, the link reloads its data and the new state is broadcast,
 * to "SHC" holders only when the channel is hidden. Each failed check sends one reply and leaves
 * the channel unchanged.
 */
using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelModifyCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_modify";
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int parentid = packet.GetNumber(1);
            string name = packet.GetText(2);
            int maxusers = packet.GetNumber(3);
            // As in creation, field 5 is modtype and field 4 the sound group id. No topic field is
            // read, so the topic is not changed here.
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
                ChannelLink cc = server.GetChannelById(channelid);
                if (null == cc)
                {
                    client.SendNow(CommandBuilder.w());
                    return;
                }
                // A channel naming itself as parent is refused before any permission check.
                if (channelid == parentid)
                {
                    client.SendNow(CommandBuilder.ParentSelf());
                    return;
                }

                Channel2 channel = cc.apu();
                PermissionCache permissions = client.GetChannelAccess();
                // The first check uses the channel's current modtype against the requested parent:
                // 0 needs UC, CC or SC; 1 needs CC or SC; 2 needs SC.
                if ((0 == channel.me && false == permissions.HasValue("UC", parentid) && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (1 == channel.me && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (2 == channel.me && false == permissions.HasValue("SC", parentid)))
                {
                    client.SendNow(CommandBuilder.u());
                    return;
                }

                // Changing the type also needs the right for the new type on the requested parent.
                // For example, turning a type 0 channel into type 2 needs SC even when the caller
                // holds UC.
                if (channel.me != modtype)
                {
                    if ((0 == modtype && false == permissions.HasValue("UC", parentid) && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                        (1 == modtype && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                        (2 == modtype && false == permissions.HasValue("SC", parentid)))
                    {
                        client.SendNow(CommandBuilder.u());
                        return;
                    }
                }

                // Parent limits are checked only on a move to a different non-zero parent, and
                // they use the new modtype.
                if (channel.lm != parentid && 0 != parentid)
                {
                    Channel2 parentchan = new Channel2(Server.GetDatabase(), parentid);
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
                // Name uniqueness is rechecked when the channel moves to a new non-zero parent or
                // when its name changes.
                if ((channel.lm != parentid && 0 != parentid) || channel.lp.CompareTo(name) != 0) {
                    if (channel.ExistsByName(server.GetData().pg, parentid, name))
                    {
                        client.SendNow(CommandBuilder.ChannelNameExists());
                        return;
                    }
                }

                // check if sound group exists
                DataCache cache = server.GetContext();
                bool bSoundGroupValid = false;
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

                // Resetting to the current parent stops a channel from becoming its own ancestor,
                // which would form a loop in the tree.
                if (cc.ContainsDescendant(parentid))
                {
                    // Keep the current parent if moving a channel below its own child
                    parentid = channel.lm;
                }

                // GENERAL
                channel.lm = parentid;
                channel.lp = name;
                channel.lo = maxusers;
                channel.me = modtype;
                channel.lv = soundgroupid;
                channel.A = order;
                channel.ls = password;
                channel.lr = comment;
                channel.lu = soundgroupname;
                channel.a = temptimeout;
                channel.lw = spoken;
                channel.lx = nodescendents;
                channel.ly = nosubchans;
                channel.lz = nosubvoice;
                channel.ma = nosubtemps;
                channel.mb = nodelete;
                channel.mc = bHidden;
                // Once every field is set, j() runs, the cache entry is invalidated and the live
                // link refetches its data by id, in that order.
                channel.j();
                server.GetContext().InvalidateChannel2(channel);

                // The link is looked up again by id instead of reusing cc, and the refetch is
                // skipped if the link is gone.
                ChannelLink tmpChannel = server.GetChannelById(channelid);
                if (tmpChannel != null)
                {
                    tmpChannel.FetchChannelData(channelid);
                }

                // Hidden channels are announced only to "SHC" holders, as at creation.
                if (channel.mc)
                {
                    server.BroadcastFiltered(CommandBuilder.afx(channel), "SHC");
                }
                else
                {
                    server.Broadcast(CommandBuilder.afx(channel));
                }
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.V());
                Server.GetLog().LogComponentException(client, "Parser::channel_modify() : " + err.Message);
                return;
            }
        }
    }
}
