/*
 * Parses text commands sent by one connected management client and carries them out against the
 * server's database and its running server instances. It also provides a small settings parser
 * with an append-only text buffer. ProcessCommand splits the line and lower-cases the first token,
 * accepts only login until the connection has user data, and afterwards hands the tokens to one
 * private handler per command. Each handler checks its argument count with CheckArgumentCount,
 * decodes its tokens, works through SvServer (database, log, limits, running instances) and
 * replies with CommandBuilder packets on the same connection. Login, server_start, server_stop and
 * server_reload log and swallow exceptions, whereas the create, modify, clone, delete, stats,
 * plugin and user handlers send an error packet and rethrow a wrapped exception to the caller of
 * ProcessCommand.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using Quaravel.API;
using Quaravel.Server.Library;

namespace ServerCore
{
    //************************************
    //         SERVER-FUNCTIONS

    public sealed class CommandParser
    {
        /// <summary>
        /// The connection that every reply in this class goes to. Its user data decides whether
        /// anything but login is dispatched, and its GetUserData().qm is stamped onto created rooms
        /// and passed to BroadcastPacket.
        /// </summary>
        private ClientConnection svConnection;
        /// <summary>
        /// The host object the handlers go through for the database, the log, the limits and the
        /// registry of running server instances.
        /// </summary>
        private SvServer svServer;

        /// <summary>
        /// Stores both references for use by every handler. Nothing is checked here, so a null
        /// argument only surfaces when the first command is handled.
        /// </summary>
        public CommandParser(ClientConnection svConnection, SvServer svServer)
        {
            this.svConnection = svConnection;
            this.svServer = svServer;
        }

        public void ProcessCommand(string s)
        {
            // The whole token list, command included, is passed on to the handlers, so argument
            // indexes in them start at 1.
            List<string> tokens = CommandLineParser.Split(s);
            // Lower-casing makes the match case-insensitive: "LOGIN", "Login" and "login" all
            // reach the same handler.
            string command = tokens[0].ToLower();

            // Gate before login: only "login" is handled, and any other command gets the U packet
            // and returns without closing the connection.
            if (!svConnection.HasUserData())
            {
                if (command.CompareTo("login") == 0)
                {
                    this.Login(tokens);
                }
                else
                {
                    svConnection.SendPacket(CommandBuilder.U());
                }
                return;
            }

            // Dispatch after login. A command that matches none of these branches produces no
            // reply at all.
            if (command.CompareTo("logout") == 0)
            {
                this.Logout(tokens);
            }
            else if (command.CompareTo("server_start") == 0)
            {
                this.ServerStart(tokens);
            }
            else if (command.CompareTo("server_stop") == 0)
            {
                this.ServerStop(tokens);
            }
            else if (command.CompareTo("server_clone") == 0)
            {
                this.ServerClone(tokens);
            }
            else if (command.CompareTo("server_create") == 0)
            {
                this.ServerCreate(tokens);
            }
            else if (command.CompareTo("server_modify") == 0)
            {
                this.ServerModify(tokens);
            }
            else if (command.CompareTo("server_delete") == 0)
            {
                this.ServerDelete(tokens);
            }
            else if (command.CompareTo("server_reload") == 0)
            {
                this.ServerReload(tokens);
            }
            else if (command.CompareTo("server_stats") == 0)
            {
                this.ServerStats(tokens);
            }
            else if (command.CompareTo("plugin_activate") == 0)
            {
                this.PluginActivate(tokens);
            }
            else if (command.CompareTo("plugin_deactivate") == 0)
            {
                this.PluginDeactivate(tokens);
            }
            else if (command.CompareTo("user_create") == 0)
            {
                this.UserCreate(tokens);
            }
            else if (command.CompareTo("user_modify") == 0)
            {
                this.UserModify(tokens);
            }
            else if (command.CompareTo("user_delete") == 0)
            {
                this.UserDelete(tokens);
            }
            else if (command.CompareTo("user_clone") == 0)
            {
                this.UserClone(tokens);
            }
        }

        /// <summary>
        /// The tokens include the command itself, so a command with nrArgs arguments needs exactly
        /// nrArgs + 1 tokens. Example: "login alice" is 2 tokens against the 3 that LOGIN needs, so
        /// afw("LOGIN", 2, 1) is sent and false is returned. One token too many sends afv instead.
        /// Callers return at once on false.
        /// </summary>
        private bool CheckArgumentCount(List<string> tokens, Int32 nrArgs, string sCommand)
        {
            if (tokens.Count < nrArgs + 1)
            {
                this.svConnection.SendPacket(CommandBuilder.afw(sCommand, nrArgs, tokens.Count - 1));
                return false;
            }
            if (tokens.Count > nrArgs + 1)
            {
                this.svConnection.SendPacket(CommandBuilder.afv(sCommand, nrArgs, tokens.Count - 1));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs exactly two URL-encoded tokens, user name and password. The reply path depends on
        /// whether D.rk yields a negative number or a user id.
        /// </summary>
        private void Login(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 2, "LOGIN")) return;

            string username = Tools.urldecode(tokens[1]);
            string password = Tools.urldecode(tokens[2]);

            try
            {
                Int32 nUserID;
                string sExpectedHash = "";
                // check if username and password match
                nUserID = D.rk(svServer.GetDatabase(), username, password, this.svConnection.GetNonce(), out sExpectedHash);
                if (nUserID < 0) // er login failed
                {
                    // A failed attempt is logged and answered with v, and the connection is
                    // dropped, so each connection gets one attempt.
                    this.svServer.GetLog().ws(0, "HifParser::login() : Failed login attempt.");
                    this.svConnection.SendPacket(CommandBuilder.v());
                    this.svServer.DisconnectHosterClient(this.svConnection);
                }
                else // login successfull
                {
                    // The id is loaded into the connection. From here on, ProcessCommand's
                    // HasUserData check decides whether later commands get past the login gate.
                    this.svConnection.LoadUserData(nUserID);
                }

                this.svConnection.SendPacket(CommandBuilder.aih());
            }
            catch (Exception ex)
            {
                // Errors from the lookup or the load are logged, answered with V and end with a
                // disconnect. The exception is not rethrown.
                SvServer.LogException(ex);
                this.svServer.GetLog().ws(0, "HifParser::login() : " + ex.Message);
                this.svConnection.SendPacket(CommandBuilder.V());
                this.svServer.DisconnectHosterClient(this.svConnection);
            }
        }

        /// <summary>
        /// Never calls CheckArgumentCount, so extra tokens are ignored. It logs the user name
        /// before dropping the connection, while that name can still be read.
        /// </summary>
        private void Logout(List<string> tokens)
        {
            this.svServer.GetLog().wr(this.svConnection, "User '" + this.svConnection.GetUserName() + "' logged out");
            this.svServer.DisconnectHosterClient(this.svConnection);
        }

        /// <summary>
        /// Takes one server id. When LoginInfo.qf returns false for it, the command stops with agh.
        /// Otherwise the record is loaded, pn is set to true and j is called before CreateServer,
        /// so this runs even when CreateServer then returns false and agj is sent.
        /// </summary>
        private void ServerStart(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 1, "SERVER_START")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);

            try
            {
                if (!LoginInfo.qf(this.svServer.GetDatabase(), nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.agh());
                    return;
                }

                LoginInfo server = new LoginInfo(this.svServer.GetDatabase(), nServerID);
                server.pn = true;
                server.j();

                if (!this.svServer.CreateServer(nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.agj());
                }
                else
                {
                    this.svConnection.SendPacket(CommandBuilder.aif());
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svServer.GetLog().ws(0, "HifParser::server_start() : " + ex.Message);
                this.svConnection.SendPacket(CommandBuilder.V());
            }
        }

        /// <summary>
        /// Mirrors ServerStart with pn set to false: the record is changed and j is called before
        /// TryStopServer(…, true). A false result replies agi and a true result replies aif.
        /// </summary>
        private void ServerStop(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 1, "SERVER_STOP")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);

            try
            {
                if (!LoginInfo.qf(this.svServer.GetDatabase(), nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.agh());
                    return;
                }

                LoginInfo server = new LoginInfo(this.svServer.GetDatabase(), nServerID);
                server.pn = false;
                server.j();

                if (!this.svServer.TryStopServer(nServerID, true))
                {
                    this.svConnection.SendPacket(CommandBuilder.agi());
                }
                else
                {
                    this.svConnection.SendPacket(CommandBuilder.aif());
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svServer.GetLog().ws(0, "HifParser::server_stop() : " + ex.Message);
                this.svConnection.SendPacket(CommandBuilder.V());
            }
        }

        /// <summary>
        /// Takes one numeric token and passes it to StopServerByPort with true. Nothing is sent on
        /// success; V is sent only when an exception is caught, and it is not rethrown.
        /// </summary>
        private void ServerReload(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 1, "SERVER_RELOAD")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);

            try
            {
                this.svServer.StopServerByPort(nServerID, true);
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svServer.GetLog().ws(0, "HifParser::server_reload() : " + ex.Message);
                this.svConnection.SendPacket(CommandBuilder.V());
            }
        }

        /// <summary>
        /// Ten arguments in fixed order: name, welcome message, pass hash, max users, port,
        /// auto-start flag, start flag, MOTD, MOTD popup flag and logging flag. Text slots are
        /// URL-decoded and the four flags go through IsNonZeroInt.
        /// </summary>
        private void ServerCreate(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 10, "SERVER_CREATE")) return;

            string name = Tools.urldecode(tokens[1]);
            string welcomemsg = Tools.urldecode(tokens[2]);
            string passhash = Tools.urldecode(tokens[3]);

            Int32 nMaxUsers = SvServer.ParseIntOrZero(tokens[4]);
            Int32 nServerPort = SvServer.ParseIntOrZero(tokens[5]);
            bool bAutoStart = SvServer.IsNonZeroInt(tokens[6]);
            bool bServerStart = SvServer.IsNonZeroInt(tokens[7]);

            string sMotd = Tools.urldecode(tokens[8]);

            bool bMotdPopup = SvServer.IsNonZeroInt(tokens[9]);
            bool bLogging = SvServer.IsNonZeroInt(tokens[10]);

            try
            {
                // Example: max users 0, port 999 or 70000, an empty or 51-character name, a
                // 31-character pass hash, or a 201-character MOTD each end the request with Z
                // before anything is written. An empty pass hash passes, just as a 32-character
                // one does.
                if (nMaxUsers < 1 ||
                   nServerPort < 1000 || nServerPort > 65535 ||
                   name.Length < 1 || name.Length > 50 ||
                   (passhash.Length != 32 && passhash.Length != 0) ||
                   sMotd.Length > 200)
                {
                    this.svConnection.SendPacket(CommandBuilder.Z());
                    return;
                }

                LoginInfo server = new LoginInfo(this.svServer.GetDatabase());
                // When qi returns true for the requested port, agg is sent and no record is
                // written.
                if (server.qi(nServerPort))
                {
                    this.svConnection.SendPacket(CommandBuilder.agg());
                    return;
                }

                server.ph = nMaxUsers;
                server.pi = name;
                server.pj = welcomemsg;
                server.pk = passhash;
                server.pl = DateTime.Now;
                server.pm = nServerPort;
                server.po = bAutoStart;
                server.pn = bServerStart;
                server.pp = sMotd;
                server.pq = bMotdPopup;
                server.pr = bLogging;
                server.ps = 0;

                // Stays 0 unless qh returns. The value then serves as the room's ln and in the C
                // and E replies and the CreateServer call.
                Int32 nServerID = 0;
                try
                {
                    nServerID = server.qh();

                    //hard-coded service room
                    Channel2 serviceroom = new Channel2(this.svServer.GetDatabase());
                    // Every new server gets one room named Lounge with these fixed values. md
                    // takes the calling user's qm, and mi is called only after all fields are set.
                    serviceroom.lm = 0;
                    serviceroom.ln = nServerID;
                    serviceroom.lo = 256;
                    serviceroom.lp = "Lounge";
                    serviceroom.ls = "";
                    serviceroom.lv = 8;
                    serviceroom.lu = "SPEX";
                    serviceroom.me = 1;
                    serviceroom.lt = DateTime.Now;
                    serviceroom.a = 0;
                    serviceroom.md = this.svConnection.GetUserData().qm;
                    serviceroom.lq = "";
                    serviceroom.lr = "";
                    serviceroom.lw = false;
                    serviceroom.lx = false;
                    serviceroom.ly = false;
                    serviceroom.lz = false;
                    serviceroom.ma = false;
                    serviceroom.mb = false;
                    serviceroom.mc = false;
                    serviceroom.mi();

                    // C is sent only after both the server record and the room went through. A
                    // failure in either sends V instead.
                    this.svConnection.SendPacket(CommandBuilder.C(nServerID));
                }
                catch (Exception ex)
                {
                    // This handler sends V and throws. The outer catch below then catches that
                    // exception too, so it is logged again, V is sent once more and the message is
                    // wrapped a second time.
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.V());
                    throw new Exception("HifParser::server_create() : " + ex.Message);
                }

                try
                {
                    // Second phase: CreateServer runs only when the start flag was set, but E is
                    // sent in both cases. Its boolean result is not looked at here. A thrown
                    // failure sends agt and then, through the outer catch, V as well.
                    if (bServerStart)
                        this.svServer.CreateServer(nServerID);
                    this.svConnection.SendPacket(CommandBuilder.E(nServerID));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.agt());
                    throw new Exception("Parser::server_create() : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::server_create() : " + ex.Message);
            }
        }

        /// <summary>
        /// Same ten slots as server_create, except that slot 1 is the server id and slot 2 the
        /// name. There is no pass hash slot, so the stored hash is kept. Length and range checks
        /// done by server_create are not repeated here.
        /// </summary>
        private void ServerModify(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 10, "SERVER_MODIFY")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);
            string name = Tools.urldecode(tokens[2]);
            string welcomemsg = Tools.urldecode(tokens[3]);

            Int32 nMaxUsers = SvServer.ParseIntOrZero(tokens[4]);
            Int32 nServerPort = SvServer.ParseIntOrZero(tokens[5]);
            bool bAutoStart = SvServer.IsNonZeroInt(tokens[6]);
            bool bServerStart = SvServer.IsNonZeroInt(tokens[7]);

            string sMotd = Tools.urldecode(tokens[8]);

            bool bMotdPopup = SvServer.IsNonZeroInt(tokens[9]);
            bool bLogging = SvServer.IsNonZeroInt(tokens[10]);

            try
            {
                LoginInfo server = null;
                bool bServerPortChanged = false;
                bool bServerStartChanged = false;

                // When qk returns true for the requested port and this server id, ahk is sent and
                // nothing is loaded or written.
                if (LoginInfo.qk(this.svServer.GetDatabase(), nServerPort, nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.ahk());
                    return;
                }

                server = new LoginInfo(this.svServer.GetDatabase(), nServerID);

                // Only growth in max users is checked against capacity. Example: stored ph 10 and
                // requested 25 give 15 more. With 90 users online and A returning 100, 90 + 15 =
                // 105 > 100, so ahs is sent. Lowering the value, or a negative value from A, skips
                // the check.
                Int32 nUserCount = nMaxUsers - server.ph;
                if (nUserCount > 0)
                {
                    Int32 nMaxClients = this.svServer.GetLimits().A();
                    if (nMaxClients >= 0)
                    {
                        if ((this.svServer.CountUsersOnline() + nUserCount) > nMaxClients)
                        {
                            this.svConnection.SendPacket(CommandBuilder.ahs());
                            return;
                        }
                    }
                }

                // Both change flags are read from the stored record before the assignments below
                // overwrite it. Computed after them, they would always be false.
                if (nServerPort != server.pm) bServerPortChanged = true;
                if (bServerStart != server.pn) bServerStartChanged = true;

                server.ph = nMaxUsers;
                server.pi = name;
                server.pj = welcomemsg;
                server.pm = nServerPort;
                server.po = bAutoStart;
                server.pn = bServerStart;
                server.pp = sMotd;
                server.pq = bMotdPopup;
                server.pr = bLogging;

                try
                {
                    // j is called first, then any running instance for this id gets SaveData. A
                    // SaveData failure is logged with a null exception and ignored, so it does not
                    // stop the D reply.
                    server.j();

                    ServerBase l = this.svServer.FindServerByPort(nServerID);
                    if( l != null )
                    {
                        try
                        {
                            l.SaveData();
                        }
                        catch 
                        {
                            SvServer.LogException( null );
                        }
                    }

                    this.svConnection.SendPacket(CommandBuilder.D(nServerID));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.V());
                    this.svServer.GetLog().wt(this.svConnection, "HifParser::server_modify() : " + ex.Message);
                    // Rethrowing with "throw;" keeps the original exception for the outer catch,
                    // which sends V again and wraps the message.
                    throw;
                }

                // A change of the start flag starts or stops the instance. If the flag is
                // unchanged but the port changed on a server flagged to run, the instance is
                // stopped and then created again, after j has already written the new port.
                if (bServerStartChanged)
                {
                    if (bServerStart)
                    {
                        try
                        {
                            this.svServer.CreateServer(nServerID);

                            this.svConnection.SendPacket(CommandBuilder.E(nServerID));
                        }
                        catch (Exception ex)
                        {
                            SvServer.LogException(ex);
                            this.svConnection.SendPacket(CommandBuilder.agt());
                            this.svServer.GetLog().wt(this.svConnection, "HifParser::server_modify() : " + ex.Message);
                            throw;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The stop result is not checked here. f is sent whenever
                            // TryStopServer returns without throwing.
                            this.svServer.TryStopServer(nServerID, true);

                            this.svConnection.SendPacket(CommandBuilder.f(nServerID));
                        }
                        catch (Exception ex)
                        {
                            SvServer.LogException(ex);
                            this.svConnection.SendPacket(CommandBuilder.agu());
                            this.svServer.GetLog().wt(this.svConnection, "HifParser::server_modify() : " + ex.Message);
                            throw;
                        }
                    }
                }
                else if (bServerPortChanged && bServerStart)
                {
                    try
                    {
                        this.svServer.TryStopServer(nServerID, true);

                        this.svConnection.SendPacket(CommandBuilder.f(nServerID));
                    }
                    catch (Exception ex)
                    {
                        SvServer.LogException(ex);
                        this.svConnection.SendPacket(CommandBuilder.agu());
                        this.svServer.GetLog().wt(this.svConnection, "HifParser::server_modify() : " + ex.Message);
                        throw;
                    }

                    try
                    {
                        this.svServer.CreateServer(nServerID);

                        this.svConnection.SendPacket(CommandBuilder.E(nServerID));
                    }
                    catch (Exception ex)
                    {
                        SvServer.LogException(ex);
                        this.svConnection.SendPacket(CommandBuilder.agt());
                        this.svServer.GetLog().wt(this.svConnection, "HifParser::server_modify() : " + ex.Message);
                        throw;
                    }
                }

                // Runs after every path that got this far, including edits that changed neither
                // the start flag nor the port.
                this.svServer.KickServer(nServerID);
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::server_modify() : " + ex.Message);
            }
        }

        /// <summary>
        /// The source record is loaded by id and reused. Only name, port and creation time are
        /// replaced before qh is called, so every other field carries the source's value, and qh's
        /// result is used as the new id.
        /// </summary>
        private void ServerClone(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 3, "SERVER_CLONE")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);
            string name = Tools.urldecode(tokens[2]);
            Int32 nServerPort = SvServer.ParseIntOrZero(tokens[3]);

            try
            {
                // Same port and name limits as server_create. Max users, hash and MOTD are not
                // checked because they come from the source record.
                if (nServerPort < 1000 || nServerPort > 65535 ||
                   name.Length < 1 || name.Length > 50)
                {
                    this.svConnection.SendPacket(CommandBuilder.Z());
                    return;
                }

                LoginInfo server = new LoginInfo(this.svServer.GetDatabase(), nServerID);
                if (server.qi(nServerPort))
                {
                    this.svConnection.SendPacket(CommandBuilder.agg());
                    return;
                }

                server.pi = name;
                server.pm = nServerPort;
                server.pl = DateTime.Now;

                Int32 nServerIDnew = 0;
                try
                {
                    nServerIDnew = server.qh();
                    // C with the new id is sent as soon as qh returns. A later start failure still
                    // leaves the clone in place.
                    this.svConnection.SendPacket(CommandBuilder.C(nServerIDnew));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.V());
                    throw new Exception("HifParser::server_clone() : " + ex.Message);
                }

                try
                {
                    // The clone is started when the source record's pn was true. E is sent either
                    // way.
                    if (server.pn)
                        this.svServer.CreateServer(nServerIDnew);
                    this.svConnection.SendPacket(CommandBuilder.E(nServerIDnew));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.agt());
                    throw new Exception("Parser::server_clone() : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::server_clone() : " + ex.Message);
            }
        }

        /// <summary>
        /// Two phases. The first needs a running instance: if none is found, CreateServer is tried,
        /// and a false result (agt) or a still-missing instance (agh) returns without deleting
        /// anything. The second phase removes the stored data step by step, sending an agd progress
        /// line before each step, and ends with aif.
        /// </summary>
        private void ServerDelete(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 1, "SERVER_DELETE")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);

            ServerBase l;
            try
            {
                this.svConnection.SendPacket(CommandBuilder.agd("Trying to find server..."));

                // A running instance is required because C and c below are called on it.
                l = this.svServer.FindServerByPort(nServerID);
                if (l == null)
                {
                    this.svConnection.SendPacket(CommandBuilder.agd("Server not running. Attempting start..."));
                    if (!this.svServer.CreateServer(nServerID))
                    {
                        this.svConnection.SendPacket(CommandBuilder.agt());
                        return;
                    }
                    l = this.svServer.FindServerByPort(nServerID);
                    if (l == null)
                    {
                        this.svConnection.SendPacket(CommandBuilder.agh());
                        return;
                    }
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Cleaning plugin data..."));
                // C is called on the instance with the server id, then c for each user listed by
                // D.rm, passing that user's qm.
                l.C(nServerID);

                List<D> users = D.rm(this.svServer.GetDatabase(), nServerID);
                foreach (D user in users)
                {
                    l.c(user.qm);
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Stopping server..."));

                // pn is set to false and j is called before the stop, so the record no longer asks
                // for the server to run even if later steps fail.
                LoginInfo server = new LoginInfo(this.svServer.GetDatabase(), nServerID);
                server.pn = false;
                server.j();

                this.svServer.TryStopServer(nServerID, true);

                this.svConnection.SendPacket(CommandBuilder.f(nServerID));
            }
            catch (Exception ex)
            {
                // Any failure in the first phase answers agu and rethrows, so the second phase
                // never runs after a failed stop.
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.agu());
                throw new Exception("HifParser::server_delete() : " + ex.Message);
            }

            // Each loop reads ids (role.oo, sc.se, vg.sv, ch.ll) from a list fetched before the
            // matching per-server bulk call and clears rows keyed by those ids first, while the
            // lists still hold them. The server record itself is removed last through qh with the
            // id.
            try
            {
                this.svConnection.SendPacket(CommandBuilder.agd("Deleting plugin entries..."));
                List<PluginEntry> plugins = PluginEntry.ol(this.svServer.GetDatabase(), nServerID);
                foreach (PluginEntry p in plugins)
                {
                    p.J();
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting files..."));
                List<PluginFile> pluginfiles = PluginFile.bds(this.svServer.GetDatabase(), nServerID);
                foreach (PluginFile pp in pluginfiles)
                {
                    // The path is relative to the process's current directory. File.Delete does
                    // not throw when the file is missing, but it throws when the folder does not
                    // exist, which ends this phase with V and a rethrow.
                    System.IO.File.Delete("pluginfiles/" + pp.nb + "/" + pp.nc);
                    pp.J();
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting roles..."));
                List<Role> roles = Role.bdv(this.svServer.GetDatabase(), nServerID);
                foreach (Role role in roles)
                {
                    RoleAssignmentStore.rw(this.svServer.GetDatabase(), role.oo);
                    RolePermission.pe(this.svServer.GetDatabase(), role.oo);
                    role.J();
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting user registrations..."));
                Authenticator.bec(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting virtual channels..."));
                List<VirtualChannel> slientchannels = VirtualChannel.sk(this.svServer.GetDatabase(), nServerID);
                foreach (VirtualChannel sc in slientchannels)
                {
                    FileStore.su(this.svServer.GetDatabase(), sc.se);
                }
                VirtualChannel.bee(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting users..."));
                // This D.rk overload takes only the database and the server id, unlike the ones
                // used in Login and UserCreate.
                D.rk(this.svServer.GetDatabase(), nServerID);
                
                this.svConnection.SendPacket(CommandBuilder.agd("Deleting voicegroups..."));
                List<VoiceGroup2> mGroups = VoiceGroup2.bek(this.svServer.GetDatabase(), nServerID);
                foreach (VoiceGroup2 vg in mGroups)
                {
                    Subscription.tp(this.svServer.GetDatabase(), vg.sv);
                }
                VoiceGroup2.tg(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting channels..."));
                List<Channel2> channels = Channel2.bdo(this.svServer.GetDatabase(), nServerID);
                foreach (Channel2 ch in channels)
                {
                    ChannelBan.mr(this.svServer.GetDatabase(), ch.ll);
                }
                Channel2.mg(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting bans..."));
                Bans.bdl(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting codecs..."));
                ChannelToken.mx(this.svServer.GetDatabase(), nServerID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting server..."));
                // A fresh LoginInfo is built without an id, and qh is then called with the server
                // id as its argument.
                LoginInfo server = new LoginInfo(this.svServer.GetDatabase());
                server.qh(nServerID);

                this.svConnection.SendPacket(CommandBuilder.aif());
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::server_delete() : " + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments. Iterates the list returned by CopyServers, sending g first, one afv
        /// line per instance with pi, pg, ph, the server type and pm, then G, all through
        /// SendPacket2 rather than SendPacket.
        /// </summary>
        private void ServerStats(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 0, "SERVER_STATS")) return;

            try
            {
                List<ServerBase> servers = this.svServer.CopyServers();
                this.svConnection.SendPacket2(CommandBuilder.g());
                foreach (ServerBase l in servers)
                {
                    LoginInfo server = l.GetData();
                    this.svConnection.SendPacket2(CommandBuilder.afv(server.pi, server.pg, server.ph, l.GetServerType(), server.pm));
                }
                this.svConnection.SendPacket2(CommandBuilder.G());
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::server_stats() : " + ex.Message);
            }
        }

        /// <summary>
        /// The plugin must be known to the host (HasPlugin, else ahf) and bdu must return false for
        /// it and this server (else ahg). The entry is written first, so for a server that is not
        /// running the stored entry alone is the result and aif is sent.
        /// </summary>
        private void PluginActivate(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 2, "PLUGIN_ACTIVATE")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);
            string sPluginInternalName = Tools.urldecode(tokens[2]);

            try
            {
                if (!this.svServer.HasPlugin(sPluginInternalName))
                {
                    this.svConnection.SendPacket(CommandBuilder.ahf());
                    return;
                }
                if (PluginEntry.bdu(this.svServer.GetDatabase(), sPluginInternalName, nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.ahg());
                    return;
                }

                PluginEntry plugin = new PluginEntry(this.svServer.GetDatabase());
                plugin.oj = 0;
                plugin.oi = nServerID;
                plugin.oh = sPluginInternalName;
                plugin.I();

                ServerBase l = this.svServer.FindServerByPort(nServerID);
                if (l == null)
                {
                    this.svConnection.SendPacket(CommandBuilder.aif());
                    return;
                }

                // With an instance running, the plugin is started on it as well, and clients are
                // told through Broadcast when the instance is not passive.
                l.StartPlugin(sPluginInternalName);

                // Non-passive instances are cast to ClientServer. An instance of any other type
                // would throw InvalidCastException here, which ends in V and a rethrow.
                if (!l.IsPassive())
                {
                    ((ClientServer)l).Broadcast(CommandBuilder.A(sPluginInternalName));
                }

                this.svConnection.SendPacket(CommandBuilder.aif());
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::plugin_activate() : " + ex.Message);
            }
        }

        /// <summary>
        /// The counterpart of PluginActivate. bdu returning false gives ahh. The ol call with name
        /// and id runs before the instance lookup, so a server that is not running ends with aif
        /// right after it. No HasPlugin check is made here.
        /// </summary>
        private void PluginDeactivate(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 2, "PLUGIN_DEACTIVATE")) return;

            Int32 nServerID = SvServer.ParseIntOrZero(tokens[1]);
            string sPluginInternalName = Tools.urldecode(tokens[2]);

            try
            {
                if (!PluginEntry.bdu(this.svServer.GetDatabase(), sPluginInternalName, nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.ahh());
                    return;
                }

                PluginEntry.ol(this.svServer.GetDatabase(), sPluginInternalName, nServerID);

                ServerBase l = this.svServer.FindServerByPort(nServerID);
                if (l == null)
                {
                    this.svConnection.SendPacket(CommandBuilder.aif());
                    return;
                }

                l.StopPlugin(sPluginInternalName);

                if (!l.IsPassive())
                {
                    ((ClientServer)l).Broadcast(CommandBuilder.b(sPluginInternalName));
                }

                this.svConnection.SendPacket(CommandBuilder.aif());
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::plugin_deactivate() : " + ex.Message);
            }
        }

        /// <summary>
        /// Arguments: name, pass hash, admin flag and server id. Server id 0 skips the qf check,
        /// while any other id must pass it or agh is sent. When D.rk with name and server id
        /// returns true, z is sent. The id returned by rn goes back to the client with c.
        /// </summary>
        private void UserCreate(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 4, "USER_CREATE")) return;

            string username = Tools.urldecode(tokens[1]);
            string passhash = Tools.urldecode(tokens[2]);
            bool isAdmin = SvServer.IsNonZeroInt(tokens[3]);
            Int32 nServerID = SvServer.ParseIntOrZero(tokens[4]);

            try
            {
                if (nServerID != 0 && !LoginInfo.qf(this.svServer.GetDatabase(), nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.agh());
                    return;
                }

                if (D.rk(this.svServer.GetDatabase(), username, nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.z());
                    return;
                }

                D user = new D(this.svServer.GetDatabase());
                user.qn = username;
                user.qo = passhash;
                user.qp = DateTime.Now;
                user.qr = isAdmin;
                user.qv = nServerID;

                // rn without arguments yields the id that is sent back. The overload with an id
                // argument is used for deletion in UserDelete.
                Int32 nUserID = user.rn();
                this.svConnection.SendPacket(CommandBuilder.c(nUserID));
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::user_create() : " + ex.Message);
            }
        }

        /// <summary>
        /// Arguments: user id, pass hash, admin flag and server id. The name is not changeable: the
        /// stored qn is used in the D.rk check together with the user id and the target server id,
        /// and true sends z.
        /// </summary>
        private void UserModify(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 4, "USER_MODIFY")) return;

            Int32 nUserID = SvServer.ParseIntOrZero(tokens[1]);
            string passhash = Tools.urldecode(tokens[2]);
            bool isAdmin = SvServer.IsNonZeroInt(tokens[3]);
            Int32 nServerID = SvServer.ParseIntOrZero(tokens[4]);

            try
            {
                if (nServerID != 0 && !LoginInfo.qf(this.svServer.GetDatabase(), nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.agh());
                    return;
                }

                D user = new D(this.svServer.GetDatabase(), nUserID);
                if (D.rk(this.svServer.GetDatabase(), user.qn, nUserID, nServerID))
                {
                    this.svConnection.SendPacket(CommandBuilder.z());
                    return;
                }

                user.qr = isAdmin;
                user.qo = passhash;
                // qs is reset to false on every modify, whatever its stored value.
                user.qs = false;
                user.qv = nServerID;
                try
                {
                    user.j();
                    this.svConnection.SendPacket(CommandBuilder.age(nUserID));
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    this.svConnection.SendPacket(CommandBuilder.V());
                    throw new Exception("Parser::user_modify() : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::user_modify() : " + ex.Message);
            }
        }

        /// <summary>
        /// The user row is loaded before anything is removed. Dependent data follows in the order
        /// below, and rn with the id runs last, after the virtual channels' file store entries and
        /// the channels themselves.
        /// </summary>
        private void UserDelete(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 1, "USER_DELETE")) return;

            Int32 nUserID = SvServer.ParseIntOrZero(tokens[1]);

            try
            {
                D user = new D(this.svServer.GetDatabase(), nUserID);

                this.svConnection.SendPacket(CommandBuilder.agd("Kicking user if he is online..."));
                // The ail packet goes through BroadcastPacket with the target user id and the
                // caller's qm. The caller is not stopped from targeting their own id.
                this.svServer.BroadcastPacket(nUserID, this.svConnection.GetUserData().qm, CommandBuilder.ail());

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting user roles..."));
                RoleAssignmentStore.rx(this.svServer.GetDatabase(), nUserID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleing user files..."));
                List<PluginFile> pluginfiles = PluginFile.ni(this.svServer.GetDatabase(), nUserID);
                foreach (PluginFile pp in pluginfiles)
                {
                    // Same relative pluginfiles/<nb>/<nc> path as in ServerDelete. A missing
                    // folder throws, which leaves the steps after this one undone.
                    System.IO.File.Delete("pluginfiles/" + pp.nb + "/" + pp.nc);
                    pp.J();
                }

                this.svConnection.SendPacket(CommandBuilder.agd("Cleaning user channel bans..."));
                ChannelBan.ms(this.svServer.GetDatabase(), nUserID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting user registrations..."));
                Authenticator.sc(this.svServer.GetDatabase(), nUserID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting user virtual channels..."));
                List<VirtualChannel> slientchannels = VirtualChannel.bed(this.svServer.GetDatabase(), nUserID);
                foreach (VirtualChannel sc in slientchannels)
                {
                    FileStore.su(this.svServer.GetDatabase(), sc.se);
                }
                VirtualChannel.so(this.svServer.GetDatabase(), nUserID);

                this.svConnection.SendPacket(CommandBuilder.agd("Deleting account..."));
                user.rn(nUserID);

                this.svConnection.SendPacket(CommandBuilder.aif());

            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::user_delete() : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Arguments: source user id, target server id, new name and pass hash. The hash must be
        /// exactly 32 characters, so an empty hash accepted by server_create is rejected here. A
        /// target server for which qf returns false throws, and the catch turns that into V and a
        /// rethrow.
        /// </summary>
        private void UserClone(List<string> tokens)
        {
            if (!this.CheckArgumentCount(tokens, 4, "USER_CLONE")) return;

            Int32 nUserID = SvServer.ParseIntOrZero(tokens[1]);
            Int32 nServerIDnew = SvServer.ParseIntOrZero(tokens[2]);
            string name = Tools.urldecode(tokens[3]);
            string passhash = Tools.urldecode(tokens[4]);

            try
            {
                if (name.Length < 1 || name.Length > 50 ||
                   passhash.Length != 32)
                {
                    this.svConnection.SendPacket(CommandBuilder.Z());
                    return;
                }

                if (!LoginInfo.qf(this.svServer.GetDatabase(), nServerIDnew))
                {
                    throw new Exception("Server not found!");
                }

                // The source user is loaded and then reused as the new row. After the fields below
                // are overwritten, rn without an id yields the new user's id, and every field not
                // overwritten keeps the source's value.
                D user = new D( this.svServer.GetDatabase(), nUserID );

                this.svConnection.SendPacket(CommandBuilder.agd("Creating new user..."));
        
                user.qv = nServerIDnew;
                user.qp = DateTime.Now;
                user.qq = DateTime.Now;
                user.qu = "";
                user.qn = name;
                user.qt = "";
                user.qo = passhash;
                Int32 nUserIDnew = user.rn();

                this.svConnection.SendPacket(CommandBuilder.agd("Creating roles..."));

                // Role assignments are read for the source user id, not the new one.
                List<Role> roles = RoleAssignmentStore.ru( this.svServer.GetDatabase(), nUserID );
                foreach (Role role in roles)
                {
                    Int32 nRoleIDnew = 0;

                    // Example with target server 7: a role whose oq is 7 or 0 is reused by id. A
                    // role with oq 5 and os 0 is copied to server 7 with its op, and each of its
                    // RolePermission rows is copied with pb, pa and oz under the new role id. A
                    // role with oq 5 and a non-zero os is skipped, so the new user gets no
                    // assignment for it.
                    if( role.oq == nServerIDnew ||
                        role.oq == 0 ) // create new item in role database, or reference it
                    {
                        nRoleIDnew = role.oo;
                    }
                    else
                    {
                        if( role.os != 0 )
                            continue;

                        Role newrole = new Role( this.svServer.GetDatabase() );
                        newrole.oq = nServerIDnew;
                        newrole.op = role.op;
                        // ov's result is the new role id that the copied permissions and the
                        // assignment below refer to.
                        nRoleIDnew = newrole.ov();

                        List<RolePermission> roleschannel = RolePermission.pc( this.svServer.GetDatabase(), role.oo );
                        foreach( RolePermission rolechan in roleschannel )
                        {
                            RolePermission roleschannelnew = new RolePermission( this.svServer.GetDatabase() );
                            roleschannelnew.pb = rolechan.pb;
                            roleschannelnew.pa = rolechan.pa;
                            roleschannelnew.oz = rolechan.oz;
                            roleschannelnew.oy = nRoleIDnew;
                            roleschannelnew.I();
                        }
                    }

                    // Every role that was not skipped is assigned to the new user with 0 as the
                    // last argument.
                    RoleAssignmentStore.rt(this.svServer.GetDatabase(), nUserIDnew, nRoleIDnew, 0);
                }

                this.svConnection.SendPacket(CommandBuilder.aif());
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                this.svConnection.SendPacket(CommandBuilder.V());
                throw new Exception("HifParser::user_clone() : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Holds a key=value settings parser and a lazily created text buffer. uy appends to the
    /// buffer, and m makes the next uy start a new one.
    /// </summary>
    public sealed class ResponseWriter
    {
        /// <summary>
        /// Null until the first uy call. After m it keeps the old text until the next uy replaces
        /// it.
        /// </summary>
        private System.Text.StringBuilder log;
        /// <summary>
        /// False means the next uy must create a fresh buffer before appending.
        /// </summary>
        private bool logInitialized;

        public ResponseWriter()
        {
        }

        /// <summary>
        /// Splits on ';' and then on '='. Only pieces with exactly one '=' are kept, with keys
        /// trimmed and lower-cased and values trimmed. Example: "Port = 80; x; a=b=c" gives
        /// {"port": "80"}. Keys that are equal after lower-casing, such as "A=1;a=2", make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> ParseSettings(string s)
        {
            System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();

            string[] pairs = s.Split(';');
            foreach (string pair in pairs)
            {
                string[] list = pair.Split('=');
                if (list.Length == 2)
                {
                    string key = list[0].Trim().ToLower();
                    string value = list[1].Trim();
                    dict.Add(key, value);
                }
            }
            return dict;
        }

        /// <summary>
        /// Runs the parse on s. A repeated key throws out of this call to the caller.
        /// </summary>
        public void uw(string s)
        {
            ParseSettings(s);
        }

        /// <summary>
        /// Returns an empty string for any s that parses. A repeated key throws before the return
        /// is reached.
        /// </summary>
        public string ux(string s)
        {
            ParseSettings(s);
            return "";
        }

        /// <summary>
        /// Example: uy("ab") then uy("cd") leaves "abcd". After m, uy("x") starts a new buffer
        /// holding only "x".
        /// </summary>
        public void uy(string s)
        {
            if (!logInitialized)
            {
                this.log = new System.Text.StringBuilder();
                logInitialized = true;
            }
            this.log.Append(s);
        }

        /// <summary>
        /// Only clears the flag. The old buffer is replaced on the next uy.
        /// </summary>
        public void m()
        {
            logInitialized = false;
        }
    }
}
