/*
 * Builds a channel tree from the configured DefaultChannels. Each configured entry becomes a saved
 * Channel2, and its Children are then created beneath the id returned for it, depth first.
 * Positions restart at 1 within every list of siblings.
 */
using System;
using System.Collections.Generic;

using Quaravel.Tools;
using Quaravel.Server.Library;

namespace ServerCore
{
    class RuleApplier
    {
        public static void ApplyRules(SvServer server, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            ServerConfig config = server.GetConfig();
            // Top-level entries get parent id 0.
            createStandardHierarchy(server, config.DefaultChannels, 0, voicegroupid, reg_userid, username, maxusers);
        }

        private static void createStandardHierarchy(SvServer server, List<ServerConfig.ChannelConfig> groups, int parentchannelid, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            int count = 1;
            int channelid;
            foreach(ServerConfig.ChannelConfig cur_group in groups)
            {
                // The parent is saved before recursing because its returned id becomes the
                // children's parentchannelid. For example, two roots with one child each give the
                // roots positions 1 and 2, and each child position 1.
                channelid = createdChannel(server, cur_group, count, parentchannelid, voicegroupid, reg_userid, username, maxusers);
                createStandardHierarchy(server, cur_group.Children, channelid, voicegroupid, reg_userid, username, maxusers);
                count++;
            }
        }

        private static int createdChannel(SvServer server, ServerConfig.ChannelConfig group, int position, int parentchannelid, int voicegroupid, int reg_userid, string username, int maxusers)
        {
            Channel2 channel = new Channel2(server.GetDatabase());
            channel.lm = parentchannelid;
            channel.ln = voicegroupid;
            channel.lp = group.Name;
            channel.lq = "";
            // A configured maxusers of -1 falls back to the caller's maxusers; any other value,
            // including 0, is used as it is.
            channel.lo = group.maxusers == -1 ? maxusers : group.maxusers;
            // Permanent entries store 2, all others store 1.
            channel.me = group.permanent ? 2 : 1;
            channel.lt = DateTime.Now;
            channel.md = reg_userid;
            channel.lu = group.Codec;
            channel.A = position;
            channel.lv = group.Quality;
            channel.mc = false;
            channel.mb = group.Moderated;
            // The value returned by mi is the id that the recursion passes on as the parent id.
            return channel.mi();
        }
    }
}
