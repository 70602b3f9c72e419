/*
 * Ties one channel record to an audio relay and answers access questions about it: who may see it,
 * whether a password matches, and whether flags or passwords are inherited from parent links found
 * through aph.aod. A private list of user ids, guarded by locking the list itself, grants extra
 * visibility. AddAllowedUser and e change that list, and RemoveDisconnectedUsers prunes ids that
 * have no live session. Several checks walk up the parent chain recursively, while
 * ContainsDescendant walks down it through aph.bew. FetchChannelData replaces the record from the
 * database, and bfm flattens it into a Channel for callers.
 */
using System;
using System.Collections.Generic;

using Quaravel.API;
using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.Server.Library;

namespace ServerCore
{
    public sealed partial class ChannelLink : AudioRelay
    {
        /// <summary>
        /// AddAllowedUser checks before adding, so the list never holds the same id twice. Writers
        /// and bfl lock on the list itself.
        /// </summary>
        private List<int> allowedUserIds;
        /// <summary>
        /// Replaced by FetchChannelData. Only bfm checks it for null; every other member reads it
        /// directly.
        /// </summary>
        private Channel2 channelData;

        public ChannelLink(Channel2 channel, ClientServer client, SvServer server)
            : base(client, server)
        {
            allowedUserIds = new List<int>();
            this.channelData = channel;
        }

        #region Service Methods
        // Service-specific methods go down here.
        public override void DisconnectSink(ClientConnection2 session)
        {

            this.app(session);
            session.gx();
            this.aph.aoc(CommandBuilder.age(session.bcw().qm, 0));
        
        
        }

        public  bool IsVisibleTo(ClientConnection2 session)
        {
            // When mb is false, every session may see the channel. Otherwise a session needs its
            // user id (qm) on the allow list, or a true result from akm with "UV" and this
            // channel's ll.
            if (this.channelData.mb == false)
                return true;


            return  (allowedUserIds.Contains(session.bcw().qm)) || (session.bcx().akm("UV", this.channelData.ll));
        }



        public void FetchChannelData(int channelId)
        {
            try
            {

                // The new record is assigned only after its constructor returns. On any exception
                // the old channelData stays, and the error is logged, not rethrown.
                DbConn conn = api.aox();
                this.channelData = new Channel2(conn, channelId);
            }
            
            catch (Exception ex)
            {

                SvServer.aox(ex);
                api.bfa().ww(aph.b(), "SinkChannel::fetchChannelData() : " + ex.Message);
            }
        }


        public Channel2 apu()
        {
            return this.channelData;
        }

        public bool ContainsDescendant(int channelId)
        {
            // The search is depth-first: each direct child is matched by ll before its own subtree
            // is searched. The walk ends only if the links form no cycle.
            List<ChannelLink> children = aph.bew(this.channelData.ll);

            foreach (ChannelLink child in children)
            {
                if (child.apu().ll == channelId)
                    return true;

                if (child.ContainsDescendant(channelId))
                    return true;


            }

            return false;
        }

        /// <summary>
        /// This hides the base A with new, so calls through an AudioRelay reference still reach the
        /// base version, and PropagateUpdates calls base.A() explicitly. It returns true if lw is
        /// set here or on any ancestor reached through lm and aph.aod. It stops with false at lm
        /// &lt;= 0 or at an ancestor that is not found. For example, with the child's lw false and
        /// the parent's lw true, it returns true through parent.A().
        /// </summary>
        public new bool A()
        {
            if (this.channelData.lw == true)
                return true;

            if (this.channelData.lm > 0)
            {
                ChannelLink parent = aph.aod(this.channelData.lm);
                if(parent!=null)
                    return parent.A();
            }

            return false;
            
        }

        /// <summary>
        /// Same upward walk as A, testing lx instead of lw.
        /// </summary>
        public bool b()
        {
            if (this.channelData.lx == true)
                return true;

            if (this.channelData.lm > 0)
            {
                ChannelLink parent = aph.aod(this.channelData.lm);
                if(parent!=null)
                    return parent.b();
            }

            return false;
        }


        /// <summary>
        /// Only the nearest channel with a nonempty ls decides: its ls is compared with the MD5 of
        /// the password. A match returns true without asking ancestors. With an empty ls the parent
        /// decides, and with no parent, or a parent that is not found, any password passes.
        /// </summary>
        public bool CheckPassword(string password)
        {
            if (this.channelData.ls.Length > 0)
            {
                string hash = Crypt.md5(password);

                if (this.channelData.ls.CompareTo(hash) != 0)
                    return false;
            }
            else if(this.channelData.lm > 0)
            {
                ChannelLink parent = aph.aod(this.channelData.lm);
                if(parent !=null)
                    return parent.CheckPassword(password);
            }
        


            return true;
        }

        public void PropagateUpdates()
        {
            int parentId = this.channelData.lm;

            // If lm is 0, or aph.aod cannot resolve it, z() runs instead and nothing is handed to
            // a parent.
            if (parentId == 0)
            {
                z();
                return;

            }

            ChannelLink parent = aph.aod(parentId);
            if (parent == null)
            {
                z();
                return;

            }

            // base.A() is the base relay's count, not this class's A. The loop ends only if each
            // gu call on the item at index 0 lowers that count.
            while (base.A() > 0)
            {
                apo(0).gu(parent);
            }


        }

        public void AddAllowedUser(int userId)
        {
            lock (allowedUserIds)
            {
                if (!allowedUserIds.Contains(userId))
                    allowedUserIds.Add(userId);
            }
        }

        public void e(int userId)
        {
            lock (allowedUserIds)
            {
                if (allowedUserIds.Contains(userId))
                    allowedUserIds.Remove(userId);
            }
        }

        public List<int> bfl()
        {
            List<int> userIds;

            lock (allowedUserIds)
            {
                // The copy is taken under the lock, so callers can iterate it while the live list
                // changes.
                userIds = new List<int>(allowedUserIds);
            }

            return userIds;
        }

        // clean up - check for users no longer connected
        private void RemoveDisconnectedUsers()
        {
            // Works from a bfl snapshot. For each id, it scans aph.anm() under that collection's
            // lock for a session whose qm matches. Each unmatched id gets CommandBuilder.a with
            // this channel's ll sent through aph.aoc, then all unmatched ids are removed together
            // in one locked pass.
            List<int> staleIds = new List<int>();
            List<int> userIds = this.bfl();
            bool found;

            foreach (int userId in userIds)
            {
                found = false;

                lock (aph.anm())
                {
                    foreach (ClientConnection2 session in aph.anm())
                    {
                        if (session.bcw().qm == userId)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    staleIds.Add(userId);
                    aph.aoc(CommandBuilder.a(channelData.ll, userId));

                }

            }

            lock (allowedUserIds)
            {
                foreach (int staleId in staleIds)
                {
                    allowedUserIds.Remove(staleId);
                }
            }

        }


        public Channel bfm()
        {
            // Returns null while no record is set.
            if (this.channelData == null)
                return null;

            Channel info = new Channel();
            
            info.channelId = this.channelData.ll;
            info.channelName = this.channelData.lp;
            info.parentId = this.channelData.lm;
            info.type = this.channelData.me;
            // Exposes only whether ls is nonempty, never ls itself.
            info.password = (this.channelData.ls.Length > 0);
            info.hidden = this.channelData.mc;
            info.position = this.channelData.A;
            

            return info;
        }

        public bool CanBeSeenByLevel()
        {
            // Returns false only when me is 0 and e() exceeds a. For example, e() 5 with a 3 gives
            // false; e() 3 with a 3 gives true.
            if (this.channelData.me == 0 && this.e() > this.channelData.a)
                return false;
            
            return true;
        }

		#endregion
    }
}
