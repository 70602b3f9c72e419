/*
 * Wraps one TCP client connection. An asynchronous receive loop feeds bytes into a package
 * processor, and each complete package is decoded with the AES cipher when encryption is on.
 * ProcessPackage then hands MESSAGE text to the parser and BINARY audio frames to the current
 * channel, a virtual channel or a subscription. Outgoing text is wrapped into a MESSAGE package,
 * optionally encoded and queued with BeginSend, while m_pendingSends counts unfinished sends so
 * Shutdown can let them drain. Any send failure sets m_failed, after which further sends are
 * dropped. Loading user data also rebuilds the permission cache, either from the database or from
 * entries shared through the client server's context.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Text;

using Quaravel.Tools;
using Quaravel.Database;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;

namespace ServerCore
{
  public sealed partial class ClientConnection2
  {
    /// <summary>
    /// ToApiClient sends the status as its Int32 value, so the member order is part of what clients
    /// see: Disconnected is 0 and Idle is 7.
    /// </summary>
    public enum ClientStatus { Disconnected, Connecting, Connected, Authenticated, Away, Recording, Busy, Idle }

    /**
     * Buffersize for reading.
     */
    private const int ReadBufferSize = 1024;

    public enum SendMode { Normal, Urgent, Batched, Immediate }

    /**
     * Packageprocessor.
     */
    private PackageProcessor m_package_processor;
    
    // Client status
    private ClientStatus m_Status;
    
    /**
     * Connection timestamp.
     */
    private DateTime m_last_stamp;
    
    /**
     * Connection.
     */
    private System.Net.Sockets.Socket m_Socket;
    
    /// <summary>
    /// Owning client server, used here for UDP audio sends, server data such as ids and lobbies,
    /// the shared DataCache context, broadcasts and DisconnectClient.
    /// </summary>
    private ClientServer m_ClientAccess;
    
    /**
     * Reference to server
     */
    private SvServer    m_server;
    
    /**
     * Relay subscribers.
     */
    private List<R>    m_client_rows;
    
    /// <summary>
    /// Replaced by a new PermissionCache on every UpdateChannelAccess call, and null before the
    /// first one.
    /// </summary>
    private PermissionCache m_access;
    
    /**
     * Client Access.
     */
    private Mutex m_mtx_access;
    
    /**
     * Read buffer.
     */
    private Byte[] m_receive_buffer;
    
    /**
     * Parser.
     */
    private Parser m_parser_;
    
    /**
     * Callback for async recv.
     */
    private AsyncCallback   m_receive_callback;
    
    /**
     * Callback for async send.
     */
    private AsyncCallback   m_send_callback;
    
    
    /// <summary>
    /// Non-negative random value from GenerateSessionId, which also sends it to the client through
    /// CommandBuilder.SessionId.
    /// </summary>
    private int m_challenge;
    
    /// <summary>
    /// UDP target for SendPackage. SetRemoteEndPoint sets it and m_udpEndpointLong together, and
    /// while it is null, non-relay packages are not sent.
    /// </summary>
    private IPEndPoint m_udpEndpoint;
    private long m_udpEndpointLong;
    /// <summary>
    /// Environment.TickCount values in milliseconds. The first is refreshed by MarkReceived on
    /// every incoming package and the second by MarkSent on every queued send; CheckTimeout and
    /// IsIdleWithin measure from them.
    /// </summary>
    private long m_time_click_last;
    private long m_time_access_last;
    private bool m_guestOverride;
    
    /// <summary>
    /// Null until gu() creates it; each gu() call replaces it with an empty list.
    /// </summary>
    private List<PendingTransfer> m_pendingTransfers;
    /// <summary>
    /// Guarded by locking the list itself; AddPendingId keeps its entries unique.
    /// </summary>
    private List<Int32> m_blocking;
    /// <summary>
    /// Chooses the path in SendPackage: false sends over UDP, true sends through the TCP socket.
    /// </summary>
    private bool m_relayOnly;
    /// <summary>
    /// Set by SendRaw on the first send error and never cleared in this class. While it is true,
    /// SendRaw, SendNow and SendNowWithMode return at once, and GetErrorMessage reports it together
    /// with m_failedReason.
    /// </summary>
    private bool m_failed;
    private string m_failedReason;
    
    /// <summary>
    /// m_aes is only used while m_useAes is true, because every encode and decode goes through
    /// GetActiveCipher.
    /// </summary>
    private NativeAES m_aes;
    private bool m_useAes;
    private ResponseWriter m_pendingState;
    
    /// <summary>
    /// m_packagesCount feeds run numbers without a lock. The sent and received counters are guarded
    /// by m_syncBlock and reset by the Drain methods.
    /// </summary>
    private int m_packagesCount;
    private int m_packagesSent;
    private int m_packagesReceived;
    private object m_syncBlock;
    
    /// <summary>
    /// FetchUserData copies these flags as a decimal string into the user data, so they must be set
    /// before it runs.
    /// </summary>
    private int m_flags;
    /// <summary>
    /// Makes SendDisconnectOnce broadcast at most once per connection.
    /// </summary>
    private bool m_disconnectSent;
    /// <summary>
    /// Raised before each BeginSend and lowered once per OnDataSent call; Shutdown polls it before
    /// closing the socket.
    /// </summary>
    private int m_pendingSends;

    /// <summary>
    /// m_user_data stays null until FetchUserData runs; m_subscriptions is guarded by locking the
    /// list itself.
    /// </summary>
    private D m_user_data;
    private ChannelLink m_channel;
    private List<ClientState> m_subscriptions;
    
    public class PendingTransfer
    {
      public int Id;
      public int Offset;
      public int Size;
    }
    
    /// <summary>
    /// Returns the counter and then increments it, so successive calls give 0, 1, 2 and so on.
    /// ProcessPackage takes one number per BINARY package and stamps it on the package before every
    /// destination receives it.
    /// </summary>
    public int getReplicationRunNumber()
    {
      return m_packagesCount++;
    }
    
    /// <summary>
    /// An id that is already present is ignored, so a single RemovePendingId call always clears it.
    /// </summary>
    public void AddPendingId(int number)
    {
      lock (m_blocking)
      {
        if (m_blocking.Contains(number))
          return;
        m_blocking.Add(number);
      }
    }
    
    /// <summary>
    /// Returns true only when the id was present and removed; an exception is logged and reported
    /// as false.
    /// </summary>
    public bool RemovePendingId(int number)
    {
      lock (m_blocking)
      {
        try
        {
          if (m_blocking.Contains(number))
          {
            m_blocking.Remove(number);
            return true;
          }
        }
        catch
        {
          SvServer.LogException(null);
        }
      }
      return false;
    }
    
    public bool HasPendingId(int number)
    {
      lock (m_blocking)
      {
        return m_blocking.Contains(number);
      }
    }
    
    public int getChallenge()
    {
      return m_challenge;
    }
    
    public void isUserBlocked()
    {
      HasPendingId(CommandBuilder.SESSION_ID(m_challenge));
    }
    
    public void SetRelayOnly(bool m_value)
    {
      m_relayOnly = m_value;
    }
    
    /// <summary>
    /// Resets the package's encrypted state and encodes it with the active cipher, if there is one.
    /// It is then sent over UDP to m_udpEndpoint when not relay-only, or over the TCP socket
    /// through SendRaw when relay-only. In the non-relay case without a UDP endpoint, the package
    /// is not sent at all.
    /// </summary>
    public void SendPackage(ulong package)
    {
      NPackage.package_clearEncrypted(package);
      NativeAES m_cipher = GetActiveCipher();
      if (m_cipher != null)
        m_cipher.encode(package);

      if (!m_relayOnly)
      {
        if (m_udpEndpoint != null)
        {
          this.MarkSent();
          lock (m_udpEndpoint)
          {
            this.CountIncoming();
            m_ClientAccess.SendAudio(package, m_udpEndpoint);
          }
        }
      }
      else
      {
        BeginBatch();
        SendRaw(package, SendMode.Urgent);
        EndBatch();
      }
    }
    
    public void gu()
    {
      m_pendingTransfers = new List<PendingTransfer>();
    }
    
    public List<PendingTransfer> GetPendingTransfers()
    {
      return m_pendingTransfers;
    }
    
    public ChannelLink GetCurrentChannel()
    {
      return m_channel;
    }
    
    public void gx()
    {
      m_channel = null;
    }
    
    /// <summary>
    /// Calls app(this) on the previous channel before switching, then AddSink(this) on the new one;
    /// a null argument leaves m_channel null. Always returns true.
    /// </summary>
    public bool gu(ChannelLink channel)
    {
      if (m_channel != null)
        m_channel.app(this);
      m_channel = channel;
      if (channel != null)
        channel.AddSink(this);
      return true;
    }
    
    /// <summary>
    /// A null channel always succeeds and leaves the current channel without any password check. A
    /// wrong password returns false and keeps the current channel unchanged.
    /// </summary>
    public bool JoinChannel(ChannelLink channel, string password)
    {
      if (channel == null)
      {
        gu((ChannelLink)null);
      }
      else
      {
        if (!channel.CheckPassword(password))
          return false;
        gu(channel);
      }
      return true;
    }

    /// <summary>
    /// The tick stamps start at construction, so CheckTimeout measures from here until the first
    /// package arrives. m_aes is created but stays unused until SetEncryptionEnabled(true). Nothing
    /// is read until WaitForData starts the receive loop, which GenerateSessionId does.
    /// </summary>
    public ClientConnection2( Socket m_Socket, ClientServer m_clientAccess, SvServer m_server)
    {
      this.m_last_stamp = DateTime.Now;
      
      this.m_subscriptions = new List<ClientState>();
      this.m_client_rows = new List<R>();
      this.m_mtx_access = new Mutex();
      this.m_Socket = m_Socket;
      this.m_receive_buffer = new Byte[4096];
      this.m_blocking = new List<Int32>();
      this.m_time_click_last = Environment.TickCount;
      this.m_time_access_last = Environment.TickCount;
      this.m_package_processor = new PackageProcessor();
      this.m_failedReason = "";

      this.m_aes = new NativeAES();
      this.m_pendingState = new ResponseWriter();
      
      this.m_ClientAccess = m_clientAccess;
      this.m_server = m_server;
      this.m_parser_ = new Parser(m_clientAccess, this, m_server);
      this.m_syncBlock = new object();
    }
    
    public void SetFlags(int flags)
    {
      m_flags = flags;
    }
    
    public int GetFlags()
    {
      return m_flags;
    }
    
    public NativeAES GetAesCipher()
    {
      return m_aes;
    }
    
    public NativeAES GetActiveCipher()
    {
      if (m_useAes)
        return m_aes;
      return null;
    }
    
    public void SetEncryptionEnabled(bool m_value)
    {
      m_useAes = m_value;
    }
    
    /**
    * Shutdown client
    */
    public void Shutdown()
    {
      // Detaches from the channel and from every subscription before closing the socket. The two
      // stages have separate catches, so a failure while detaching still lets the socket close.
      try
      {
        // Remove from channel
        if (m_channel != null)
        {
          m_channel.app(this);
          m_channel = null;
        }

        // app is called on each state while the list lock is held, and the list is then emptied so
        // later lookups by id find nothing.
        lock (m_subscriptions)
        {
          foreach (ClientState m_row in m_subscriptions)
          {
            m_row.app(this);
          }
          m_subscriptions.Clear();
        }
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
      }
      
      try
      {
        // The receive callback may run a second Shutdown meanwhile and clear m_Socket.
        Socket socket = m_Socket;
        // The wait below is bounded at 100 rounds of 10 ms, about one second; after that the
        // socket is closed even if sends are still pending.
        if (socket != null)
        {
          // Mono sends BeginSend's frames later: let the last ones (a refusal, the disconnect) go out first.
          for (int i = 0; i < 100 && m_pendingSends > 0; i++)
            Thread.Sleep(10);
          socket.Shutdown(SocketShutdown.Receive);
          socket.Close();
        }
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
      }
      // Cleared even when closing threw, so later SendRaw calls mark the connection failed and
      // OnDataReceived disconnects.
      m_Socket = null;
    }

    public ResponseWriter GetPendingState()
    {
      return m_pendingState;
    }

    public void SetAesCipher(NativeAES m_aes_o)
    {
      m_aes = m_aes_o;
    }

    /// <summary>
    /// True whenever a cipher object exists, which the constructor ensures. It says nothing about
    /// whether encryption is enabled; GetActiveCipher decides that.
    /// </summary>
    public bool HasAesCipher()
    {
      return (m_aes != null);
    }

    public int GetServerId()
    {
      if (m_ClientAccess != null)
        return m_ClientAccess.GetData().pg;
      return 0;
    }

    public void SetGuestOverride(bool m_value)
    {
      m_guestOverride = m_value;
    }

    public bool IsGuestOverride()
    {
      return m_guestOverride;
    }
    
    /// <summary>
    /// The reason is written only when the caller passes a non-null string such as "", so passing
    /// null asks for the flag alone.
    /// </summary>
    public bool GetErrorMessage(ref string m_errormessage)
    {
      if (m_errormessage != null)
        m_errormessage = m_failedReason;
      return m_failed;
    }

    /// <summary>
    /// Four random bytes become an Int32, and the mask clears the sign bit so the id is never
    /// negative: bytes reading as -1 (0xFFFFFFFF) give 0x7FFFFFFF, which is 2147483647. The id is
    /// sent before WaitForData starts the receive loop, so it goes out ahead of any processing of
    /// client data.
    /// </summary>
    public void GenerateSessionId()
    {
      byte[] m_bytes = new byte[4];
      using (RandomNumberGenerator m_rand = RandomNumberGenerator.Create())
      {
        m_rand.GetBytes(m_bytes);
      }
      m_challenge = BitConverter.ToInt32(m_bytes, 0) & Int32.MaxValue;
      SendNow(CommandBuilder.SessionId(m_challenge));
      this.WaitForData();
    }

    public void SetClientStatus(ClientStatus statu)
    {
      this.m_Status = statu;
    }

    public ClientStatus GetClientStatus()
    {
      return m_Status;
    }

    /// <summary>
    /// Saves the new name through j() and then invalidates the context's cached user entry. Any
    /// exception, including one from m_user_data still being null before FetchUserData, is logged
    /// and not rethrown.
    /// </summary>
    public void SetClientName(string name)
    {
      try
      {
        m_user_data.qt = name;
        m_user_data.j();
        m_ClientAccess.GetContext().InvalidateUser2(m_user_data);
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentException(this, "Client::setName() : " + e.Message);
      }
    }

    /// <summary>
    /// Unlike SetClientName, this does not invalidate the context's cached user entry.
    /// </summary>
    public void SetAwayMessage(string message)
    {
      try
      {
        m_user_data.StatusText = message;
        m_user_data.j();
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentException(this, "Client::setAwayMessage() : " + e.Message);
      }
    }

    /// <summary>
    /// Only sets the field and does not call j(), unlike the name and away setters.
    /// </summary>
    public void SetRecording(bool recording)
    {
      try
      {
        m_user_data.recording = recording;
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentException(this, "Client::setRecording() : " + e.Message);
      }
    }

    /// <summary>
    /// m_last_stamp is set only in the constructor, so this is the time the connection object was
    /// created.
    /// </summary>
    public DateTime GetConnectedAt()
    {
      return m_last_stamp;
    }

    /// <summary>
    /// Rebuilds m_access. When offline is false and the context's EntryCache already holds entries
    /// for m_user_data.qm, those entries are reused without querying the database. Otherwise
    /// permissions come from the database: a client flagged qs gets the ps lobby's role
    /// permissions, and any other client gets the pt lobby's plus those of every role assigned on
    /// this server. The qr flag makes the cache unrestricted. The result is sent to the server and
    /// written back to EntryCache and PendingIds for the next call.
    /// </summary>
    public void UpdateChannelAccess(bool offline)
    {
      DbConn sqlconn = m_server.GetDatabase();
      int serverId = m_ClientAccess.GetData().pg;

      m_access = new PermissionCache(this);
      DataCache m_cache = m_ClientAccess.GetContext();
      
      // Dropping the cached entry forces the database rebuild below, which then stores fresh
      // entries; exceptions here are ignored.
      if (offline)
      {
        try
        {
          lock (m_cache.EntryCache)
          {
            m_cache.EntryCache.Remove(m_user_data.qm);
          }
        }
        catch
        {
        }
      }
      else
      {
        bool m_setListeners = false;
        
        lock (m_cache.EntryCache)
        {
          if (m_cache.EntryCache.ContainsKey(m_user_data.qm))
          {
            m_access.SetEntries(m_cache.EntryCache[m_user_data.qm]);
            m_setListeners = true;
          }
        }
        
        // On the cache path, the unrestricted state comes from PendingIds membership, which the
        // end of this method keeps in step.
        lock (m_cache.PendingIds)
        {
          if (m_cache.PendingIds.Contains(m_user_data.qm))
          {
            m_access.SetUnrestricted(true);
          }
          else
          {
            m_access.SetUnrestricted(false);
          }
        }
        
        // On a cache hit the method returns here, so neither the database nor the caches are
        // touched.
        if (m_setListeners)
        {
          m_access.SendToServer(m_server);
          return;
        }
      }
      
      if (m_user_data.qs)
      {
        int anonLobby = m_ClientAccess.GetData().ps;
        
        if (anonLobby != 0)
        {
          try
          {
            List<RolePermission> cl_set = RolePermission.pc(sqlconn, anonLobby);
            
            foreach (RolePermission m_cl_set in cl_set)
            {
              PermissionDefinition m_definition = PermissionRegistry.GetById(m_cl_set.oz);
              
              if (m_definition != null)
              {
                // Lobby permissions are recorded with 0 as the second argument, whereas role
                // permissions below pass the role's os value.
                m_access.Record(m_definition, 0, m_cl_set.pa, m_cl_set.pb);
              }
            }
          }
          catch
          {
            SvServer.LogException(null);
          }
        }
      }
      else
      {
        int lobby = m_ClientAccess.GetData().pt;
        
        if (lobby != 0)
        {
          // A failure while reading the lobby permissions is logged, and the user's roles are
          // still loaded below.
          try
          {
            List<RolePermission> cl_set = RolePermission.pc(sqlconn, lobby);
            
            foreach (RolePermission m_cl_set in cl_set)
            {
              PermissionDefinition m_definition = PermissionRegistry.GetById(m_cl_set.oz);
              
              if (m_definition != null)
              {
                m_access.Record(m_definition, 0, m_cl_set.pa, m_cl_set.pb);
              }
            }
          }
          catch
          {
            SvServer.LogException(null);
          }
        }
        
        // This query and the role loop are outside any try, so a database error here leaves the
        // method; FetchUserData catches it.
        List<Role> m_values = RoleAssignmentStore.rt(sqlconn, m_user_data.qm, serverId);
        
        foreach (Role m_value1 in m_values)
        {
          List<RolePermission> m_cl_set = RolePermission.pc(sqlconn, m_value1.oo);
          
          foreach (RolePermission m_cl_set1 in m_cl_set)
          {
            PermissionDefinition m_definition = PermissionRegistry.GetById(m_cl_set1.oz);
            
            if (m_definition != null)
            {
              m_access.Record(m_definition, m_value1.os, m_cl_set1.pa, m_cl_set1.pb);
            }
          }
        }
        
        // qr is applied after recording, so it marks the cache unrestricted on top of the recorded
        // permissions.
        if (m_user_data.qr)
        {
          m_access.SetUnrestricted(true);
        }
      }

      m_access.SendToServer(m_server);

      lock (m_cache.EntryCache)
      {
        try
        {
          // Any exception from Add, such as for a key already present, is swallowed and leaves the
          // existing cache entry in place.
          m_cache.EntryCache.Add(m_user_data.qm, m_access.GetEntries());
        }
        catch
        {
        }
      }

      // Adds or removes the id so that PendingIds mirrors IsUnrestricted, which is what the
      // cache-hit path above reads back.
      lock (m_cache.PendingIds)
      {
        if (m_access.IsUnrestricted())
        {
          if (!m_cache.PendingIds.Contains(m_user_data.qm))
            m_cache.PendingIds.Add(m_user_data.qm);
        }
        else if (m_cache.PendingIds.Contains(m_user_data.qm))
        {
          m_cache.PendingIds.Remove(m_user_data.qm);
        }
      }
    }

    /// <summary>
    /// Loads user data for clientId and copies m_flags and the encryption state into it, so
    /// SetFlags and SetEncryptionEnabled must run first. It then saves through j() and builds
    /// permissions. Errors are logged, and m_user_data may already be replaced when a later step
    /// fails.
    /// </summary>
    public void FetchUserData(int clientId)
    {
      try
      {
        DbConn sqlconn = m_server.GetDatabase();
        m_user_data = new D(sqlconn, clientId);
        m_user_data.flags = m_flags.ToString();
        m_user_data.encrypted = m_useAes;
        m_user_data.j();
        UpdateChannelAccess(false);
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentException(this, "Client::fetchUserData() : " + e.Message);
      }
    }

    public bool HasUserData()
    {
      if ( m_user_data == null )
        return false;
      return true;
    }

    public D GetUserData()
    {
      return m_user_data;
    }

    public D bcw()
    {
      return m_user_data;
    }

    public PermissionCache GetChannelAccess()
    {
      return m_access;
    }

    public PermissionCache bcx()
    {
      return m_access;
    }

    /// <summary>
    /// Formats qt followed by qn in parentheses, for example "name (account)" for qt "name" and qn
    /// "account". Returns "&lt;unknown&gt;" before user data is loaded.
    /// </summary>
    public string GetDisplayName()
    {
      if(m_user_data != null)
      {
        return m_user_data.qt + " (" + m_user_data.qn + ")";
      }

      return "<unknown>";
    }

    /// <summary>
    /// Returns null before user data is loaded. channelId is 0 both when the client is in no
    /// channel and when its link's apu() returns null.
    /// </summary>
    public Quaravel.API.Client ToApiClient()
    {
      if (m_user_data == null)
      {
        return null;
      }

      Quaravel.API.Client m_client = new Quaravel.API.Client();
      
      m_client.clientAccount = m_user_data.qn;
      m_client.clientId = m_user_data.qm;
      m_client.clientName = m_user_data.qt;
      m_client.status = (Int32) m_Status;
      m_client.anonymous = m_user_data.qs;
      m_client.admin = m_user_data.qr;

      ChannelLink m_chs = this.GetCurrentChannel();
      
      if (m_chs == null)
      {
        m_client.channelId = 0;
      }
      else
      {
        Channel2 m_ch = m_chs.apu();
        
        if (m_ch == null)
        {
          m_client.channelId = 0;
        }
        else
        {
          m_client.channelId = m_ch.ll;
        }
      }
      
      return m_client;
    }

    public string GetRemoteIp()
    {
        if(m_Socket == null)
        {
            return "";
        }

        string m_con = m_Socket.RemoteEndPoint.ToString();
        string[] m_split = m_con.Split(new Char[]{':'});

        return m_split[0];
    }

    /// Exclusive locks ///

    public void CountOutgoing()
    {
      // All four counter methods lock m_syncBlock, so a drain cannot lose an increment made at the
      // same moment.
      lock (m_syncBlock)
      {
        m_packagesSent++;
      }
    }
    
    public void CountIncoming()
    {
      lock (m_syncBlock)
      {
        m_packagesReceived++;
      }
    }
    
    /// <summary>
    /// Returns the count since the previous drain and resets it: five sends followed by a drain
    /// return 5, and an immediate second drain returns 0.
    /// </summary>
    public int DrainOutgoing()
    {
      lock (m_syncBlock)
      {
        int count = m_packagesSent;
        m_packagesSent = 0;
        return count;
      }
    }

    public int DrainIncoming()
    {
      lock (m_syncBlock)
      {
        int count = m_packagesReceived;
        m_packagesReceived = 0;
        return count;
      }
    }
    /// Exclusive locks ///

    public void SendPing()
    {
      m_server.GetLog().LogNoOp(m_user_data.qm, "Ping!");
      // Going through SendNowWithMode means a failed connection sends nothing, while a successful
      // send refreshes the send stamp through MarkSent.
      this.SendNowWithMode(CommandBuilder.PING(), SendMode.Normal);
    }
    
    public void MarkReceived()
    {
      m_time_click_last = Environment.TickCount;
    }
    
    public void MarkSent()
    {
      m_time_access_last = Environment.TickCount;
    }
    
    /// <summary>
    /// Tick differences are in milliseconds, so PingInterval is compared as seconds times 1000.
    /// With PingInterval 30 the limit is 30000 ms, and a ping goes out when either the last receive
    /// or the last send is older than that. The ping's own send resets the send stamp.
    /// </summary>
    public void CheckTimeout()
    {
      long m_totalSeconds = Environment.TickCount - m_time_click_last;
      long m_totalWarningSeconds = Environment.TickCount - m_time_access_last;
      int m_count = m_server.GetConfig().PingInterval;
      
      if (m_totalSeconds > 1000 * m_count || m_totalWarningSeconds > 1000 * m_count)
      {
        this.SendPing();
      }
    }
    
    /// <summary>
    /// Counts whole seconds since the last received package, truncated, so 60999 ms gives 60.
    /// Returns true while that count is at most PingKickInterval, and false once it is exceeded.
    /// </summary>
    public bool IsIdleWithin(out long m_totalSeconds)
    {
      m_totalSeconds = Environment.TickCount - m_time_click_last;
      m_totalSeconds = m_totalSeconds / 1000;
      if (m_totalSeconds > m_server.GetConfig().PingKickInterval) //seconds AFK
        return false;
      return true;
    }

    public IPEndPoint GetRemoteEndPoint()
    {
      return m_udpEndpoint;
    }
    
    public long GetRemoteAddressLong()
    {
      return m_udpEndpointLong;
    }
    
    public void SetRemoteEndPoint(IPEndPoint m_endpoint)
    {
      m_udpEndpoint = m_endpoint;
      m_udpEndpointLong = IpTools.endpointToLong(m_endpoint);
    }

    /// <summary>
    /// The callback is created once and reused. Each call queues one BeginReceive over the whole
    /// buffer, and OnDataReceived calls back here after processing, so the loop keeps one receive
    /// going at a time. An exception here is logged, and no further receive is queued.
    /// </summary>
    public void WaitForData()
    {
      try
      {
        if (m_Socket != null)
        {
          if (m_receive_callback == null)
            m_receive_callback = new AsyncCallback(OnDataReceived);
          
          m_Socket.BeginReceive(m_receive_buffer, 0, m_receive_buffer.Length, SocketFlags.None, m_receive_callback, null);
        }
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentException(this, "Client::waitForData() : " + e.Message);
      }
    }

    /// <summary>
    /// The package is freed in finally even if sending throws. This is possible because SendRaw
    /// copies the frame into a managed array before BeginSend. Encoding happens here, after the
    /// data and type are set.
    /// </summary>
    public void SendMessage(CommandBuilder m_p, SendMode m_wm)
    {
      ulong m_package = 0;
      try
      {
        m_package = m_package_processor.allocPackage(m_p.afu.Length);
        NPackage.package_setData(m_package, m_p.afu, (uint)m_p.afu.Length);
        NPackage.package_setType(m_package, (uint)Package.Type.MESSAGE);

        NativeAES m_cipher = GetActiveCipher();
        if (m_cipher != null)
        {
          m_cipher.encode(m_package);
        }
        
        SendRaw(m_package, m_wm);
      }
      finally
      {
        if (m_package != 0)
          m_package_processor.freePackage(m_package);
      }
    }

    /// <summary>
    /// A package value of 0 is ignored. The frame array is passed as the async state so OnDataSent
    /// can find the unsent tail. m_pendingSends is raised before BeginSend so Shutdown sees the
    /// send even if it completes at once.
    /// </summary>
    public void SendRaw(ulong p, SendMode m_wm)
    {
      if (this.m_failed)
      {
        return;
      }
      
      try
      {
        if (p != 0)
        {
          if (m_Socket == null)
          {
            m_failedReason = "Socket null";
            m_failed = true;
            return;
          }
          
          if (!m_Socket.Connected)
          {
            m_failedReason = "Socket not connected";
            m_failed = true;
            return;
          }
          
          if (m_Socket.Connected)
          {
            uint m_length = 0;
            byte[] m_frame = new byte[NPackage.package_getLength(p) + 3];
            NPackage.package_getFrame(p, m_frame, ref m_length);
            
            if (m_send_callback == null)
              m_send_callback = new AsyncCallback(OnDataSent);
            
            Interlocked.Increment(ref m_pendingSends);
            m_Socket.BeginSend(m_frame, 0, m_frame.Length, SocketFlags.None, m_send_callback, m_frame);
            this.MarkSent();
          }
        }
      }
      catch (ObjectDisposedException e)
      {
        SvServer.LogException(e);
        m_failedReason = "Object disposed";
        m_failed = true;
      }
      catch (Exception e)
      {
        SvServer.LogException(e);
        m_failedReason = "Exception: " + e.Message;
        m_failed = true;
      }
    }

    /// <summary>
    /// EndSend gives the number of bytes written. When that is fewer than the frame length, the
    /// tail is copied into a new array and queued again with its own count increment; a 100-byte
    /// frame with 60 sent is followed by a 40-byte send. The finally undoes only this call's
    /// increment, so the counter reaches zero only after the tail completes.
    /// </summary>
    private void OnDataSent(IAsyncResult iar)
    {
      try
      {
        try
        {
          if (iar != null && m_Socket != null)
          {
            byte[] m_frame = (byte[])iar.AsyncState;
            int m_sent = m_Socket.EndSend(iar);
            
            if (m_frame.Length > m_sent)
            {
              m_server.GetLog().LogComponentException(this, "send_callback() : Incomplete send " + m_sent + "/" + m_frame.Length);
              byte[] m_rest = new byte[m_frame.Length - m_sent];
              Buffer.BlockCopy(m_frame, m_sent, m_rest, 0, m_rest.Length);
              Interlocked.Increment(ref m_pendingSends);
              m_Socket.BeginSend(m_rest, 0, m_rest.Length, SocketFlags.None, new AsyncCallback(OnDataSent), m_rest);
            }
          }
        }
        catch (Exception e)
        {
          SvServer.LogException(e);
          m_server.GetLog().LogComponentException(this, "send_callback() : " + e.Message);
        }
      }
      catch
      {
      }
      finally
      {
        Interlocked.Decrement(ref m_pendingSends);
      }
    }

    /// <summary>
    /// Sends DISCONNECTED with this client's id to every other client, once. Before user data
    /// exists it does nothing and leaves the flag unset, so a later call can still send.
    /// </summary>
    public void SendDisconnectOnce()
    {
      if (m_user_data != null && !m_disconnectSent)
      {
        int m_id = m_user_data.qm;
        m_ClientAccess.BroadcastExcept(CommandBuilder.DISCONNECTED(m_id), m_id);
        m_disconnectSent = true;
      }
    }

    /// <summary>
    /// Unlike SendNow it does not test m_failed itself, but SendRaw still returns early once the
    /// flag is set.
    /// </summary>
    public void Send(CommandBuilder m_p)
    {
      SendMessage(m_p, SendMode.Batched);
    }

    public void SendNow(CommandBuilder m_p)
    {
      if (this.m_failed == true)
        return;

      BeginBatch();
      SendMessage(m_p, SendMode.Batched);
      EndBatch();
    }

    public void SendNowWithMode(CommandBuilder m_p, SendMode m_wm)
    {
      if (this.m_failed == true)
        return;

      BeginBatch();
      SendMessage(m_p, m_wm);
      EndBatch();
    }

    public void BeginBatch()
    {
    }

    public void EndBatch()
    {
    }

    public void ProcessPackage(ulong e)
    {
      // Every package refreshes the receive stamp first, whatever its type; types other than
      // MESSAGE and BINARY are then ignored.
      this.MarkReceived();
      switch ((Package.Type)NPackage.package_getType(e))
      {
        // Plain message //
        case Package.Type.MESSAGE:
        {
          string m_stringForm = NPackage.getMessage(e);
          
          if (m_stringForm == null)
            return;

          // Messages starting with these four prefixes, compared in lower case, are kept out of
          // the log entirely.
          bool loggingAllow = false;
          
          if (m_stringForm.ToLower().StartsWith("plugin_data"))
          {
            loggingAllow = true;
          }
          else if (m_stringForm.ToLower().StartsWith("ping_response"))
          {
            loggingAllow = true;
          }
          else if (m_stringForm.ToLower().StartsWith("udp_report"))
          {
            loggingAllow = true;
          }
          else if (m_stringForm.ToLower().StartsWith("measure"))
          {
            loggingAllow = true;
          }

          if (!loggingAllow)
          {
            // For login and anonlogin only the command name is logged, so the rest of those
            // messages never reaches the log; other text is logged with CommandBuilder.afs
            // removed.
            if (m_stringForm.ToLower().StartsWith("login"))
            {
              this.m_server.GetLog().LogComponent(this, "Message: LOGIN");
            }
            else if (m_stringForm.ToLower().StartsWith("anonlogin"))
            {
              this.m_server.GetLog().LogComponent(this, "Message: ANONLOGIN");
            }
            else
            {
              this.m_server.GetLog().LogComponent(this, "Message: " + m_stringForm.Replace(CommandBuilder.afs, ""));
            }
          }
          
          // Parser exceptions are logged and not rethrown, so one bad message does not stop the
          // packages that follow.
          try
          {
            m_parser_.Parse(m_stringForm);
          }
          catch (Exception e2)
          {
            SvServer.LogException(e2);
            this.m_server.GetLog().LogComponentException(this, "Client::processMessages() : " + e2.Message);
          }
          break;
        }
        // Voice //
        case Package.Type.BINARY:
        {
          // One run number serves every destination of this package. CHANNEL targets the current
          // channel only when IsVisibleTo(this) holds, VCHANNEL looks the id up among this
          // client's virtual channels, and VOICEGROUP looks it up among its subscriptions; unknown
          // types or missing targets are skipped. The same package is stamped with source and run
          // number and then passed to each target in turn.
          Int32 m_runNumber = getReplicationRunNumber();
          Int32 m_destCount = (Int32)NPackage.package_getAudioDestCount(e);

          for (Int32 k = 0; k < m_destCount; ++k)
          {
            AudioRelay m_logon = null;
            
            switch ((AudioPackage.DestType)NPackage.package_getAudioDestType(e, (uint)k))
            {
              case AudioPackage.DestType.CHANNEL:
                if (m_channel != null && m_channel.IsVisibleTo(this))
                {
                  m_logon = m_channel;
                }
                break;
              
              case AudioPackage.DestType.VCHANNEL:
                m_logon = GetChannelById((Int32) NPackage.package_getAudioDest(e, (uint)k));
                break;
              
              case AudioPackage.DestType.VOICEGROUP:
                m_logon = GetSubscriptionById((Int32) NPackage.package_getAudioDest(e, (uint)k));
                break;
            }

            if (m_logon != null)
            {
              NPackage.package_setAudioSource(e, (UInt32)m_user_data.qm);
              NPackage.package_setAudioRunNumber(e, (UInt32)m_runNumber);
              
              m_logon.OnFrameReceived(e, this);
            }
          }
          break;
        }
      }
    }

    /// <summary>
    /// A null socket, a zero-byte read, ObjectDisposedException or SocketException disconnects the
    /// client. Any other exception is logged and a new receive is queued. On success, the next
    /// receive is queued only after the bytes are processed, so packages are handled in order.
    /// </summary>
    public void OnDataReceived(IAsyncResult iar)
    {
      try
      {
        if ( m_Socket == null )
        {
          m_server.GetLog().LogComponentDebugException(this, "Client::onDataReceived() : Socket is NULL");
          m_ClientAccess.DisconnectClient(this);
          return;
        }

        int recieved = m_Socket.EndReceive(iar);

        if (recieved <= 0)
        {
          m_server.GetLog().LogComponent(this, "Socket has been closed");
          m_ClientAccess.DisconnectClient(this);
          return;
        }

        ProcessReceive(recieved);
        
        WaitForData();
      }
      catch (ObjectDisposedException e3)
      {
        SvServer.LogException(e3);
        m_server.GetLog().LogComponentDebugException(this, "Client::onDataReceived() : Socket has been closed");
        m_ClientAccess.DisconnectClient(this);
      }
      catch (System.Net.Sockets.SocketException e2)
      {
        SvServer.LogException(e2);
        m_server.GetLog().LogComponentDebugException(this, "Client::onDataReceived() : Socket Exception (" + e2.ErrorCode + ") : " + e2.Message);
        m_ClientAccess.DisconnectClient(this);
      }
      catch ( Exception e )
      {
        SvServer.LogException(e);
        m_server.GetLog().LogComponentDebugException(this, "Client::onDataReceived() : " + e.Message);
        WaitForData();
      }
    }

    /**
     * Process received bytes.
     */
    private void ProcessReceive( Int32 m_count_ )
    {
      // The processor takes the new bytes and yields complete packages one at a time until
      // nextPackage returns 0. Each package is freed in finally even if decoding or processing
      // throws; such an exception ends this batch and is logged.
      try
      {
        m_package_processor.incoming(m_receive_buffer, m_count_);
        while (true)
        {
          ulong package = 0;
          try
          {
            package = m_package_processor.nextPackage();
            if (package == 0)
              break;

            NativeAES m_cipher = GetActiveCipher();
            if (m_cipher != null)
            {
              m_cipher.decode(package);
            }
            
            ProcessPackage(package);
          }
          finally
          {
            if (package != 0)
              m_package_processor.freePackage(package);
          }
        }
      } catch ( Exception m_e ) {
        SvServer.LogException(m_e);
        m_server.GetLog().LogComponentDebugException(this, "Client::processIncomingBuffer() Error in package reader : " + m_e.Message);
      }
    }
    
    /**
     * Load the virtual channels of this client.
     */
    public void LoadChannels()
    {
      // Loads this user's virtual channels on this server and builds one R per row, with its
      // subscriptions from FileStore. A failure for one row is logged and the remaining rows are
      // still added. The subscription reads run while m_client_rows is locked. User data must be
      // loaded first, as GetUserData().qm is read without a check.
      int user_id = GetUserData().qm;
      int m_server_id = m_ClientAccess.GetData().pg;
      List<VirtualChannel> replication_entries = VirtualChannel.beh(m_server.GetDatabase(), m_server_id, user_id);

      lock (m_client_rows)
      {
        foreach (VirtualChannel reentry in replication_entries)
        {
          try
          {
            R m_cr = new R(this, m_server, m_ClientAccess, reentry.se, reentry.name);
            
            List<R.Subscription> m_filters = FileStore.GetMembersForVChannel(m_server.GetDatabase(), reentry.se);
            foreach (R.Subscription m_filter in m_filters)
            {
              m_cr.AddSubscription(m_filter);
            }

            m_client_rows.Add(m_cr);
          }
          catch
          {
            SvServer.LogException(null);
          }
        }
      }
    }

    /// <summary>
    /// Appends without checking for an existing entry with the same id.
    /// </summary>
    public void AddChannel(int m_id, string s)
    {
      lock (m_client_rows)
      {
        R m_cr = new R(this, m_server, m_ClientAccess, m_id, s);
        m_client_rows.Add(m_cr);
      }
    }

    /// <summary>
    /// Only the first match is removed. Returning right after Remove keeps the foreach from
    /// advancing over the changed list, which would throw.
    /// </summary>
    public void RemoveChannel(int m_id)
    {
      lock (m_client_rows)
      {
        foreach (R m_row in m_client_rows)
        {
          if (m_row.GetChannelId() == m_id)
          {
            m_client_rows.Remove(m_row);
            return;
          }
        }
      }
    }

    public void RenameChannel(int m_id, string label)
    {
      lock (m_client_rows)
      {
        foreach (R row in m_client_rows)
        {
          if (row.GetChannelId() == m_id)
          {
            row.SetLabel(label);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Linear search returning the first match, or null if there is none; ProcessPackage uses it
    /// for VCHANNEL destinations.
    /// </summary>
    public R GetChannelById(int num)
    {
      lock (m_client_rows)
      {
        foreach (R m_r in m_client_rows)
        {
          if (m_r.GetChannelId() == num)
          {
            return m_r;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate while other threads change the
    /// list.
    /// </summary>
    public List<ClientState> GetSubscriptions()
    {
      lock (m_subscriptions)
      {
        List<ClientState> m_elements = new List<ClientState>(m_subscriptions);
        return m_elements;
      }
    }

    /// <summary>
    /// AddSink is called on every call, even when the state is already in the list; the list itself
    /// stays free of duplicates.
    /// </summary>
    public void AddSubscription( ClientState m_ext) 
    {
      m_ext.AddSink(this);      
      
      lock (m_subscriptions)
      {
        if (!m_subscriptions.Contains(m_ext))
        {
          m_subscriptions.Add(m_ext);
        }
      }
    }

    public void RemoveSubscription(ClientState m_ext) 
    {
      m_ext.app(this);
      
      lock (m_subscriptions)
      {
        if (m_subscriptions.Contains(m_ext))
        {
          m_subscriptions.Remove(m_ext);
        }
      }
    }
    
    /// <summary>
    /// Removes the state from the list only, without calling app(this) on it as RemoveSubscription
    /// does.
    /// </summary>
    public void gv(ClientState m_ext)
    {
      lock (m_subscriptions)
      {
        if (m_subscriptions.Contains(m_ext))
        {
          m_subscriptions.Remove(m_ext);
        }
      }
    }

    /**
    * Returns the subscription with the given id, or null.
    */
    public ClientState GetSubscriptionById( Int32 extensionId ) 
    {
      lock (m_subscriptions)
      {
        foreach (ClientState m_ext in m_subscriptions)
        {
          if (m_ext.aqs().sv == extensionId)
          {
            return m_ext;
          }
        }
      }
      
      return null;
    }
  }
}
