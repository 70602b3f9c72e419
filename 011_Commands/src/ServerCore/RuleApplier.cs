using System;
using System.Collections.Generic;

using Quaravel.Tools;
using Quaravel.Server.Library;

namespace ServerCore
{
    /// <summary>
    /// Builds the default channel tree for a voice group from the server configuration.
    /// </summary>
    class RuleApplier
    {
        public static void ApplyRules(SvServer server, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            ServerConfig config = server.GetConfig();
            // Top-level channels get parent id 0.
            createStandardHierarchy(server, config.DefaultChannels, 0, voicegroupid, reg_userid, username, maxusers);
        }

        private static void createStandardHierarchy(SvServer server, List<ServerConfig.ChannelConfig> groups, int parentchannelid, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            // Positions start at 1 within each sibling list. For example, three siblings get 1, 2
            // and 3, and each child list restarts at 1.
            int count = 1;
            int channelid;
            foreach(ServerConfig.ChannelConfig cur_group in groups)
            {
                channelid = createdChannel(server, cur_group, count, parentchannelid, voicegroupid, reg_userid, username, maxusers);
                // The parent is saved before its children, so its new id is available for them.
                // The tree is built depth first.
                createStandardHierarchy(server, cur_group.channels, channelid, voicegroupid, reg_userid, username, maxusers);
                count++;
            }
        }

        private static int createdChannel(SvServer server, ServerConfig.ChannelConfig group, int position, int parentchannelid, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            Channel2 channel = new Channel2(server.GetDatabase());
            channel.parentchannelid = parentchannelid;
            channel.voicegroupid = voicegroupid;
            channel.flags = 256;
            channel.name = group.name;
            channel.topic = "";
            // A configured maxusers of -1 means the value passed in is used instead.
            channel.maxusers = group.maxusers == -1 ? maxusers : group.maxusers;
            // An empty configured owner falls back to the given username.
            channel.owner = group.owner == "" ? username : group.owner;
            // Permanent channels get type 2; all others get type 1.
            channel.type = group.permanent ? 2 : 1;
            channel.created = DateTime.Now;
            channel.state = 0;
            channel.reg_userid = reg_userid;
            channel.codec = group.codec;
            channel.bitrate = group.bitrate;
            channel.position = position;
            channel.quality = group.quality;
            channel.framesize = group.framesize;
            channel.is_singledocument = false;
            channel.locked = false;
            channel.hidden = false;
            channel.isDefault = group.isDefault;
            channel.isModerated = group.isModerated;
            // The id returned by save becomes the parent id for this channel's children.
            return channel.save();
        }
    }
}
