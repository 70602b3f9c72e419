/*
 * Two unrelated pieces live here: an audio relay that forwards each received block to connections
 * chosen by its subscriptions, and a splitter that turns a command line into tokens. The relay
 * does not keep its sinks current as subscriptions change; instead, each incoming frame passes
 * through Dispatcher, which rebuilds the sink set from the subscription list when the last rebuild
 * is more than RefreshSeconds old and then sends the block. The subscription list is shared
 * between callers and the rebuild, and every access to it is guarded by a lock on the list.
 */
using Quaravel.Server.Library;
using Quaravel.Tools;
using System;
using System.Collections.Generic;
using System.Security;
namespace ServerCore
{
    public sealed class R : AudioRelay
    {
        #region Shout_Logic
        internal class Dispatcher : Object
        {
            internal static void Forward(object relay, ClientConnection2 sink)
            {
            }
            /// <summary>
            /// The sink set is stale by up to RefreshSeconds: with a rebuild at t=0s, a frame at
            /// t=4s goes to the old sinks, while a frame at t=6s triggers a rebuild first.
            /// </summary>
            internal static void Forward(object relay, UInt64 block, ClientConnection2 sender)
            {
                R subscriber = (R)relay;
                if (subscriber.lastRefresh < DateTime.Now.AddSeconds(-RefreshSeconds))
                    subscriber.RefreshSinks();
                subscriber.SendAudioBlock(block, sender);
            }
        }
        /// <summary>
        /// Shared window for rebuilding sinks and for the per-subscription id cache of Multiple
        /// targets.
        /// </summary>
        private const int RefreshSeconds = 5;
        public enum TargetKind : int
        {
            Single = 0,
            Room = 1,
            Multiple = 2,
        }
        public class Subscription
        {
            public TargetKind Kind;
            public int TargetId;
            public List<int> CachedIds;
            public DateTime CachedAt = DateTime.Now;
            public Subscription(TargetKind kind, int targetId)
            {
                Kind = kind;
                TargetId = targetId;
            }
        }
        private List<Subscription> subscriptions = new List<Subscription>();
        /// <summary>
        /// Starting one window in the past makes the first frame after construction normally
        /// trigger a rebuild.
        /// </summary>
        private DateTime lastRefresh = DateTime.Now.AddSeconds(-RefreshSeconds);
        private ClientConnection2 client;
        private String label = "";
        private int channelId;
        private int userId;
        public R(ClientConnection2 client, SvServer server, ClientServer clientServer, int channelId, String label)
            : base(clientServer, server)
        {
            this.label = label;
            this.client = client;
            this.channelId = channelId;
            userId = client.GetUserData().qm;
        }
        public override void DisconnectSink(ClientConnection2 sink) { Dispatcher.Forward(this, sink); }
        public String GetLabel()
        {
            return label;
        }
        public void SetLabel(String label)
        {
            this.label = label;
        }
        public int GetChannelId()
        {
            return channelId;
        }
        /// <summary>
        /// Subscriptions are unique by Kind and TargetId; adding an equal pair again leaves the
        /// list unchanged and keeps the earlier instance and its cache.
        /// </summary>
        public void AddSubscription(Subscription subscription)
        {
            lock (subscriptions)
            {
                foreach (Subscription existing in subscriptions)
                {
                    if (existing.Kind == subscription.Kind && existing.TargetId == subscription.TargetId)
                        return;
                }
                subscriptions.Add(subscription);
            }
        }
        public void AddSubscription(TargetKind kind, int targetId)
        {
            AddSubscription(new Subscription(kind, targetId));
        }
        /// <summary>
        /// Matches by Kind and TargetId, not by reference, so a freshly built Subscription removes
        /// the stored one.
        /// </summary>
        public void RemoveSubscription(Subscription subscription)
        {
            lock (subscriptions)
            {
                foreach (Subscription existing in subscriptions)
                {
                    if (existing.Kind == subscription.Kind && existing.TargetId == subscription.TargetId)
                    {
                        subscriptions.Remove(existing);
                        // Leaving the loop straight after Remove avoids continuing an enumeration
                        // over a list that has just changed.
                        break;
                    }
                }
            }
        }
        public void RemoveSubscription(TargetKind kind, int targetId)
        {
            RemoveSubscription(new Subscription(kind, targetId));
        }
        /// <summary>
        /// Adds sinks for one subscription without clearing any; RefreshSinks clears them first.
        /// Targets that cannot be found are skipped.
        /// </summary>
        public void RelaySubscription(Subscription subscription)
        {
            switch (subscription.Kind)
            {
                case TargetKind.Room:
                    {
                        ChannelLink channel = aph.GetChannelById(subscription.TargetId);
                        // Members whose id equals userId are left out, so the relay's own user is
                        // not added.
                        if (channel != null && !channel.apu().mb)
                            foreach (ClientConnection2 member in channel.apn())
                                if (member.GetUserData().qm != userId)
                                    AddSink(member);
                    }
                    break;
                case TargetKind.Multiple:
                    // Ids are reloaded from the database only when never loaded or older than
                    // RefreshSeconds, so rebuilds within that window reuse the cached list.
                    if (subscription.CachedIds == null || subscription.CachedAt < DateTime.Now.AddSeconds(-RefreshSeconds))
                    {
                        subscription.CachedIds = RoleAssignmentStore.GetUserIds(api.GetDatabase(), subscription.TargetId, aph.GetData().pg);
                        subscription.CachedAt = DateTime.Now;
                    }
                    foreach (int id in subscription.CachedIds)
                        if (id != userId)
                        {
                            ClientConnection2 target = aph.GetClientById(id);
                            if (target != null)
                                AddSink(target);
                        }
                    break;
                case TargetKind.Single:
                    {
                        ClientConnection2 target = aph.GetClientById(subscription.TargetId);
                        if (target != null)
                            AddSink(target);
                    }
                    break;
            }
        }
        /// <summary>
        /// Invoked from Dispatcher.Forward when the refresh window has passed.
        /// </summary>
        void RefreshSinks()
        {
            // Clearing before relaying means a removed subscription stops receiving at the next
            // rebuild.
            ClearSinks();
            lastRefresh = DateTime.Now;
            lock (subscriptions)
                foreach (Subscription subscription in subscriptions)
                {
                    // A failure in one subscription is logged and the rest are still relayed.
                    try
                    {
                        RelaySubscription(subscription);
                    }
                    catch
                    {
                        SvServer.LogException(null);
                    }
                }
        }
        public override void OnFrameReceived(UInt64 block, ClientConnection2 sender) { Dispatcher.Forward(this, block, sender); }
        #endregion
    }
    public sealed class CommandLineParser
    {
        static private Boolean IsWhitespace(char value)
        {
            if (value == 0x20 || value == 0x9)
                return true;
            return false;
        }
        #region Command line
        /// <summary>
        /// Needs position &lt; text.Length; Split only calls it on a non-whitespace character, so
        /// the token has at least one character. A quote inside such a token is kept literally.
        /// </summary>
        static private String ReadToken(String text, ref int position)
        {
            String token = "";
            do
            {
                if (IsWhitespace(text[position]))
                    break;
                token += text[position];
                position++;
            }
            while (position < text.Length);
            return token;
        }
        /// <summary>
        /// Skips the opening quote and reads up to the closing one, which is consumed. An
        /// unterminated quote runs to the end of the text, and "" yields an empty token.
        /// </summary>
        static private String ReadQuoted(String text, ref int position)
        {
            String token = "";
            position++;
            if (position >= text.Length)
                return "";
            do
            {
                if (text[position] == '"')
                {
                    position++;
                    break;
                }
                token += text[position];
                position++;
            }
            while (position < text.Length);
            return token;
        }
        /// <summary>
        /// Only space and tab count as whitespace. Returns false when only whitespace remains,
        /// leaving position at the end of the text.
        /// </summary>
        static private bool SkipWhitespace(String text, ref int position)
        {
            do
            {
                if (!IsWhitespace(text[position]))
                    return true;
                position++;
            }
            while (position < text.Length);
            return false;
        }
        /// <summary>
        /// Example: run "my file" -v gives run, my file and -v. Empty or all-whitespace input gives
        /// an empty list after Trim. Because a quoted token ends at its closing quote, "a b"c gives
        /// a b and c as two tokens.
        /// </summary>
        static public List<String> Split(String commandLine)
        {
            List<String> result = new List<String>();
            int position = 0;
            string text = commandLine.Trim();
            while (position < text.Length)
            {
                if (!SkipWhitespace(text, ref position))
                    break;
                String token;
                char first = text[position];
                if (first == '\"')
                    token = ReadQuoted(text, ref position);
                else
                    token = ReadToken(text, ref position);
                result.Add(token);
            }
            return result;
        }
        #endregion
    }
}
