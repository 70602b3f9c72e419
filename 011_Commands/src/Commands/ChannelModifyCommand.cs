using System;
using Quaravel.Server.Library.Commands;
using Quaravel.Server.Library;
using Quaravel.Tools;
using ServerCore;

namespace Commands
{
    public class ChannelModifyCommand : Command
    {
        public override string GetCommand()
        {
            return "channel_modify";
        }

        public override void DoCommand(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            int channelid = packet.GetNumber(0);
            int parentid = packet.GetNumber(1);
            string name = packet.GetText(2);
            int maxusers = packet.GetNumber(3);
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
                    client.SendNow(CommandBuilder.ChannelNotExist());
                    return;
                }
                if (channelid == parentid)
                {
                    client.SendNow(CommandBuilder.ParentSelf());
                    return;
                }

                Channel2 channel = cc.GetChannelInfo();
                PermissionCache permissions = client.GetChannelAccess();
                if ((0 == channel.ModType && false == permissions.HasValue("UC", parentid) && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (1 == channel.ModType && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                    (2 == channel.ModType && false == permissions.HasValue("SC", parentid)))
                {
                    client.SendNow(CommandBuilder.NoPermission());
                    return;
                }

                if (channel.ModType != modtype)
                {
                    if ((0 == modtype && false == permissions.HasValue("UC", parentid) && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                        (1 == modtype && false == permissions.HasValue("CC", parentid) && false == permissions.HasValue("SC", parentid)) ||
                        (2 == modtype && false == permissions.HasValue("SC", parentid)))
                    {
                        client.SendNow(CommandBuilder.NoPermission());
                        return;
                    }
                }

                if (channel.ParentID != parentid && 0 != parentid)
                {
                    Channel2 parentchan = new Channel2(Server.GetDatabase(), parentid);
                    if (parentchan.NoSubChans && 0 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                    if (parentchan.NoSubVoice && 1 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                    if (parentchan.NoSubTemps && 2 == modtype)
                    {
                        client.SendNow(CommandBuilder.NoSubChannels());
                        return;
                    }
                }
                if ((channel.ParentID != parentid && 0 != parentid) || channel.Name.CompareTo(name) != 0) {
                    if (channel.IsInDB(server.GetData().Name, parentid, name))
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
                        if (sg.Name == soundgroupname && sg.SoundGroupID == soundgroupid)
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

                if (cc.HasDescendant(parentid))
                {
                    // Keep the current parent if moving a channel below its own child
                    parentid = channel.ParentID;
                }

                // GENERAL
                channel.ParentID = parentid;
                channel.Name = name;
                channel.UserLimit = maxusers;
                channel.ModType = modtype;
                channel.SoundGroup = soundgroupid;
                channel.Order = order;
                channel.Password = password;
                channel.Comment = comment;
                channel.SoundGroupName = soundgroupname;
                channel.TempTimeout = temptimeout;
                channel.Spoken = spoken;
                channel.NoDescendants = nodescendents;
                channel.NoSubChans = nosubchans;
                channel.NoSubVoice = nosubvoice;
                channel.NoSubTemps = nosubtemps;
                channel.NoDelete = nodelete;
                channel.Hidden = bHidden;
                channel.Edit();
                server.GetContext().InvalidateChannel2(channel);

                ChannelLink tmpChannel = server.GetChannelById(channelid);
                if (tmpChannel != null)
                {
                    tmpChannel.SetParentChannel(channelid);
                }

                if (channel.Hidden)
                {
                    server.BroadcastFiltered(CommandBuilder.ChannelUpdated(channel), "SHC");
                }
                else
                {
                    server.Broadcast(CommandBuilder.ChannelUpdated(channel));
                }
            }
            catch (Exception err)
            {
                SvServer.LogException(err);
                client.SendNow(CommandBuilder.ServerError());
                Server.GetLog().LogComponentException(client, "Parser::channel_modify() : " + err.Message);
                return;
            }
        }
    }
}
