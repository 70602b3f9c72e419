/*
 * Keeps per-server in-memory lists of four record kinds loaded from the database, each with its
 * own stale flag. The constructor loads all four at once. The Invalidate methods and
 * MarkChannelsStale only set the matching flag, and the next read of Users, Channels, Rooms or
 * Permissions reloads that whole list before returning it. Each reload clears and refills the same
 * list object under a lock on it and calls BuildSql and BuildXml on every entry. EntryCache and
 * PendingIds are public; here they are only created, and EntryCache is emptied by ClearEntries.
 */
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.API;
using Quaravel.Server.Library;

namespace ServerCore
{
public partial class DataCache {
    /// <summary>
    /// All start false because the constructor has just loaded every list; a flag set by an
    /// Invalidate method is cleared by the next read of the matching property.
    /// </summary>
    private bool usersStale;
    private bool channelsStale;
    private bool roomsStale;
    private bool permissionsStale;

    /// <summary>
    /// ClearEntries takes its lock on this dictionary object itself.
    /// </summary>
    public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PermissionCache.Entry>> EntryCache;
    public System.Collections.Generic.List<int> PendingIds;
    private SvServer server;
    private ServerBase serverBase;
    private int serverId;
    /// <summary>
    /// Backing lists of Users, Channels, Rooms and Permissions. They are created once and reloaded
    /// in place, so a reference handed out earlier shows the reloaded contents.
    /// </summary>
    private System.Collections.Generic.List<D> kf;
    private System.Collections.Generic.List<Channel2> kg;
    private System.Collections.Generic.List<VoiceGroup2> kh;
    private System.Collections.Generic.List<ChannelToken> ki;

    public System.Collections.Generic.List<D> Users {
        get {
            // The flag is cleared only after ReloadUsers returns, so a reload that throws leaves
            // it set and the next read tries again; the other three properties work the same way.
            if (this.usersStale) {
                this.ReloadUsers();
                this.usersStale = false;
            }
            return this.kf;
        }
    }

    public System.Collections.Generic.List<Channel2> Channels {
        get {
            if (this.channelsStale) {
                this.ReloadChannels();
                this.channelsStale = false;
            }
            return this.kg;
        }
    }

    public System.Collections.Generic.List<VoiceGroup2> Rooms {
        get {
            if (this.roomsStale) {
                this.ReloadRooms();
                this.roomsStale = false;
            }
            return this.kh;
        }
    }

    public System.Collections.Generic.List<ChannelToken> Permissions {
        get {
            if (this.permissionsStale) {
                this.ReloadPermissions();
                this.permissionsStale = false;
            }
            return this.ki;
        }
    }
    
    /// Constructor
    public DataCache(SvServer server, ServerBase serverBase) {
        this.kf = new System.Collections.Generic.List<D>();
        this.kg = new System.Collections.Generic.List<Channel2>();
        this.kh = new System.Collections.Generic.List<VoiceGroup2>();
        this.ki = new System.Collections.Generic.List<ChannelToken>();
        this.EntryCache = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PermissionCache.Entry>>();
        this.PendingIds = new System.Collections.Generic.List<int>();
        this.server = server;
        this.serverBase = serverBase;
        // Read once; every reload fetches only entries for this server id.
        this.serverId = this.serverBase.GetId();
        this.server.GetLog().Log(this.serverId, "   - Building data cache...");
        // All four lists are loaded eagerly here, so a database error propagates out of the
        // constructor.
        this.ReloadUsers();
        this.ReloadChannels();
        this.ReloadRooms();
        this.ReloadPermissions();
    }
    
    public void ClearEntries() {
        lock (this.EntryCache) {
            this.EntryCache.Clear();
        }
    }
    
    public void ReloadUsers() {
        DbConn db = this.server.GetDatabase();
        // Clearing, refilling and BuildSql/BuildXml all happen under a lock on the list object, so
        // other code locking kf waits for a complete reload.
        lock (this.kf) {
            this.kf.Clear();
            this.kf.AddRange(D.bdy(db, this.serverId));
            foreach (D user in this.kf) {
                user.BuildSql();
                user.BuildXml();
            }
        }
    }
    
    public void ReloadChannels() {
        DbConn db = this.server.GetDatabase();
        lock (this.kg) {
            this.kg.Clear();
            this.kg.AddRange(Channel2.bdo(db, this.serverId));
            foreach (Channel2 channel in this.kg) {
                channel.BuildSql();
                channel.BuildXml();
            }
        }
    }
    
    public void ReloadRooms() {
        DbConn db = this.server.GetDatabase();
        lock (this.kh) {
            this.kh.Clear();
            this.kh.AddRange(VoiceGroup2.bek(db, this.serverId));
            foreach (VoiceGroup2 room in this.kh) {
                room.BuildSql();
                room.BuildXml();
            }
        }
    }
    
    public void ReloadPermissions() {
        DbConn db = this.server.GetDatabase();
        // mz is called with the same database and server id before the lock is taken and before
        // the list is fetched.
        ChannelToken.mz(db, this.serverId);
        lock (this.ki) {
            this.ki.Clear();
            this.ki.AddRange(ChannelToken.bdr(db, this.serverId));
            foreach (ChannelToken permission in this.ki) {
                permission.BuildSql();
                permission.BuildXml();
            }
        }
    }
    
    public void MarkChannelsStale() {
        this.channelsStale = true;
    }
    
    /// <summary>
    /// The argument is ignored here and in every Invalidate overload below: any change marks the
    /// whole list stale for a full reload.
    /// </summary>
    public void InvalidateUser(D user) {
        this.usersStale = true;
    }
    
    public void InvalidateUser2(D user) {
        this.usersStale = true;
    }
    
    public void InvalidateUser(int userId) {
        this.usersStale = true;
    }
    
    public void InvalidateChannel(Channel2 channel) {
        this.channelsStale = true;
    }
    
    public void InvalidateChannel2(Channel2 channel) {
        this.channelsStale = true;
    }
    
    public void InvalidateChannel(int channelId) {
        this.channelsStale = true;
    }
    
    public void InvalidateRoom(VoiceGroup2 room) {
        this.roomsStale = true;
    }
    
    public void InvalidateRoom2(VoiceGroup2 room) {
        this.roomsStale = true;
    }
    
    public void InvalidateRoom(int roomId) {
        this.roomsStale = true;
    }
    
    public void InvalidatePermission(ChannelToken permission) {
        this.permissionsStale = true;
    }
    
    public void InvalidatePermission(string name, int id) {
        this.permissionsStale = true;
    }
}
}
