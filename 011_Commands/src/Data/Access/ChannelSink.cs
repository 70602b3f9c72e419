using System;
using System.Collections.Generic;

using Quaravel.API;
using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.Server.Library;

namespace Data.Access
{
    public sealed partial class ChannelSink : Sink
    {
        public ChannelSink(ChannelRecord channel, Client client, SvServer server)
            : base(client, server)
        {
            allowedUserIds = new List<int>();
            this.channelData = channel;
        }

        #region Service Methods
        // Service-specific methods go down here.
        public override void HandleUserEvent(UserSession session)
        {

            this.app(session);
            session.gx();
            this.aph.aoc(Notifications.age(session.bcw().qr, 0));
        
        
        }

        public  bool IsVisibleTo(UserSession session)
        {
            if (this.channelData.me == false)
                return true;


            return  (allowedUserIds.Contains(session.bcw().qr)) || (session.bcx().akm("UV", this.channelData.lo));
        }



        public void FetchChannelData(int channelId)
        {
            try
            {

                DbConn conn = api.aox();
                this.channelData = new ChannelRecord(conn, channelId);
            }
            
            catch (Exception ex)
            {

                SvServer.aox(ex);
                api.bfa().ww(aph.b(), "SinkChannel::fetchChannelData() : " + ex.Message);
            }
        }


        public ChannelRecord GetChannelData()
        {
            return this.channelData;
        }

        public bool ContainsDescendant(int channelId)
        {
            List<ChannelSink> children = aph.bew(this.channelData.lo);

            foreach (ChannelSink child in children)
            {
                if (child.GetChannelData().lo == channelId)
                    return true;

                if (child.ContainsDescendant(channelId))
                    return true;


            }

            return false;
        }

        public bool IsPermanentInherited()
        {
            if (this.channelData.lz == true)
                return true;

            if (this.channelData.lp > 0)
            {
                ChannelSink parent = aph.aod(this.channelData.lp);
                if(parent!=null)
                    return parent.IsPermanentInherited();
            }

            return false;
            
        }

        public bool IsInheritedMarked()
        {
            if (this.channelData.ma == true)
                return true;

            if (this.channelData.lp > 0)
            {
                ChannelSink parent = aph.aod(this.channelData.lp);
                if(parent!=null)
                    return parent.IsInheritedMarked();
            }

            return false;
        }


        public bool CheckPassword(string password)
        {
            if (this.channelData.lv.Length > 0)
            {
                string hash = Crypt.md5(password);

                if (this.channelData.lv.CompareTo(hash) != 0)
                    return false;
            }
            else if(this.channelData.lp > 0)
            {
                ChannelSink parent = aph.aod(this.channelData.lp);
                if(parent !=null)
                    return parent.CheckPassword(password);
            }
        


            return true;
        }

        public void PropagateUpdates()
        {
            int parentId = this.channelData.lp;

            if (parentId == 0)
            {
                z();

            }

            ChannelSink parent = aph.aod(parentId);
            if (parent == null)
            {
                z();

            }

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

        public void RemoveAllowedUser(int userId)
        {
            lock (allowedUserIds)
            {
                if (allowedUserIds.Contains(userId))
                    allowedUserIds.Remove(userId);
            }
        }

        public List<int> GetAllowedUsers()
        {
            List<int> userIds;

            lock (allowedUserIds)
            {
                userIds = new List<int>(allowedUserIds);
            }

            return userIds;
        }

        // clean up - check for users no longer connected
        private void RemoveDisconnectedUsers()
        {
            List<int> staleIds = new List<int>();
            List<int> userIds = this.GetAllowedUsers();
            bool found;

            foreach (int userId in userIds)
            {
                found = false;

                lock (aph.anm())
                {
                    foreach (UserSession session in aph.anm())
                    {
                        if (session.bcw().qr == userId)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    staleIds.Add(userId);
                    aph.aoc(Notifications.a(channelData.lo, userId));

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


        public Channel ToChannelInfo()
        {
            if (this.channelData == null)
                return null;

            Channel info = new Channel();
            
            info.channelId = this.channelData.lo;
            info.channelName = this.channelData.ls;
            info.parentId = this.channelData.lp;
            info.type = this.channelData.mh;
            info.password = (this.channelData.lv.Length > 0);
            info.hidden = this.channelData.mf;
            info.position = this.channelData.A;
            

            return info;
        }

        public bool CanBeSeenByLevel()
        {
            if (this.channelData.mh == 0 && this.e() > this.channelData.a)
                return false;
            
            return true;
        }

		#endregion
    }
}
