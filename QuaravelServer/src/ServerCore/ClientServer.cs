/*
 * Runs one active server instance: it accepts TCP client connections, keeps them in a list, maps
 * UDP audio endpoints to clients, and holds the in-memory lists of channel links and voice groups.
 * Start goes through Ops.StartServer, which loads channels, roles, voice groups and plugins,
 * admits the initial socket, starts accepting and binds the UDP audio socket. Each accept callback
 * feeds OnClientConnect, audio datagrams flow through BeginReceive, OnDataReceived and
 * HandleAudioData, and DisconnectClient undoes a connection and re-arms accepting. The clients,
 * ann, voiceGroups and clientsByEndpoint collections are each guarded by a lock on the collection
 * object itself. The per-second tick drops dead, unauthenticated-too-long or ping-timed-out
 * clients and deletes channels that fail CanBeSeenByLevel.
 */
namespace ServerCore
{
    using Quaravel.Tools;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public sealed partial class ClientServer : ServerBase
    {
        /// <summary>
        /// Every accepted connection that passed the ban, redirect and capacity checks in
        /// OnClientConnect. The list object doubles as the lock used by every method that reads or
        /// changes it, so it must never be replaced after construction.
        /// </summary>
        public List<ClientConnection2> clients;
        /// <summary>
        /// Clients that have registered a UDP audio endpoint, keyed by IpTools.endpointToLong of
        /// that endpoint; entries are added in HandleAudioData and removed in DisconnectClient, and
        /// the dictionary is its own lock.
        /// </summary>
        private Dictionary<long, ClientConnection2> clientsByEndpoint;
        /// <summary>
        /// UDP socket for audio traffic, bound by BindAudio and closed and set to null by
        /// UnbindAudio; the receive and send callbacks test it for null to stop quietly after
        /// shutdown.
        /// </summary>
        private Socket audioSocket;
        /// <summary>
        /// True while a BeginAccept call is outstanding, so BeginAccept never posts a second
        /// accept; OnAcceptCompleted clears it.
        /// </summary>
        private bool accepting;
        /// <summary>
        /// Socket handed over at construction, which StartServer admits through OnClientConnect
        /// before it starts accepting others.
        /// </summary>
        private Socket initialSocket;
        /// <summary>
        /// Moment the client count was first seen at zero by CheckEmptyShutdown; together with
        /// isEmpty it measures how long the server has stood empty.
        /// </summary>
        private DateTime emptySince;
        /// <summary>
        /// Set by CheckEmptyShutdown when no clients are connected, so that emptySince is stamped
        /// only on the transition to empty and not on every call.
        /// </summary>
        private bool isEmpty;
        /// <summary>
        /// Cached OnDataReceived delegate, created on the first BeginReceive so later receives
        /// reuse one instance.
        /// </summary>
        private AsyncCallback receiveCallback;
        private SocketAsyncEventArgs receiveArgs;
        private Stack<SocketAsyncEventArgs> sendArgsPool;
        /// <summary>
        /// Cached OnAudioSent delegate, created on the first SendAudio call.
        /// </summary>
        private AsyncCallback sendCallback;
        /// <summary>
        /// Single 4096-byte buffer shared by every audio receive; it is safe to reuse only because
        /// the next receive is posted after HandleAudioData has consumed the previous datagram.
        /// </summary>
        private byte[] receiveBuffer;
        /// <summary>
        /// One package parser shared by all clients; HandleAudioData feeds it raw datagram bytes
        /// and pulls decoded package handles out of it.
        /// </summary>
        private PackageProcessor packageProcessor;
        /// <summary>
        /// Set by CheckEmptyShutdown before this instance is swapped for a PassiveServer;
        /// StopServer reads it to decide whether to queue unregistration.
        /// </summary>
        private bool replaced;
        /// <summary>
        /// Live ChannelLink objects for this server, filled by StartServer and emptied by
        /// StopServer; the list is its own lock.
        /// </summary>
        public List<ChannelLink> ann;
        /// <summary>
        /// Live ClientState objects built from Context.Rooms at startup; the list is its own lock.
        /// </summary>
        private List<ClientState> voiceGroups;

        /// <summary>
        /// Forwards to Broadcast, so the command reaches every client that has user data.
        /// </summary>
        public void aoc(CommandBuilder e)
        {
            Broadcast(e);
        }

        /// <summary>
        /// Forwards to GetChannelById and returns null when no channel matches.
        /// </summary>
        public ChannelLink aod(int e)
        {
            return GetChannelById(e);
        }

        /// <summary>
        /// Returns the live clients list, not a copy; this is the same object the class locks on,
        /// so a caller that enumerates it while connections come and go needs to hold that lock.
        /// </summary>
        public List<ClientConnection2> anm()
        {
            return this.clients;
        }

        /// <summary>
        /// Sends one command to every client for which HasUserData is true, so connections still in
        /// the handshake are skipped. The clients lock is held for the whole loop, so connects and
        /// disconnects on other threads wait until all sends finish.
        /// </summary>
        public void Broadcast(CommandBuilder e)
        {
            try
            {
                List<ClientConnection2> clients;
                // The list is captured into a local before locking so the Monitor.Exit in the
                // finally block releases exactly the object that was entered.
                Monitor.Enter(clients = this.clients);
                try
                {
                    foreach (ClientConnection2 client in this.clients)
                    {
                        // Each send has its own try so an exception from one client is logged and
                        // the loop continues with the rest; the outer catch only sees failures
                        // around the lock itself.
                        try
                        {
                            if (client.HasUserData())
                            {
                                client.SendNow(e);
                            }
                        }
                        catch (Exception exception)
                        {
                            Quaravel.Server.Library.SvServer.LogException(exception);
                            Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(clients);
                }
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception2.Message);
            }
        }

        /// <summary>
        /// Same as Broadcast but skips the client whose GetUserData().qm equals x; with x matching
        /// no client it behaves exactly like Broadcast.
        /// </summary>
        public void BroadcastExcept(CommandBuilder e, int x)
        {
            try
            {
                List<ClientConnection2> clients;
                Monitor.Enter(clients = this.clients);
                try
                {
                    foreach (ClientConnection2 client in this.clients)
                    {
                        try
                        {
                            // HasUserData is tested first because GetUserData is only read for
                            // clients that report user data.
                            if (client.HasUserData() && (client.GetUserData().qm != x))
                            {
                                client.SendNow(e);
                            }
                        }
                        catch (Exception exception)
                        {
                            Quaravel.Server.Library.SvServer.LogException(exception);
                            Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(clients);
                }
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception2.Message);
            }
        }

        /// <summary>
        /// Sends to clients with user data whose channel access reports true for key x; a client
        /// failing either test is skipped, and any exception from the access lookup is logged per
        /// client.
        /// </summary>
        public void BroadcastFiltered(CommandBuilder e, string x)
        {
            try
            {
                List<ClientConnection2> clients;
                Monitor.Enter(clients = this.clients);
                try
                {
                    foreach (ClientConnection2 client in this.clients)
                    {
                        try
                        {
                            if (client.GetChannelAccess().GetValue(x) && client.HasUserData())
                            {
                                client.SendNow(e);
                            }
                        }
                        catch (Exception exception)
                        {
                            Quaravel.Server.Library.SvServer.LogException(exception);
                            Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(clients);
                }
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                Server.GetLog().LogException(this.GetId(), "Server.broadcast() : " + exception2.Message);
            }
        }

        /// <summary>
        /// Sends to every client whose current channel's apu().ll equals e; clients with no current
        /// channel are skipped, and unlike Broadcast this does not require HasUserData.
        /// </summary>
        public void BroadcastChannel(int e, CommandBuilder x)
        {
            try
            {
                List<ClientConnection2> clients;
                Monitor.Enter(clients = this.clients);
                try
                {
                    foreach (ClientConnection2 client in this.clients)
                    {
                        try
                        {
                            ChannelLink r = client.GetCurrentChannel();
                            // The null check guards clients that are connected but not placed in
                            // any channel.
                            if ((r != null) && (r.apu().ll == e))
                            {
                                client.SendNow(x);
                            }
                        }
                        catch (Exception exception)
                        {
                            Quaravel.Server.Library.SvServer.LogException(exception);
                            Server.GetLog().LogException(this.GetId(), "Server.broadcastChannel() : " + exception.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(clients);
                }
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                Server.GetLog().LogException(this.GetId(), "Server.broadcastChannel() : " + exception2.Message);
            }
        }

        /// <summary>
        /// Combines BroadcastChannel and BroadcastFiltered: a client gets the command only if its
        /// current channel matches e and its channel access reports true for key y.
        /// </summary>
        public void BroadcastChannelFiltered(int e, CommandBuilder x, string y)
        {
            try
            {
                List<ClientConnection2> clients;
                Monitor.Enter(clients = this.clients);
                try
                {
                    foreach (ClientConnection2 client in this.clients)
                    {
                        try
                        {
                            ChannelLink r = client.GetCurrentChannel();
                            // The && chain stops at the first false test, so the access lookup
                            // only runs for clients already in channel e.
                            if ((r != null) && ((r.apu().ll == e) && client.GetChannelAccess().GetValue(y)))
                            {
                                client.SendNow(x);
                            }
                        }
                        catch (Exception exception)
                        {
                            Quaravel.Server.Library.SvServer.LogException(exception);
                            Server.GetLog().LogException(this.GetId(), "Server.broadcastChannel() : " + exception.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(clients);
                }
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                Server.GetLog().LogException(this.GetId(), "Server.broadcastChannel() : " + exception2.Message);
            }
        }

        /// <summary>
        /// Linear search of ann under its lock for the first link whose apu().ll equals e;
        /// returning from inside the try still runs the finally, so the lock is always released.
        /// </summary>
        public ChannelLink GetChannelById(int e)
        {
            List<ChannelLink> channels;
            Monitor.Enter(channels = this.ann);
            try
            {
                for (int i = 0; i < this.ann.Count; i++)
                {
                    ChannelLink r = this.ann[i];
                    if (e == r.apu().ll)
                    {
                        return r;
                    }
                }
            }
            finally
            {
                Monitor.Exit(channels);
            }
            return null;
        }

        /// <summary>
        /// Collects, under the ann lock, every link whose apu().lm equals e and returns them in a
        /// new list, so the caller may change ann while walking the result; an empty list means no
        /// match.
        /// </summary>
        public List<ChannelLink> bew(int e)
        {
            List<ChannelLink> list = new List<ChannelLink>();
            List<ChannelLink> channels;
            Monitor.Enter(channels = this.ann);
            try
            {
                for (int i = 0; i < this.ann.Count; i++)
                {
                    ChannelLink item = this.ann[i];
                    if (item.apu().lm == e)
                    {
                        list.Add(item);
                    }
                }
            }
            finally
            {
                Monitor.Exit(channels);
            }
            return list;
        }

        /// <summary>
        /// Linear search for the first link whose apu().lp equals e using string equality, which is
        /// ordinal and case-sensitive; returns null when none matches.
        /// </summary>
        public ChannelLink GetChannelByName(string e)
        {
            List<ChannelLink> channels;
            Monitor.Enter(channels = this.ann);
            try
            {
                for (int i = 0; i < this.ann.Count; i++)
                {
                    ChannelLink r = this.ann[i];
                    if (r.apu().lp == e)
                    {
                        return r;
                    }
                }
            }
            finally
            {
                Monitor.Exit(channels);
            }
            return null;
        }

        /// <summary>
        /// Appends under the ann lock without checking for duplicates, so adding the same link
        /// twice leaves two entries.
        /// </summary>
        public void AddChannel(ChannelLink e)
        {
            try
            {
                List<ChannelLink> channels;
                Monitor.Enter(channels = this.ann);
                try
                {
                    this.ann.Add(e);
                }
                finally
                {
                    Monitor.Exit(channels);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                Server.GetLog().LogException(this.GetId(), "Server.addChannel() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes a channel and everything hanging from it: first, recursively, every link whose
        /// apu().lm equals this channel's ll, then every voice group whose aqs().sw equals it, and
        /// finally the channel itself from the database, the clients' view and ann. For example,
        /// deleting channel 5 whose child 8 has lm 5 removes 8 completely before 5.
        /// </summary>
        public void DeleteChannel(ChannelLink e)
        {
            List<ChannelLink> list = new List<ChannelLink>();
            int ll = e.apu().ll;
            // A channel whose ll is 0 is left entirely untouched, with no database change,
            // broadcast or removal.
            if (ll != 0)
            {
                List<ChannelLink> channels;
                Monitor.Enter(channels = this.ann);
                try
                {
                    // Children are only gathered here; deleting them inside this foreach would
                    // remove entries from ann while it is being enumerated and throw.
                    foreach (ChannelLink r in this.ann)
                    {
                        Channel2 data = r.apu();
                        if (data.lm == ll)
                        {
                            list.Add(r);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(channels);
                }
                // The recursion runs after the lock is released, and each nested call removes its
                // own link from ann, so grandchildren are handled depth-first.
                foreach (ChannelLink r2 in list)
                {
                    this.DeleteChannel(r2);
                }
                list = null;
                List<ClientState> list2 = new List<ClientState>();
                List<ClientState> voiceGroups;
                Monitor.Enter(voiceGroups = this.voiceGroups);
                try
                {
                    // Voice groups are collected the same way and deleted after the lock is
                    // released, because DeleteVoiceGroup removes them from voiceGroups.
                    foreach (ClientState s in this.voiceGroups)
                    {
                        VoiceGroup2 g = s.aqs();
                        if (g.sw == ll)
                        {
                            list2.Add(s);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(voiceGroups);
                }
                // Each DeleteVoiceGroup call also removes the group's subscriptions, deletes it
                // from the database and broadcasts its removal.
                foreach (var s3 in list2)
                {
                    this.DeleteVoiceGroup(s3);
                }
                list2 = null;
                // PropagateUpdates runs before the database row is deleted and before the
                // ChannelDeleted broadcast; the link is taken out of ann only as the very last
                // step.
                e.PropagateUpdates();
                Channel2.Delete(Server.GetDatabase(), ll);
                this.Broadcast(CommandBuilder.ChannelDeleted(ll));
                this.RemoveChannel(e);
            }
        }

        /// <summary>
        /// Removes the link from ann under its lock without touching the database or notifying
        /// clients; a link not in the list is ignored by List.Remove.
        /// </summary>
        public void RemoveChannel(ChannelLink e)
        {
            try
            {
                List<ChannelLink> channels;
                Monitor.Enter(channels = this.ann);
                try
                {
                    this.ann.Remove(e);
                }
                finally
                {
                    Monitor.Exit(channels);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                Server.GetLog().LogException(this.GetId(), "Server.removeChannel() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes every channel whose CanBeSeenByLevel returns false; candidates are gathered
        /// under the lock and deleted afterwards because DeleteChannel changes ann.
        /// </summary>
        private void RemoveInvalidChannels()
        {
            List<ChannelLink> list = new List<ChannelLink>();
            List<ChannelLink> channels;
            Monitor.Enter(channels = this.ann);
            try
            {
                foreach (ChannelLink r in this.ann)
                {
                    if (!r.CanBeSeenByLevel())
                    {
                        list.Add(r);
                    }
                }
            }
            finally
            {
                Monitor.Exit(channels);
            }
            foreach (ChannelLink r2 in list)
            {
                this.DeleteChannel(r2);
                // PropagateUpdates is called again after DeleteChannel has already called it once
                // on the same link.
                r2.PropagateUpdates();
            }
        }

        /// <summary>
        /// Returns the number of entries in clients through Ops.CountClients; CheckEmptyShutdown,
        /// KickIdleClients and OnClientConnect all use it as the current connection count.
        /// </summary>
        public override int GetServerType()
        {
            return ClientServer.Ops.CountClients(this);
        }

        /// <summary>
        /// Counts connections that have no user data yet; BeginAccept compares this number with
        /// MaxPendingConnections.
        /// </summary>
        public int PendingCount()
        {
            int pending;
            List<ClientConnection2> clients;
            Monitor.Enter(clients = this.clients);
            try
            {
                int num = 0;
                foreach (ClientConnection2 client in this.clients)
                {
                    if (!client.HasUserData())
                    {
                        num++;
                    }
                }
                pending = num;
            }
            finally
            {
                Monitor.Exit(clients);
            }
            return pending;
        }

        /// <summary>
        /// Finds the first client with user data whose GetUserData().qm equals e; connections
        /// without user data can never match.
        /// </summary>
        public ClientConnection2 GetClientById(int e)
        {
            List<ClientConnection2> clients;
            Monitor.Enter(clients = this.clients);
            try
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    ClientConnection2 client = this.clients[i];
                    if (client.HasUserData() && (e == client.GetUserData().qm))
                    {
                        return client;
                    }
                }
            }
            finally
            {
                Monitor.Exit(clients);
            }
            return null;
        }

        /// <summary>
        /// Converts the endpoint to the same long key used when HandleAudioData registered it, so a
        /// lookup only succeeds for the exact address and port that sent the registration datagram.
        /// </summary>
        public ClientConnection2 GetClientByEndpoint(IPEndPoint e)
        {
            long key = IpTools.endpointToLong(e);
            Dictionary<long, ClientConnection2> clientsByEndpoint;
            Monitor.Enter(clientsByEndpoint = this.clientsByEndpoint);
            try
            {
                if (this.clientsByEndpoint.ContainsKey(key))
                {
                    return this.clientsByEndpoint[key];
                }
            }
            finally
            {
                Monitor.Exit(clientsByEndpoint);
            }
            return null;
        }

        /// <summary>
        /// Finds the client with user data whose getChallenge() equals e; HandleAudioData uses this
        /// to pair an unknown UDP sender with its TCP connection.
        /// </summary>
        public ClientConnection2 GetClientBySlot(int e)
        {
            List<ClientConnection2> clients;
            Monitor.Enter(clients = this.clients);
            try
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    ClientConnection2 client = this.clients[i];
                    if (client.HasUserData() && (client.getChallenge() == e))
                    {
                        return client;
                    }
                }
            }
            finally
            {
                Monitor.Exit(clients);
            }
            return null;
        }

        /// <summary>
        /// Finds the first client with user data whose GetUserData().qn compares equal to e by
        /// string.CompareTo, which is culture-sensitive rather than ordinal.
        /// </summary>
        public ClientConnection2 GetClientByName(string e)
        {
            List<ClientConnection2> clients;
            Monitor.Enter(clients = this.clients);
            try
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    try
                    {
                        ClientConnection2 client = this.clients[i];
                        // A per-client exception, for example a null qn making CompareTo fail, is
                        // logged and that client is skipped rather than ending the search.
                        if (client.HasUserData() && (client.GetUserData().qn.CompareTo(e) == 0))
                        {
                            return client;
                        }
                        continue;
                    }
                    catch (Exception exception)
                    {
                        Quaravel.Server.Library.SvServer.LogException(exception);
                        continue;
                    }
                }
            }
            finally
            {
                Monitor.Exit(clients);
            }
            return null;
        }

        /// <summary>
        /// Returns true if any client's GetUserData().qt equals e, checking every connection that
        /// has user data.
        /// </summary>
        public bool IsNameTaken(string e)
        {
            // An empty name is reported as taken, so it can never be accepted as free; a null e
            // would throw here before the lock is entered.
            if (e.Length == 0) return true;
            List<ClientConnection2> clients;
            Monitor.Enter(clients = this.clients);
            try
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    try
                    {
                        ClientConnection2 client = this.clients[i];
                        D d = client.GetUserData();
                        if ((d != null) && (d.qt == e))
                        {
                            return true;
                        }
                        continue;
                    }
                    catch
                    {
                        Quaravel.Server.Library.SvServer.LogException(null);
                        continue;
                    }
                }
            }
            finally
            {
                Monitor.Exit(clients);
            }
            return false;
        }

        /// <summary>
        /// Copies the list under the lock, then disconnects each copy outside it, because
        /// DisconnectClient removes the client from clients and would otherwise break the
        /// enumeration.
        /// </summary>
        public void DisconnectAll()
        {
            try
            {
                List<ClientConnection2> copy;
                List<ClientConnection2> z;
                Monitor.Enter(z = this.clients);
                try
                {
                    copy = new List<ClientConnection2>(this.clients);
                }
                finally
                {
                    Monitor.Exit(z);
                }
                foreach (var client in copy)
                    this.DisconnectClient(client);
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                Server.GetLog().LogException(this.GetId(), "Server.disconnectAllClients() : " + exception.Message);
            }
        }

        /// <summary>
        /// Builds a list of connections to drop and disconnects them after the scan, so the clients
        /// list is never changed while it is being walked.
        /// </summary>
        public void KickIdleClients()
        {
            // Nothing is checked while the server has no connections at all.
            if (this.GetServerType() != 0)
            {
                List<ClientConnection2> list = new List<ClientConnection2>();
                try
                {
                    // IdleKickTime is compared with whole elapsed seconds; with a value of 30, a
                    // connection that has been open 31 seconds without user data is dropped.
                    int num = Server.GetConfig().IdleKickTime;
                    List<ClientConnection2> clients;
                    Monitor.Enter(clients = this.clients);
                    List<ClientConnection2> list2;
                    try
                    {
                        // A snapshot is taken so the checks and their log calls run without
                        // holding the clients lock.
                        list2 = new List<ClientConnection2>(this.clients);
                    }
                    finally
                    {
                        Monitor.Exit(clients);
                    }
                    foreach (ClientConnection2 client in list2)
                    {
                        string text = "";
                        // A client reporting an error message is treated as dead and skips the
                        // remaining checks.
                        if (client.GetErrorMessage(ref text))
                        {
                            Server.GetLog().LogComponent(client, "Server::kickIdleConnections() : DEAD CLIENT! (" + text + ")");
                            list.Add(client);
                            continue;
                        }
                        DateTime t = client.GetConnectedAt();
                        // Only connections that never produced user data are subject to this login
                        // timeout; authenticated clients go to the ping check below instead.
                        if (!client.HasUserData() && ((DateTime.Now - t).TotalSeconds > num))
                        {
                            Server.GetLog().LogComponent(client, "Server::kickIdleConnections() : LOGIN IDLE TIMEOUT!");
                            list.Add(client);
                            continue;
                        }
                        if (client.HasUserData())
                        {
                            // CheckTimeout runs first so IsIdleWithin sees its updated state; a
                            // false result counts as a ping timeout.
                            client.CheckTimeout();
                            long ayear;
                            if (!client.IsIdleWithin(out ayear))
                            {
                                Server.GetLog().LogNoOp(client.GetUserData().qm, "PING TIMEOUT!!!!!!!!!!!!!!!!!!!!!!");
                                Server.GetLog().LogComponent(client, "Server::kickIdleConnections() : PING TIMEOUT!");
                                list.Add(client);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    Server.GetLog().LogException(this.GetId(), "Server::kickIdleConnections() : " + exception.Message);
                }
                // Each disconnect has its own try so one failing client does not stop the others
                // from being dropped.
                foreach (ClientConnection2 client2 in list)
                {
                    try
                    {
                        this.DisconnectClient(client2);
                    }
                    catch (Exception exception2)
                    {
                        Quaravel.Server.Library.SvServer.LogException(exception2);
                        Server.GetLog().LogException(this.GetId(), "Server::kickIdleConnections() : While disconnecting '" + client2.GetDisplayName() + "' : " + exception2.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down one connection and always removes it from the server's bookkeeping, even when
        /// sending or shutdown throws. Any connection slot freed here lets BeginAccept resume
        /// accepting.
        /// </summary>
        public void DisconnectClient(ClientConnection2 e)
        {
            try
            {
                // SendDisconnectOnce comes before the explicit Disconnect command; a failure in
                // SendNow is logged and the socket is still shut down.
                e.SendDisconnectOnce();
                try
                {
                    e.SendNow(CommandBuilder.Disconnect());
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                }
                e.Shutdown();
            }
            catch (Exception exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
            }
            finally
            {
                // Everything in this finally runs even if the socket calls above threw, so a
                // broken connection cannot stay listed.
                try
                {
                    // Other users are notified of the removal before the client leaves the lists.
                    this.NotifyUserRemoved(e);
                }
                catch
                {
                    Quaravel.Server.Library.SvServer.LogException(null);
                }
                lock (this.clients)
                {
                    this.clients.Remove(e);
                }
                Monitor.Enter(clientsByEndpoint);
                try
                {
                    // Dictionary.Remove on a key that was never added returns false without
                    // throwing, so clients that never sent UDP audio are handled the same way.
                    this.clientsByEndpoint.Remove(e.GetRemoteAddressLong());
                }
                finally
                {
                    Monitor.Exit(clientsByEndpoint);
                }
                // Re-arming here lets accepting resume when it was held back by the
                // MaxPendingConnections limit.
                BeginAccept();
            }
        }

        /// <summary>
        /// Only allocates the collections and stores the sockets; nothing is accepted, bound or
        /// loaded until Start runs Ops.StartServer.
        /// </summary>
        public ClientServer(Quaravel.Server.Library.SvServer server, LoginInfo settings, Socket listenSocket, Socket clientSocket, DataCache cache) : base(server, settings, false, cache)
        {
            this.clients = new List<ClientConnection2>();
            this.ann = new List<ChannelLink>();
            this.voiceGroups = new List<ClientState>();
            this.clientsByEndpoint = new Dictionary<long, ClientConnection2>();
            this.emptySince = DateTime.Now;
            this.sendArgsPool = new Stack<SocketAsyncEventArgs>();
            // 4096 bytes is the largest datagram one receive can read; anything longer is not
            // delivered whole.
            this.receiveBuffer = new byte[0x1000];
            this.ListenSocket = listenSocket;
            // Kept until StartServer passes it to OnClientConnect as the first connection.
            this.initialSocket = clientSocket;
            this.packageProcessor = new PackageProcessor();
        }

        /// <summary>
        /// Delegates to Ops.StartServer.
        /// </summary>
        public override void Start()
        {
            ClientServer.Ops.StartServer(this);
        }

        /// <summary>
        /// Delegates to Ops.StopServer.
        /// </summary>
        public override void Shutdown()
        {
            ClientServer.Ops.StopServer(this);
        }

        /// <summary>
        /// Delegates to Ops.ProcessSecond.
        /// </summary>
        public override void ProcessSecond()
        {
            ClientServer.Ops.ProcessSecond(this);
        }

        /// <summary>
        /// Tracks how long the server has had no clients and, after more than 600 seconds of
        /// continuous emptiness, closes the listener and hands the server's data to a new
        /// PassiveServer through RestoreServer.
        /// </summary>
        public void CheckEmptyShutdown()
        {
            int num = this.GetServerType();
            // emptySince is only stamped on the change from occupied to empty, so repeated calls
            // while empty keep the original start time.
            if ((num == 0) && !this.isEmpty)
            {
                this.isEmpty = true;
                this.emptySince = DateTime.Now;
            }
            else if (num > 0)
            {
                this.isEmpty = false;
            }
            // Elapsed seconds are truncated to an int; with emptySince 601 seconds ago, num2 is
            // 601 and the replacement runs.
            int num2 = (int) (DateTime.Now - this.emptySince).TotalSeconds;
            // A client connecting in between sets isEmpty to false, so the timer starts again from
            // the next empty moment.
            if (this.isEmpty && (num2 > 600))
            {
                this.CloseListener();
                // replaced is set before RestoreServer, so a StopServer run during the swap
                // already sees it.
                this.replaced = true;
                PassiveServer passiveServer = new PassiveServer(this.Server, this.GetData(), this.Context);
                this.Server.RestoreServer(passiveServer, this);
            }
        }

        /// <summary>
        /// Delegates to Ops.RunBaseTick.
        /// </summary>
        public override void ProcessMinute()
        {
            ClientServer.Ops.RunBaseTick(this);
        }

        /// <summary>
        /// Closes the TCP listener once; a second call finds ListenSocket null and does nothing.
        /// </summary>
        public void CloseListener()
        {
            if (this.ListenSocket != null)
            {
                Socket listenSocket;
                Monitor.Enter(listenSocket = this.ListenSocket);
                try
                {
                    Socket listenSocket2 = this.ListenSocket;
                    // ListenSocket is cleared before Close so BeginAccept and OnAcceptCompleted
                    // see null and stop; a pending accept then ends with an
                    // ObjectDisposedException that OnAcceptCompleted ignores.
                    this.ListenSocket = null;
                    listenSocket2.Close();
                }
                finally
                {
                    Monitor.Exit(listenSocket);
                }
            }
        }

        /// <summary>
        /// Posts at most one asynchronous accept, and only while fewer than MaxPendingConnections
        /// connections lack user data. With a limit of 5 and 5 pending, no accept is posted until
        /// one of them logs in or is disconnected.
        /// </summary>
        public void BeginAccept()
        {
            try
            {
                // After CloseListener the listener is null and accepting stops for good.
                if (this.ListenSocket == null) return;

                int num = this.Server.GetConfig().MaxPendingConnections;
                int num2 = this.PendingCount();
                this.Server.GetLog().Log(this.GetId(), "Pending: " + num2 + "/" + num + ". Accepting: " + this.accepting);
                // The accepting flag keeps two BeginAccept calls from both posting an accept.
                if ((num2 < num) && !this.accepting)
                {
                    this.Server.GetLog().Log(this.GetId(), "Accepting new connection");
                    Socket listenSocket;
                    Monitor.Enter(listenSocket = this.ListenSocket);
                    try
                    {
                        // accepting is set only after BeginAccept returned, so a throw leaves it
                        // false and a later call can retry.
                        this.ListenSocket.BeginAccept(new AsyncCallback(this.OnAcceptCompleted), null);
                        this.accepting = true;
                    }
                    finally
                    {
                        Monitor.Exit(listenSocket);
                    }
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::beginAccept() : " + exception.ToString());
            }
        }

        /// <summary>
        /// Binds a UDP socket on the configured address, or on all interfaces when iw does not
        /// parse as an IP address, using the same port number as GetPort, then starts the receive
        /// loop.
        /// </summary>
        private void BindAudio()
        {
            try
            {
                IPAddress address;
                // IPAddress.TryParse fails on null or malformed text, and then IPAddress.Any is
                // used.
                if (!IPAddress.TryParse(this.Server.GetConfig().iw, out address))
                {
                    address = IPAddress.Any;
                }
                this.audioSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                var point = new IPEndPoint(address, this.GetPort());
                this.audioSocket.Bind(point);
                // A bind failure is logged and audioSocket is left unbound.
                this.BeginReceive();
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::bindAudio() : " + exception.Message);
            }
        }

        /// <summary>
        /// Closes and clears the audio socket; if it was never created, the null dereference is
        /// caught and logged.
        /// </summary>
        private void UnbindAudio()
        {
            try
            {
                this.audioSocket.Close();
                this.audioSocket = null;
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::bindAudio() : " + exception.Message);
            }
        }

        /// <summary>
        /// Posts one asynchronous UDP receive into receiveBuffer; OnDataReceived posts the next
        /// one, so only one receive is outstanding at a time.
        /// </summary>
        public void BeginReceive()
        {
            try
            {
                if (this.audioSocket != null)
                {
                    // BeginReceiveFrom requires a ref endpoint; the actual sender is taken from
                    // EndReceiveFrom in OnDataReceived.
                    EndPoint point = new IPEndPoint(IPAddress.Any, 0);
                    if (this.receiveCallback == null)
                    {
                        this.receiveCallback = new AsyncCallback(this.OnDataReceived);
                    }
                    this.audioSocket.BeginReceiveFrom(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, ref point, this.receiveCallback, null);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::waitForData() : " + exception.Message);
            }
        }

        private void OnDataReceivedAsync(object e, SocketAsyncEventArgs x)
        {
            try
            {
                if (this.audioSocket == null) return;
                this.HandleAudioData(this.receiveBuffer, x.BytesTransferred, (IPEndPoint)x.RemoteEndPoint);
                this.BeginReceive();
            }
            catch (ObjectDisposedException exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceivedAsync() : Socket has been closed");
            }
            catch (SocketException exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceivedAsync() : Socket Exception (" + exception2.ErrorCode + ") : " + exception2.Message);
            }
            catch (Exception exception3)
            {
                Quaravel.Server.Library.SvServer.LogException(exception3);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceivedAsync() : " + exception3.Message);
                this.BeginReceive();
            }
        }

        /// <summary>
        /// Completes one UDP receive, passes the bytes and sender to HandleAudioData and posts the
        /// next receive. The loop ends when the socket is gone: a null audioSocket returns at once,
        /// and an ObjectDisposedException is logged without re-arming.
        /// </summary>
        public void OnDataReceived(IAsyncResult e)
        {
            try
            {
                if (this.audioSocket == null) return;
                EndPoint point = new IPEndPoint(IPAddress.Any, 0);
                // EndReceiveFrom returns the number of bytes copied into receiveBuffer and fills
                // point with the sender.
                int num = this.audioSocket.EndReceiveFrom(e, ref point);
                this.HandleAudioData(this.receiveBuffer, num, (IPEndPoint)point);
                // Re-arming comes only after HandleAudioData has finished, so the shared buffer is
                // not overwritten mid-parse.
                this.BeginReceive();
            }
            catch (ObjectDisposedException exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceived() : Socket has been closed");
            }
            catch (SocketException exception2)
            {
                Quaravel.Server.Library.SvServer.LogException(exception2);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceived() : Socket Exception (" + exception2.ErrorCode + ") : " + exception2.Message);
                // Socket errors other than disposal are logged and receiving continues.
                this.BeginReceive();
            }
            catch (Exception exception3)
            {
                Quaravel.Server.Library.SvServer.LogException(exception3);
                this.Server.GetLog().LogException(this.GetId(), "Server::onDataReceived() : " + exception3.Message);
                this.BeginReceive();
            }
        }


        /// <summary>
        /// Routes one datagram. A sender already in clientsByEndpoint has its bytes parsed into
        /// packages that are decrypted, counted and processed; an unknown sender's datagram is read
        /// as text, and if it parses as an integer matching a client's getChallenge, that client's
        /// endpoint is registered.
        /// </summary>
        private void HandleAudioData(byte[] buffer, int size, IPEndPoint point)
        {
            try
            {
                if (point != null)
                {
                    ClientConnection2 client = this.GetClientByEndpoint(point);
                    if (client != null)
                    {
                        // The processor takes the raw bytes and yields packages one at a time
                        // until nextPackage returns 0.
                        packageProcessor.incoming(buffer, size);
                        while (true)
                        {
                            ulong pkg = 0;
                            try
                            {
                                pkg = this.packageProcessor.nextPackage();
                                if (pkg == 0) break;
                                // Decryption runs only when the client has an active cipher;
                                // otherwise the package is processed as received.
                                NativeAES encryptor = client.GetActiveCipher();
                                if (encryptor != null)
                                {
                                    encryptor.decode(pkg);
                                }
                                client.CountOutgoing();
                                client.ProcessPackage(pkg);
                            }
                            finally
                            {
                                // The finally frees every non-zero package even when decoding or
                                // processing throws, but the exception still leaves the while loop
                                // and is caught below.
                                if (pkg != 0)
                                {
                                    this.packageProcessor.freePackage(pkg);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The datagram bytes are decoded as UTF-8 into a char array one element
                        // longer than the byte count.
                        char[] chars = new char[size + 1];

                        var decoder = System.Text.Encoding.UTF8.GetDecoder();
                        decoder.GetChars(buffer, 0, size, chars, 0);
                        var alltext = new string(chars);

                        int result = -1;
                        // int.TryParse leaves result at 0 on failure, and then no client lookup
                        // happens.
                        if (int.TryParse(alltext, out result))
                        {
                            client = this.GetClientBySlot(result);
                            if (client != null)
                            {
                                client.SetRemoteEndPoint(point);
                                this.Server.GetLog().LogComponent(client, "Server::listenAudio() : New UDP audio (" + point.ToString() + ", " + client.GetRemoteAddressLong() + ")");
                                Monitor.Enter(clientsByEndpoint);
                                try
                                {
                                    // Dictionary.Add throws on a key already present, so a second
                                    // registration from the same endpoint lands in the outer catch
                                    // and is only logged.
                                    this.clientsByEndpoint.Add(client.GetRemoteAddressLong(), client);
                                }
                                finally
                                {
                                    Monitor.Exit(clientsByEndpoint);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
            }
        }

        /// <summary>
        /// Copies one package's frame into a new buffer and sends it asynchronously to x over the
        /// audio socket; failures, including a null socket, are caught and logged.
        /// </summary>
        public void SendAudio(ulong e, IPEndPoint x)
        {
            try
            {
                // The buffer is 3 bytes longer than package_getLength reports, and the whole
                // buffer is sent whatever size package_getFrame writes back.
                byte[] buffer = new byte[NPackage.package_getLength(e) + 3];
                if (this.sendCallback == null)
                {
                    this.sendCallback = new AsyncCallback(this.OnAudioSent);
                }
                uint size = 0;
                NPackage.package_getFrame(e, buffer, ref size);
                this.audioSocket.BeginSendTo(buffer, 0, buffer.Length, SocketFlags.None, x, this.sendCallback, null);
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "sendAudio() : " + exception.Message);
            }
        }

        private void OnSendCompleted(object e, SocketAsyncEventArgs x)
        {
            try
            {
                lock (this.sendArgsPool)
                {
                    this.sendArgsPool.Push(x);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "send_Completed() : " + exception.Message);
            }
        }

        /// <summary>
        /// Completes an audio send; errors from EndSendTo are logged, and the call is skipped once
        /// the audio socket is null.
        /// </summary>
        private void OnAudioSent(IAsyncResult e)
        {
            try
            {
                try
                {
                    if ((e != null) && (this.audioSocket != null))
                    {
                        this.audioSocket.EndSendTo(e);
                    }
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    this.Server.GetLog().LogException(this.GetId(), "send_callback() : " + exception.Message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the admission steps in order: ban check, auto-start redirect, Hello and
        /// Handshake, capacity check, then the message of the day and public key before the
        /// connection is listed. Rejected connections are shut down and never added to clients.
        /// </summary>
        private void OnClientConnect(Socket e)
        {
            var x = new ClientConnection2(e, this, this.Server);
            IPAddress address = ((IPEndPoint)e.RemoteEndPoint).Address;
            // Banned addresses get a Banned command and are closed before any handshake is sent.
            if (BanChecker.CheckServerBan(this.Server, this.GetId(), address))
            {
                x.SendNow(CommandBuilder.Banned());
                this.Server.GetLog().Log(this.GetId(), "Server::onClientConnect() : IP is banned!");
                x.Shutdown();
            }
            else if (this.IsAutoStart())
            {
                // When IsAutoStart is true every connection is redirected with the description and
                // closed.
                x.SendNow(CommandBuilder.Redirect(this.GetDescription()));
                x.Shutdown();
            }
            else
            {
                x.SendNow(CommandBuilder.Hello());
                x.SendNow(CommandBuilder.Handshake());
                // Capacity counts all listed connections, including unauthenticated ones; with a
                // limit of 10 and 10 listed, the eleventh gets ServerFull.
                if (this.GetServerType() >= this.GetUserLimit())
                {
                    this.Server.GetLog().Log(this.GetId(), "Server::onClientConnect() : Server full!");
                    x.SendNow(CommandBuilder.ServerFull());
                    x.Shutdown();
                }
                else
                {
                    x.SendNow(CommandBuilder.Info(this.Server.GetConfig().Motd));
                    x.SendNow(CommandBuilder.Info(this.Server.GetPublicKey()));
                    // The client is added under the clients lock, and only afterwards is
                    // GenerateSessionId called.
                    lock (this.clients)
                    {
                        this.clients.Add(x);
                    }
                    x.GenerateSessionId();
                }
            }
        }

        /// <summary>
        /// Finishes one accept, clears the accepting flag and admits the new socket, then always
        /// calls BeginAccept so the next connection can be taken.
        /// </summary>
        public void OnAcceptCompleted(IAsyncResult e)
        {
            try
            {
                try
                {
                    // Returning here still runs the outer finally, but BeginAccept also returns at
                    // once when the listener is null.
                    if (this.ListenSocket == null) return;

                    Socket accept;
                    Socket listenSocket;
                    Monitor.Enter(listenSocket = this.ListenSocket);
                    try
                    {
                        accept = this.ListenSocket.EndAccept(e);
                        this.accepting = false;
                    }
                    finally
                    {
                        // accepting is cleared again in the finally so that an EndAccept exception
                        // cannot leave the flag set and block all later accepts.
                        this.accepting = false;
                        Monitor.Exit(listenSocket);
                    }
                    this.Server.GetLog().Log(this.GetId(), "Accepting done");
                    this.Server.GetLog().Log(this.GetId(), "Server::onClientConnect() : New socket connection (" + accept.RemoteEndPoint.ToString() + ")");
                    // OnClientConnect runs outside the listener lock, so the send and ban checks
                    // do not delay CloseListener.
                    this.OnClientConnect(accept);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    this.Server.GetLog().LogException(this.GetId(), "Server::onClientConnect() : " + exception.Message);
                }
            }
            finally
            {
                // Because this runs in a finally, a failed accept or failed admission still
                // re-arms accepting.
                this.BeginAccept();
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can walk or change it while groups are
        /// added or removed.
        /// </summary>
        public List<ClientState> GetVoiceGroups()
        {
            List<ClientState> voiceGroups;
            Monitor.Enter(voiceGroups = this.voiceGroups);
            try
            {
                return new List<ClientState>(this.voiceGroups);
            }
            finally
            {
                Monitor.Exit(voiceGroups);
            }
        }

        /// <summary>
        /// Linear search for the first group whose aqs().sv equals e; returns null when none
        /// matches.
        /// </summary>
        public ClientState GetVoiceGroupById(int e)
        {
            List<ClientState> voiceGroups;
            Monitor.Enter(voiceGroups = this.voiceGroups);
            try
            {
                for (int i = 0; i < this.voiceGroups.Count; i++)
                {
                    ClientState s = this.voiceGroups[i];
                    if (e == s.aqs().sv)
                    {
                        return s;
                    }
                }
            }
            finally
            {
                Monitor.Exit(voiceGroups);
            }
            return null;
        }

        /// <summary>
        /// Removes the group's rows through Subscription.tp and VoiceGroup2.Delete, tells every
        /// client with user data, then drops it from voiceGroups; the database steps are not
        /// guarded, so an exception there skips the broadcast and removal.
        /// </summary>
        public void DeleteVoiceGroup(ClientState e)
        {
            int sv = e.aqs().sv;
            Subscription.tp(this.Server.GetDatabase(), sv);
            VoiceGroup2.Delete(this.Server.GetDatabase(), sv);
            this.Broadcast(CommandBuilder.VoiceGroupDeleted(sv));
            this.RemoveVoiceGroup(e);
        }

        /// <summary>
        /// Removes the group from the list under its lock without touching the database or clients.
        /// </summary>
        public void RemoveVoiceGroup(ClientState e)
        {
            try
            {
                List<ClientState> voiceGroups;
                Monitor.Enter(voiceGroups = this.voiceGroups);
                try
                {
                    this.voiceGroups.Remove(e);
                }
                finally
                {
                    Monitor.Exit(voiceGroups);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server.removeVoiceGroup() : " + exception.Message);
            }
        }

        /// <summary>
        /// Appends under the lock without a duplicate check.
        /// </summary>
        public void AddVoiceGroup(ClientState e)
        {
            try
            {
                List<ClientState> voiceGroups;
                Monitor.Enter(voiceGroups = this.voiceGroups);
                try
                {
                    this.voiceGroups.Add(e);
                }
                finally
                {
                    Monitor.Exit(voiceGroups);
                }
            }
            catch (Exception exception)
            {
                Quaravel.Server.Library.SvServer.LogException(exception);
                this.Server.GetLog().LogException(this.GetId(), "Server.addVoiceGroup() : " + exception.Message);
            }
        }

        // Nested Types
        internal class Ops
        {
            public Ops()
            {
            }

            /// <summary>
            /// Reads the client count under the clients lock so it is consistent with concurrent
            /// adds and removes.
            /// </summary>
            internal static int CountClients(object instance)
            {
                lock (((ClientServer)instance).clients)
                {
                    return ((ClientServer)instance).clients.Count;
                }
            }

            /// <summary>
            /// Brings the server up in a fixed order: channels, roles, voice groups, plugins, the
            /// initial connection and accepting, and last the audio socket. If admitting the
            /// initial socket or starting to accept throws, the server is stopped and the audio
            /// socket is never bound.
            /// </summary>
            internal static void StartServer(object instance)
            {
                ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "   - Server::run() : Starting up channels...");
                // The channel count is read under the Channels lock and then the lock is dropped,
                // so ApplyRules and ReloadChannels can run without holding it.
                int num = 0;
                lock (((ServerBase)instance).Context.Channels)
                {
                    num = ((ServerBase)instance).Context.Channels.Count;
                }
                // Only an empty channel list triggers installing the defaults; a failure there is
                // logged and startup continues with whatever channels exist.
                if (num == 0)
                {
                    try
                    {
                        ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "   - Server::run() : Installing default channels...");
                        RuleApplier.ApplyRules(((ServerBase)instance).Server, ((ServerBase)instance).ajn.pg, 0, ((ServerBase)instance).ajn.pv, ((ServerBase)instance).ajn.pu);
                        ((ServerBase)instance).Context.ReloadChannels();
                    }
                    catch (Exception exception)
                    {
                        Quaravel.Server.Library.SvServer.LogException(exception);
                        ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), exception.Message);
                    }
                }
                // Each Channel2 in the context gets one ChannelLink added to ann; AddChannel takes
                // the ann lock while the Channels lock is held.
                lock (((ServerBase)instance).Context.Channels)
                {
                    for (int i = 0; i < ((ServerBase)instance).Context.Channels.Count; i++)
                    {
                        Channel2 data = ((ServerBase)instance).Context.Channels[i];
                        ChannelLink r = new ChannelLink(data, (ClientServer)instance, ((ServerBase)instance).Server);
                        ((ClientServer)instance).AddChannel(r);
                    }
                }
                // Roles are read straight from the database; when none exist for this server the
                // default set is installed, and a failure there is only logged.
                List<Role> list = Role.bdv(((ServerBase)instance).Server.GetDatabase(), ((ServerBase)instance).GetId());
                if (list.Count == 0)
                {
                    try
                    {
                        ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "   - Server::run() : Installing default groups...");
                        DefaultRoleInstaller.InstallDefaultRoles(((ServerBase)instance).Server, ((ServerBase)instance).GetId());
                    }
                    catch (Exception exception2)
                    {
                        Quaravel.Server.Library.SvServer.LogException(exception2);
                        ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), exception2.Message);
                    }
                }
                ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "   - Server::run() : Starting up voicegroups...");
                // One ClientState is built for each entry in Context.Rooms and added to
                // voiceGroups.
                lock (((ServerBase)instance).Context.Rooms)
                {
                    for (int j = 0; j < ((ServerBase)instance).Context.Rooms.Count; j++)
                    {
                        VoiceGroup2 sg = ((ServerBase)instance).Context.Rooms[j];
                        var s2 = new ClientState(sg, (ClientServer)instance, ((ServerBase)instance).Server);
                        ((ClientServer)instance).AddVoiceGroup(s2);
                    }
                }
                ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "   - Server::run() : Starting up plugins...");
                // Every plugin entry listed for this server is started by its oh value.
                List<PluginEntry> list2 = PluginEntry.ol(((ServerBase)instance).Server.GetDatabase(), ((ServerBase)instance).GetId());
                foreach (PluginEntry b in list2)
                {
                    ((ServerBase)instance).StartPlugin(b.oh);
                }
                // The socket passed to the constructor is admitted before BeginAccept, so that
                // connection is processed first.
                try
                {
                    ((ClientServer)instance).OnClientConnect(((ClientServer)instance).initialSocket);
                    ((ClientServer)instance).BeginAccept();
                }
                catch (Exception exception3)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception3);
                    ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), exception3.Message);
                    ((ServerBase)instance).Server.StopServer((ServerBase)instance, false);
                    // Returning here skips BindAudio and SetSecondOffset for a server that failed
                    // to start.
                    return;
                }
                ((ClientServer)instance).BindAudio();
                ((ServerBase)instance).SetSecondOffset(60);
            }

            /// <summary>
            /// Shuts down in a fixed order, each step in its own try so a failure is logged and the
            /// later steps still run: audio and listener, clients, plugins, channel links, saved
            /// data, then unregistration.
            /// </summary>
            internal static void StopServer(object instance)
            {
                int serverId = ((ServerBase)instance).GetId();
                // The audio socket and listener are closed first so no new connections or
                // datagrams arrive while clients are being dropped.
                try
                {
                    ((ServerBase)instance).Server.GetLog().Log(serverId, "Server.shutdown() : Stopping server...");
                    ((ClientServer)instance).UnbindAudio();
                    ((ClientServer)instance).CloseListener();
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    ((ServerBase)instance).Server.GetLog().LogException(serverId, "Server::shutdown() : Could not stop listening: " + exception.Message);
                }
                try
                {
                    ((ServerBase)instance).Server.GetLog().Log(serverId, "Server.shutdown() : Disconnecting clients...");
                    ((ClientServer)instance).DisconnectAll();
                }
                catch (Exception exception2)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception2);
                    ((ServerBase)instance).Server.GetLog().LogException(serverId, "Server::shutdown() : Could not disconnect clients: " + exception2.Message);
                }
                try
                {
                    ((ServerBase)instance).Server.GetLog().Log(serverId, "Server.shutdown() : Stopping plugins...");
                    ((ServerBase)instance).ShutdownPlugins();
                }
                catch (Exception exception3)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception3);
                    ((ServerBase)instance).Server.GetLog().LogException(serverId, "Server::shutdown() : Could not deactivate plugins: " + exception3.Message);
                }
                // A copy is walked because RemoveChannel changes ann; this only empties the
                // in-memory list and deletes nothing from the database.
                List<ChannelLink> channelsCopy = new List<ChannelLink>(((ClientServer)instance).ann);
                for (int i = 0; i < channelsCopy.Count; i++)
                {
                    ChannelLink r = channelsCopy[i];
                    ((ClientServer)instance).RemoveChannel(r);
                }
                try
                {
                    ((ServerBase)instance).SaveData();
                }
                catch (Exception exception4)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception4);
                    ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), "Server.shutdown() : Could not update server data: " + exception4.Message);
                }
                // Unregistration is queued unless the server is both permanent and marked replaced
                // by CheckEmptyShutdown.
                if (!((ServerBase)instance).IsPermanent() || !((ClientServer)instance).replaced)
                {
                    try
                    {
                        ((ServerBase)instance).Server.GetLog().Log(((ServerBase)instance).GetId(), "Server.shutdown() : Unregistering server @ svnetwork...");
                        RegistrationQueue.QueueUnregistration(((ServerBase)instance).Server, (ServerBase)instance);
                    }
                    catch (Exception exception5)
                    {
                        Quaravel.Server.Library.SvServer.LogException(exception5);
                        ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), "Server.shutdown() : Could not unregister: " + exception5.Message);
                    }
                }
            }

            /// <summary>
            /// Runs the per-second work in order; an exception in one step is logged and skips the
            /// remaining steps for that tick only.
            /// </summary>
            internal static void ProcessSecond(object instance)
            {
                try
                {
                    ((ClientServer)instance).KickIdleClients();
                    ((ClientServer)instance).RemoveInvalidChannels();
                    ((ServerBase)instance).RunSecondTasks();
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), "Server.processSecond() : " + exception.Message);
                }
            }

            /// <summary>
            /// Runs the base class's minute tasks, logging instead of propagating any exception.
            /// </summary>
            internal static void RunBaseTick(object instance)
            {
                try
                {
                    ((ServerBase)instance).RunMinuteTasks();
                }
                catch (Exception exception)
                {
                    Quaravel.Server.Library.SvServer.LogException(exception);
                    ((ServerBase)instance).Server.GetLog().LogException(((ServerBase)instance).GetId(), "Server.processSecond() : " + exception.Message);
                }
            }
        }
    }
}
