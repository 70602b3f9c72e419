/*
 * Exposes server administration as SOAP methods that manage codecs, plugins, roles, virtual
 * servers and user accounts through the SvServer handed to the constructor. Each SOAP method
 * returns a bool and appends lines ending in CR-LF to the ref message and errors strings. Each
 * wraps its body in try/catch, so failures come back as false with text rather than as thrown
 * exceptions. Most write methods change the database first. Then, when a live instance is found
 * for the server id, they update its context and, unless it is passive, broadcast a command built
 * by CommandBuilder. The list methods build CSV text with a header row and pass text fields
 * through Tools.csvEscape. The Validate helpers write into the same errors string and stop at the
 * first rule that fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Quaravel.Server;

using Quaravel.Server.Library;

using Quaravel.API;

using Quaravel.Tools;

using Quaravel.Soap;

using Attributes;

namespace ServerCore
{
    /// <summary>
    /// Each call fetches fresh records through srv.GetDatabase() instead of keeping them on the
    /// instance, so the results of consecutive calls reflect the stored state at the time of each
    /// call.
    /// </summary>
    class SoapApi
    {
        /// <summary>
        /// Terminates every appended message or error line; the literal "\r\n" used in some methods
        /// produces the same two characters.
        /// </summary>
        const string CR_LF = "\r\n";
        /// <summary>
        /// Set once by the constructor and used for the database, the log, live server lookups and
        /// starting or stopping servers.
        /// </summary>
        SvServer srv;
        /// <summary>
        /// Starts at 0 in the constructor; the parameters named user_id in roleAssign, roleRevoke,
        /// userModify, userDelete and userClone hide this field inside those methods.
        /// </summary>
        int user_id;

        /// <summary>
        /// Installs a codec at one quality for a server. The duplicate check runs first, so an
        /// existing match ends the call with an error and nothing is written. Otherwise the record
        /// is inserted with I(), the live instance found for the id gets InvalidatePermission with
        /// the new record, and a non-passive instance broadcasts the command from
        /// CommandBuilder.afw.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecAdd(int server_id, string codecname, int quality, string qualityname, ref string message, ref string errors)
        {
            try
            {
                // The record is bound to the shared database; its fields stay unset until the
                // duplicate check has passed.
                ChannelToken codec = new ChannelToken(srv.GetDatabase());
                // bdq is asked with name, quality and server id; a true result is reported as
                // "Codec already installed!".
                if (codec.bdq(codecname, quality, server_id))
                {
                    errors += "Codec already installed!\r\n";
                    return false;
                }
                // mt, mv, mu and mw take the name, quality, quality name and server id, and I() is
                // called only after all four are set.
                codec.mt = codecname;
                codec.mv = quality;
                codec.mu = qualityname;
                codec.mw = server_id;
                codec.I();
                // FindServerByPort is given the server id here and throughout this class; null
                // means there is no live instance, and the database change alone stands.
                ServerBase server = srv.FindServerByPort(server_id);
                if (server != null)
                {
                    server.GetContext().InvalidatePermission(codec);
                    // The cast to ClientServer is made only after IsPassive returns false, the
                    // same guard every broadcast in this class uses; passive instances get only
                    // the context update.
                    if (!server.IsPassive())
                    {
                        ((ClientServer)server).Broadcast(CommandBuilder.afw(codec));
                    }
                }
                message += "Codec added\r\n";
                return true;
            }
            catch (Exception e)
            {
                // The outer catch logs the exception and a prefixed line to the server log, then
                // hands only the exception message to the caller through errors.
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::codecAdd() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Removes one quality of a codec from a server. It refuses when bdq finds no such codec,
        /// or when any stored channel of that server still names this codec and quality. Once both
        /// checks pass, my deletes the record. A live instance then gets InvalidatePermission with
        /// name and quality, and a non-passive one broadcasts the two-argument afv.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecRemove(int server_id, string codecname, int quality, ref string message, ref string errors)
        {
            try
            {
                ChannelToken codec = new ChannelToken(srv.GetDatabase());
                // Same bdq lookup as codecAdd with the result inverted, so an unknown pair ends
                // the call before the usage scan.
                if (!codec.bdq(codecname, quality, server_id))
                {
                    errors += "Codec not installed!\r\n";
                    return false;
                }
                // Usage is read from the stored channel list of the server, not from the live
                // instance's in-memory channels.
                List<Channel2> voicegroups = Channel2.bdo(srv.GetDatabase(), server_id);
                foreach (Channel2 group in voicegroups)
                {
                    // Exact equality on both fields: removing quality 2 is allowed while a channel
                    // uses quality 3 of the same codec name.
                    if (group.lu == codecname && group.lv == quality)
                    {
                        errors += "Codec is in use!\r\n";
                        return false;
                    }
                }
                // Deletion happens only after both checks, so a codec that a stored channel still
                // uses is never removed by this method.
                codec.my(codecname, quality, server_id);
                ServerBase server = srv.FindServerByPort(server_id);

                if (server != null)
                {
                    server.GetContext().InvalidatePermission(codecname, quality);

                    if (!server.IsPassive())
                    {
                        ((ClientServer)server).Broadcast(CommandBuilder.afv(codecname, quality));
                    }
                }

                message += "Codec removed\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::codecRemove() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Removes every installed quality of one codec name by calling codecRemove once per
        /// matching record. Each quality therefore gets the install and in-use checks and writes
        /// its own message or error line. The boolean each call returns is not examined, so this
        /// method's own result only shows that the loop ran without throwing. Any per-quality
        /// refusal shows up only as a line in errors.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecRemoveAllQualities(int server_id, string codecname, ref string message, ref string errors)
        {
            try
            {
                // The codec list is a snapshot read before any removal, so deletions inside the
                // loop do not change the sequence being iterated.
                List<ChannelToken> codecs = ChannelToken.bdr(srv.GetDatabase(), server_id);
                foreach (ChannelToken codec in codecs)
                {
                    // Example: codec X is installed at qualities 1 and 3, and a channel uses
                    // quality 3. Quality 1 is removed, errors gains "Codec is in use!" for quality
                    // 3, and the method still returns true.
                    if (codec.mt == codecname)
                    {
                        this.codecRemove(server_id, codecname, codec.mv, ref message, ref errors);
                    }
                }
                message += "All qualities removed\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::codecRemoveAllQualities() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Switches channels from one codec and quality to another in three places. The
        /// six-argument Channel2.mg updates the stored channels, MarkChannelsStale is called on the
        /// live context, and the in-memory Channel2 objects behind cs.ann are rewritten. A
        /// non-passive instance then broadcasts the four-argument afv carrying both the old and the
        /// new pair.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecReplace(int server_id, string oldcodecname, int oldquality, string newcodecname, int newquality, ref string message, ref string errors)
        {
            try
            {
                // This overload of mg takes server id plus old and new pairs; the three-argument
                // and two-argument overloads used elsewhere in this class serve other calls.
                Channel2.mg(this.srv.GetDatabase(), server_id, oldcodecname, oldquality, newcodecname, newquality);
                ServerBase s = this.srv.FindServerByPort(server_id);

                if (s != null)
                {
                    s.GetContext().MarkChannelsStale();

                    if (!s.IsPassive())
                    {
                        ClientServer cs = (ClientServer)s;
                        // The loop changes channel objects held by the live server, so it locks
                        // cs.ann and cannot overlap any other block that locks the same
                        // collection.
                        lock (cs.ann)
                        {

                            foreach (ChannelLink c in cs.ann)
                            {
                                // apu() yields the Channel2 behind each link; only channels on the
                                // old name and quality are rewritten, and all others keep their
                                // codec.
                                Channel2 v = c.apu();
                                if (v.lu == oldcodecname && v.lv == oldquality)
                                {
                                    v.lu = newcodecname;
                                    v.lv = newquality;
                                }
                            }
                        }

                        // The broadcast runs after the in-memory update and outside the lock, so
                        // the lock is not held while sending.
                        cs.Broadcast(CommandBuilder.afv(oldcodecname, oldquality, newcodecname, newquality));
                    }
                }

                message += "Codec replaced\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::codecReplace() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Writes the codecs of one server as CSV: a header row, then one row per record with mt,
        /// mv and mu. Only mu goes through Tools.csvEscape, and the other two are quoted as they
        /// are. With no codecs the message holds just the header line.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<ChannelToken> codecs = ChannelToken.bdr(srv.GetDatabase(), server_id);
                message += "\"ID\",\"Quality\",\"QualityName\"\r\n";
                foreach (ChannelToken codec in codecs)
                {
                    message += "\"" + codec.mt + "\",\"" + codec.mv + "\",\"" + Tools.csvEscape(codec.mu) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::codecList() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Checks one string against length bounds, appends one error line and returns false at the
        /// first rule that fails. Equal minlen and maxlen demand an exact length; otherwise a bound
        /// of 0 turns that side off. For example ("Homepage", s, 0, 200) accepts an empty string
        /// and rejects 201 characters with the maximum message. ("Name", "", 1, 50) skips the exact
        /// rule because 1 differs from 50, then fails 0 &lt; 1. A null field throws on Length, and
        /// the callers' catch blocks turn that into error text.
        /// </summary>
        public bool ValidateStringLength(string fieldname, string field, int minlen, int maxlen, ref string errors)
        {
            // Example: minlen = maxlen = 32 with a 31-character field yields "must have a length
            // of 32" and returns before the other two rules.
            if (minlen == maxlen && field.Length != minlen)
            {
                errors += "Field '" + fieldname + "' must have a length of " + minlen + CR_LF;
                return false;
            }
            if (minlen > 0 && field.Length < minlen)
            {
                errors += "Field '" + fieldname + "' must have a minimum length of " + minlen + CR_LF;
                return false;
            }
            if (maxlen > 0 && field.Length > maxlen)
            {
                errors += "Field '" + fieldname + "' must have a maximum length of " + maxlen + CR_LF;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts an empty string or any string of exactly 32 characters; only the length is
        /// tested, not whether the characters are hexadecimal. serverCreate calls it on the
        /// password after hashing it, and userClone calls it on newpassword as received.
        /// </summary>
        public bool ValidateMd5Field(string fieldname, string field, ref string errors)
        {
            if (field.Length == 0) return true;
            if (field.Length != 32)
            {
                errors += "Field '" + fieldname + "' must be either empty or a hexencoded MD5 string of 32 characters length!\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both bounds are inclusive. With 1000 and 65535, ports 1000 and 65535 pass, 999 gets the
        /// minimum message and 65536 the maximum one. Only one line is appended per call because
        /// the minimum check returns first.
        /// </summary>
        public bool ValidateIntRange(string fieldname, int num, int min, int max, ref string errors)
        {
            if (num < min)
            {
                errors += "Field '" + fieldname + "' must have a minimum value of " + min + CR_LF;
                return false;
            }
            if (num > max)
            {
                errors += "Field '" + fieldname + "' must have a maximum value of " + max + CR_LF;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Activates a plugin for one server. srv.HasPlugin must know the plugin id, and bdu must
        /// find no existing entry for it on that server. A new PluginEntry is then stored through
        /// I() with oj 0, oi set to the server id and oh set to the plugin id. A live instance
        /// starts the plugin, and a non-passive one broadcasts the command from CommandBuilder.A.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginActivate(int server_id, string plugin_id, ref string message, ref string errors)
        {
            try
            {
                if (!this.srv.HasPlugin(plugin_id))
                {
                    errors += "Plugin '" + plugin_id + "' not found" + CR_LF;
                    return false;
                }
                if (PluginEntry.bdu(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' already active" + CR_LF;
                    return false;
                }
                PluginEntry plugin = new PluginEntry(srv.GetDatabase());
                // oj starts at 0; pluginList prints oj under FileQuota, and pluginSetQuota changes
                // it later.
                plugin.oj = 0;
                plugin.oi = server_id;
                plugin.oh = plugin_id;
                plugin.I();
                ServerBase s = srv.FindServerByPort(server_id);
                
                if (s != null)
                {
                    // StartPlugin runs after the entry is written, so the row already exists when
                    // the live plugin starts.
                    s.StartPlugin(plugin_id);
                    if (!s.IsPassive())
                    {
                        ((ClientServer)s).Broadcast(CommandBuilder.A(plugin_id));
                    }
                }

                message += "Plugin '" + plugin_id + "' activated" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::pluginActivate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Reverse of pluginActivate. It refuses when bdu finds no entry and removes the entry
        /// through the three-argument PluginEntry.ol. A live instance then stops the plugin, and a
        /// non-passive one broadcasts CommandBuilder.b. The HasPlugin check is not repeated, so an
        /// entry whose plugin srv no longer knows can still be deactivated.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginDeactivate(int server_id, string plugin_id, ref string message, ref string errors)
        {
            try
            {
                if (!PluginEntry.bdu(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' not active" + CR_LF;
                    return false;
                }
                // This ol overload also takes the plugin id; the two-argument overload used by
                // pluginList and serverDelete returns the server's entries as a list.
                PluginEntry.ol(srv.GetDatabase(), plugin_id, server_id);
                ServerBase s = srv.FindServerByPort(server_id);
                if (s != null)
                {
                    s.StopPlugin(plugin_id);
                    if (!s.IsPassive())
                    {
                        ((ClientServer)s).Broadcast(CommandBuilder.b(plugin_id));
                    }
                }
                message += "Plugin '" + plugin_id + "' deactivated" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::pluginDeactivate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Changes oj for a plugin already active on the server. The entry is loaded by plugin id
        /// and server id and saved with j(), and no live instance is contacted. Negative requests
        /// are stored as 0, while the message echoes the requested number: -5 is stored as 0 and
        /// reported as "-5".
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginSetQuota(int server_id, string plugin_id, int quota, ref string message, ref string errors)
        {
            try
            {
                if (!PluginEntry.bdu(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' not active" + CR_LF;
                    return false;
                }
                PluginEntry plugin = new PluginEntry(srv.GetDatabase(), plugin_id, server_id);
                plugin.oj = quota < 0 ? 0 : quota;
                plugin.j();
                message += "Quota of '" + plugin_id + "' updated to '" + quota + "'" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::pluginSetQuota() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Writes one server's plugin entries as CSV with oh, oj and ok under ID, FileQuota and
        /// UsedQuota. Only oh is escaped; the two quota columns are written as they are. No entries
        /// produces just the header line.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<PluginEntry> plugins = PluginEntry.ol(srv.GetDatabase(), server_id);
                message += "\"ID\",\"FileQuota\",\"UsedQuota\"\r\n";
                foreach (PluginEntry p in plugins)
                {
                    message += "\"" + Tools.csvEscape(p.oh) + "\",\"" + p.oj + "\",\"" + p.ok + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::pluginSetQuota() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Returns the first role in bdv's order whose op equals name under case-sensitive ==
        /// comparison and passes its oo out through role_id. When nothing matches, the result is
        /// false with "Role not found" in message rather than in errors, and role_id keeps the
        /// value the caller passed.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleFind(string name, int server_id, ref int role_id, ref string message, ref string errors)
        {
            try
            {
                List<Role> roles = Role.bdv(srv.GetDatabase(), server_id);
                foreach (Role r in roles)
                {
                    if (r.op == name)
                    {
                        role_id = r.oo;
                        message += "Role found" + CR_LF;
                        return true;
                    }
                }
                message += "Role not found" + CR_LF;
                return false;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleFind() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Creates a role named name on server_id once qf confirms the server record. oq and op are
        /// filled, and the value ov() returns is handed back as newrole_id. No permissions are
        /// attached here; roleSetPermission adds them afterwards.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleCreate(string name, int server_id, ref int newrole_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(srv.GetDatabase(), server_id))
                {
                    errors += "Server not found!\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase());
                role.oq = server_id;
                role.op = name;
                newrole_id = role.ov();
                message += "Role created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleCreate() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Renames a role: ExistsById guards the call, the role is loaded by id, op is replaced and
        /// Update() writes it. Server, permissions and assignments are left as they were, and no
        /// live server is contacted.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleModify(int role_id, string name, ref string message, ref string errors)
        {
            try
            {
                if (!Role.ExistsById(this.srv.GetDatabase(), role_id))
                {
                    errors += "Role not found\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase(), role_id);
                role.op = name;
                role.Update();
                message += "Role updated\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleModify() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Deletes a role in three stages. For each id from GetUserIds, clients connected to a live
        /// non-passive server have the role removed and UpdateChannelAccess(true) called. rw is
        /// then called with the role id, and finally J() on the role. Ids with no connected client,
        /// or on a stopped or passive server, are skipped in the loop and reach only the rw call. A
        /// failure for one id adds an error line and the loop moves on.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleDelete(int role_id, ref string message, ref string errors)
        {
            try
            {
                if (!Role.ExistsById(this.srv.GetDatabase(), role_id))
                {
                    errors += "Role not found\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase(), role_id);
                // s stays null for a stopped or passive server, and then the loop only iterates
                // without touching anything.
                ClientServer s = null;
                ServerBase server = srv.FindServerByPort(role.oq);
                if (server != null && !server.IsPassive())
                {
                    s = (ClientServer)server;
                }
                // The role's own oq supplies the server id, so the lookup stays within the server
                // the role belongs to.
                List<int> channels = RoleAssignmentStore.GetUserIds(srv.GetDatabase(), role_id, role.oq);
                foreach (int channel_id in channels)
                {
                    try
                    {
                        if (s != null)
                        {
                            // Each value from the list is the key for GetClientById and also the
                            // user argument of DeleteUserRole.
                            ClientConnection2 c = s.GetClientById(channel_id);
                            if (c != null)
                            {
                                RoleAssignmentStore.DeleteUserRole(srv.GetDatabase(), channel_id, role_id);
                                // UpdateChannelAccess(true) runs only after DeleteUserRole
                                // returns, so the refresh comes after the assignment row is gone.
                                c.UpdateChannelAccess(true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        SvServer.LogException(null);
                        string error = "Could not revoke role from '" + channel_id + "' : " + e.Message;
                        errors += error + CR_LF;
                        srv.GetLog().ws(0, "Webservice::roleDelete() : " + error);
                    }
                }
                // rw and J() run even when some per-user steps failed; errors then holds those
                // lines while the method still returns true.
                RoleAssignmentStore.rw(srv.GetDatabase(), role_id);
                role.J();
                message += "Role deleted\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Assigns a role to a registered user, optionally limited to one channel. A throwing Role
        /// constructor counts as a missing role. IsUserRegistered must accept the user on the
        /// role's server, and a nonzero channel_id must be confirmed by the three-argument
        /// Channel2.mg on that server. After rt stores the assignment, a connected client on a
        /// non-passive server gets UpdateChannelAccess(true), so the running session sees the
        /// change.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleAssign(int role_id, int user_id, int channel_id, ref string message, ref string errors)
        {
            try
            {
                Role r = null;
                try
                {
                    // The bare catch treats any failure while loading as "Role not found!", not
                    // only a missing row.
                    r = new Role(this.srv.GetDatabase(), role_id);
                }
                catch
                {
                    SvServer.LogException(null);
                    errors += "Role not found!\r\n";
                    return false;
                }
                if (!D.IsUserRegistered(this.srv.GetDatabase(), user_id, r.oq))
                {
                    errors += "User not registered on server!\r\n";
                    return false;
                }
                // channel_id 0 skips the channel check and goes to rt unchanged; userClone passes
                // 0 in the same position.
                if (channel_id != 0)
                {
                    if (!Channel2.mg(this.srv.GetDatabase(), r.oq, channel_id))
                    {
                        errors += "Channel not found!\r\n";
                        return false;
                    }
                }
                RoleAssignmentStore.rt(this.srv.GetDatabase(), user_id, role_id, channel_id);
                ServerBase server = srv.FindServerByPort(r.oq);
                if (server != null)
                {
                    if (!server.IsPassive())
                    {
                        // The user id is also the client lookup key, the same way roleDelete finds
                        // connected clients.
                        ClientConnection2 c = ((ClientServer)server).GetClientById(user_id);
                        if (c != null)
                        {
                            c.UpdateChannelAccess(true);
                        }
                    }
                }
                message += "Role assigned\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleAssign() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Mirror of roleAssign that removes an assignment through the four-argument ru. The
        /// channel is not looked up, so any channel_id, including one that does not exist, goes
        /// straight to ru.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleRevoke(int role_id, int user_id, int channel_id, ref string message, ref string errors)
        {
            try
            {
                Role r = null;
                try
                {
                    r = new Role(this.srv.GetDatabase(), role_id);
                }
                catch
                {
                    SvServer.LogException(null);
                    errors += "Role not found!\r\n";
                    return false;
                }
                if (!D.IsUserRegistered(this.srv.GetDatabase(), user_id, r.oq))
                {
                    errors += "User not registered on server!\r\n";
                    return false;
                }
                // ru also has a two-argument overload, which userClone uses to read a user's roles
                // as a list.
                RoleAssignmentStore.ru(this.srv.GetDatabase(), user_id, role_id, channel_id);
                ServerBase server = srv.FindServerByPort(r.oq);
                if (server != null)
                {
                    if (!server.IsPassive())
                    {
                        ClientConnection2 c = ((ClientServer)server).GetClientById(user_id);
                        if (c != null)
                        {
                            c.UpdateChannelAccess(true);
                        }
                    }
                }
                message += "Role revoked\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleRevoke() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Sets the assign and execute values of one named permission on a role. An existing
        /// RolePermission is updated when HasPermission finds one, and a new row is inserted
        /// otherwise. The name is resolved through PermissionRegistry.GetByName, and its no value
        /// is the key stored in oz. Example: assign 1 and execute 0 set pb 1 and pa 0, which
        /// roleList prints as np(0,1).
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleSetPermission(int role_id, string permission_name, int assign, int execute, ref string message, ref string errors)
        {
            try
            {
                if (!Role.ExistsById(this.srv.GetDatabase(), role_id))
                {
                    errors += "Role not found!\r\n";
                    return false;
                }
                PermissionDefinition perm = PermissionRegistry.GetByName(permission_name);
                if (perm == null)
                {
                    errors += "Permission not found!\r\n";
                    return false;
                }
                // Choosing update or insert keeps this method from adding a second row for a role
                // and permission pair that already exists.
                if (RolePermission.HasPermission(this.srv.GetDatabase(), role_id, perm.no))
                {
                    RolePermission p = new RolePermission(srv.GetDatabase(), role_id, perm.no);
                    p.pb = assign;
                    p.pa = execute;
                    p.Update();
                }
                else
                {
                    RolePermission p = new RolePermission(srv.GetDatabase());
                    p.oy = role_id;
                    p.oz = perm.no;
                    p.pb = assign;
                    p.pa = execute;
                    p.I();
                }
                message += "Permission set\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleSetPermission() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Writes the roles of a server as CSV: oo, escaped op, and a semicolon-separated
        /// permission list per role. Each RolePermission is resolved with
        /// PermissionRegistry.GetById and left out when unknown. Each entry is written as
        /// np(pa,pb), which matches the header order Execute, Assign.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<Role> roles = Role.bdv(srv.GetDatabase(), server_id);
                // nw is called with the database before any GetById lookup in the loop below.
                PermissionDefinition.nw(srv.GetDatabase());
                message += "\"ID\",\"Name\",\"Permission(Execute, Assign)\"\r\n";
                foreach (Role role in roles)
                {
                    string perms = "";
                    List<RolePermission> pp = RolePermission.pc(this.srv.GetDatabase(), role.oo);
                    foreach (RolePermission p in pp)
                    {
                        PermissionDefinition perm = PermissionRegistry.GetById(p.oz);
                        if (perm != null)
                        {
                            perms += "" + perm.np + "(" + p.pa + "," + p.pb + ");";
                        }
                    }
                    // Example: two permissions build "A(1,0);B(0,1);" and TrimEnd drops the
                    // trailing semicolon before csvEscape; a role without known permissions gets
                    // an empty field.
                    perms = perms.TrimEnd(';');
                    message += "\"" + role.oo + "\",\"" + Tools.csvEscape(role.op) + "\",\"" + Tools.csvEscape(perms) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::roleList() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Starts a stored server: qf confirms the record, pn is set true and saved with j(), and
        /// then CreateServer is called. Because the flag is saved first, the record keeps pn true
        /// when CreateServer returns false and the call reports "Server already running!". message
        /// is assigned rather than appended, which replaces any earlier text.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverStart(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist" + CR_LF;
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                server.pn = true;
                server.j();
                if (!srv.CreateServer(server_id))
                {
                    errors += "Server already running!" + CR_LF;
                    return false;
                }
                message = "Server started";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverStart() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Stops a server the same way serverStart starts one. pn is saved false before
        /// TryStopServer, so a server that was not running still ends up marked inactive while the
        /// call reports "Server not running!". message is assigned, replacing earlier text.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverStop(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist" + CR_LF;
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                server.pn = false;
                server.j();
                if (!this.srv.TryStopServer(server_id, true))
                {
                    errors += "Server not running!" + CR_LF;
                    return false;
                }
                message = "Server stopped";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverStop() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Only StopServerByPort(server_id, true) is called; pn is left as stored. message is
        /// assigned, replacing earlier text.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverReload(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist" + CR_LF;
                    return false;
                }
                this.srv.StopServerByPort(server_id, true);
                message = "Server reloaded";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverReload() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Creates and optionally starts a virtual server. Ranges are checked first: max users 1 to
        /// 1024, port 1000 to 65535, name 1 to 50 characters and homepage up to 200. qi(port) then
        /// turns away a port reported as taken. Fields are filled, qh() stores the record and
        /// returns the new id, and CreateServer runs only when active is true.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreate(string name, string description, string password, int max_users, int port,
            bool no_anonymous, bool active, string homepage, bool register, bool list_on_svn,
            ref int newserver_id, ref string message, ref string errors)
        {
            try
            {
                // A non-empty password goes through Crypt.md5 before validation, so
                // ValidateMd5Field checks the hashed value and the raw password length is never
                // checked; an empty password stays empty.
                if (password != "")
                {
                    password = Crypt.md5(password);
                }

                if (!this.ValidateIntRange("Max users", max_users, 1, 1024, ref errors)) return false;
                if (!this.ValidateIntRange("Port", port, 1000, 65535, ref errors)) return false;
                if (!this.ValidateStringLength("Name", name, 1, 50, ref errors)) return false;
                if (!this.ValidateMd5Field("Password", password, ref errors)) return false;
                if (!this.ValidateStringLength("Homepage", homepage, 0, 200, ref errors)) return false;

                LoginInfo server = new LoginInfo(this.srv.GetDatabase());

                if (server.qi(port))
                {
                    errors += "A server is already running on this port!\r\n";
                    return false;
                }

                server.ph = max_users;
                server.pi = name;
                server.pj = description;
                server.pk = password;
                // pl gets the local time from DateTime.Now, and serverList prints it as
                // DateCreated in DateTime's default string format.
                server.pl = DateTime.Now;
                server.pm = port;
                server.po = no_anonymous;
                server.pn = active;
                server.pp = homepage;
                server.pq = register;
                server.pr = list_on_svn;
                // ps starts at 0; serverList prints ps under AnonRole.
                server.ps = 0;

                // The insert has its own try, so a storage failure is logged, rethrown as a new
                // Exception carrying only the message, and reported by the outer catch.
                try
                {
                    newserver_id = server.qh();

                    message += "Server created\r\n";
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    throw new Exception(e.Message);
                }

                // Starting is separate from creation: when CreateServer throws, the record already
                // exists and newserver_id already holds its id, even though the method returns
                // false.
                try
                {
                    if (active)
                    {
                        this.srv.CreateServer(newserver_id);
                    }

                    message += "Server started\r\n";

                    return true;
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    errors += e.Message + "\r\n";
                    throw;
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverCreate() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Passes the server id and the roles string to DefaultRoleInstaller.InstallRolesFor after
        /// qf confirms the server; the roles text is not parsed or checked here.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreateDefaultRoles(int server_id, string roles, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                DefaultRoleInstaller.InstallRolesFor(srv, server_id, roles);
                message += "Roles created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverCreateDefaultRoles() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Calls RuleApplier.ApplyRules for the server with 0 and the stored pv and pu, the values
        /// serverList prints as DefaultCodec and DefaultQuality, once qf confirms the server.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreateDefaultChannels(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                RuleApplier.ApplyRules(srv, server_id, 0, server.pv, server.pu);
                message += "Channels created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverCreateDefaultChannels() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Edits a stored server and then brings its running state in line. After the validation,
        /// existence, port and slot checks, the record is saved and a live instance is asked to
        /// SaveData. Two flags decide what follows: newport is set when active changes, and restart
        /// when the port changes. A change of active stops or starts the server; otherwise a port
        /// change on an active server stops and restarts it. KickServer ends every path that gets
        /// that far.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverModify(int server_id,
            string name, string description, int max_users, int port,
            bool no_anonymous, bool active, string homepage, bool register, bool list_on_svn,
            ref string message, ref string errors)
        {
            try
            {
                LoginInfo server = null;
                bool restart = false;
                bool newport = false;

                if (!this.ValidateIntRange("Max users", max_users, 1, 1024, ref errors)) return false;
                if (!this.ValidateIntRange("Port", port, 1000, 65535, ref errors)) return false;
                if (!this.ValidateStringLength("Name", name, 1, 50, ref errors)) return false;
                if (!this.ValidateStringLength("Homepage", homepage, 0, 200, ref errors)) return false;

                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }

                // qk is given the new port and this server's id; a true result is reported as
                // "Port is in use".
                if (LoginInfo.qk(this.srv.GetDatabase(), port, server_id))
                {
                    errors += "Port is in use\r\n";
                    return false;
                }

                server = new LoginInfo(this.srv.GetDatabase(), server_id);

                // Only growth in max users is checked against the limit. Example: old 10 and new
                // 15 give diff 5; with a limit of 100 and 97 users online, 97 + 5 = 102 > 100
                // fails with "Slotlimit exceeded". Lowering the value skips the check.
                int diff = max_users - server.ph;

                if (diff > 0)
                {
                    int limit = srv.GetLimits().A();
                    // A negative value from A() turns the limit check off.
                    if (limit >= 0)
                    {
                        if (this.srv.CountUsersOnline() + diff > limit)
                        {
                            errors += "Slotlimit exceeded\r\n";
                            return false;
                        }
                    }
                }

                // These comparisons read the stored values, so they must stay ahead of the
                // assignments below, which overwrite them.
                if (port != server.pm)
                {
                    restart = true;
                }
                if (active != server.pn)
                {
                    newport = true;
                }

                server.ph = max_users;
                server.pi = name;
                server.pj = description;
                server.pm = port;
                server.po = no_anonymous;
                server.pn = active;
                server.pp = homepage;
                server.pq = register;
                server.pr = list_on_svn;

                // A failure of j() is logged and rethrown to the outer catch. A SaveData failure
                // on the live instance is only logged, so the database update still stands.
                try
                {
                    server.j();

                    ServerBase s = this.srv.FindServerByPort(server_id);

                    if (s != null)
                    {
                        try
                        {
                            s.SaveData();
                        }
                        catch
                        {
                            SvServer.LogException(null);
                        }
                    }

                    message += "Server updated\r\n";
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().ws(0, "Webservice::serverModify() : " + e.Message);

                    throw;
                }

                // Example: switching active from false to true calls CreateServer even if the port
                // also changed, because the else-if branch is skipped whenever newport is set.
                if (newport)
                {
                    if (!active)
                    {
                        try
                        {
                            this.srv.TryStopServer(server_id, true);
                            message += "Server stopped\r\n";
                        }
                        catch (Exception e)
                        {
                            SvServer.LogException(e);
                            errors += "Server could not stop\r\n";
                            srv.GetLog().ws(0, "Webservice::serverModify() : " + e.Message);

                            throw;
                        }
                    }
                    else
                    {
                        try
                        {
                            srv.CreateServer(server_id);
                            message += "Server started\r\n";
                        }
                        catch (Exception e)
                        {
                            SvServer.LogException(e);
                            errors += "Server could not start\r\n";
                            srv.GetLog().ws(0, "HifParser::server_modify() : " + e.Message);

                            throw;
                        }
                    }
                }
                else if (restart && active)
                {
                    // A port change on a server that stays active is applied as a stop followed by
                    // a start; an inactive server with a new port is only updated in the database.
                    try
                    {
                        srv.TryStopServer(server_id, true);
                        message += "Server stopped\r\n";
                    }
                    catch (Exception e)
                    {
                        SvServer.LogException(e);
                        errors += "Server could not stop\r\n";
                        srv.GetLog().ws(0, "Webservice::serverModify() : " + e.Message);
                        throw;
                    }

                    try
                    {
                        srv.CreateServer(server_id);
                        message += "Server started\r\n";
                    }
                    catch (Exception e)
                    {
                        SvServer.LogException(e);
                        errors += "Server could not start\r\n";
                        srv.GetLog().ws(0, "Webservice::serverModify() : " + e.Message);
                        throw;
                    }
                }

                // KickServer runs once the record and running state are settled, and it comes
                // before the "Server registered" line.
                this.srv.KickServer(server_id);
                message += "Server registered\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverModify() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Writes banner settings only when qb, qc or qd differs from the request. It then asks a
        /// live instance to SaveData and, when that instance is not passive, broadcasts afx. A
        /// disabled banner is broadcast as two empty strings rather than the stored URLs. A failure
        /// while saving the live data or broadcasting adds an error line but still returns true,
        /// because the database change already happened.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverSetBanner(int server_id, bool banner_active, string banner_url, string banner_link_url, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = null;
                server = new LoginInfo(this.srv.GetDatabase(), server_id);
                // Example: unchanged URLs with the active flag switched from true to false still
                // count as a change, and lead to a broadcast of afx("", "").
                if (banner_url != server.qb || banner_link_url != server.qc || banner_active != server.qd)
                {
                    server.qb = banner_url;
                    server.qc = banner_link_url;
                    server.qd = banner_active;
                    server.j();
                    message += "Database updated\r\n";

                    ServerBase s = this.srv.FindServerByPort(server_id);

                    if (s != null)
                    {
                        try
                        {
                            s.SaveData();
                            if (!s.IsPassive())
                            {
                                if (server.qd)
                                {
                                    ((ClientServer)s).Broadcast(CommandBuilder.afx(server.qb, server.qc));
                                }
                                else
                                {
                                    ((ClientServer)s).Broadcast(CommandBuilder.afx("", ""));
                                }
                            }
                            message += "Change broadcasted to clients\r\n";
                        }
                        catch (Exception e)
                        {
                            SvServer.LogException(null);
                            srv.GetLog().ws(0, "Webservice::serverSetBanner() : " + e.Message);
                            errors += e.Message + CR_LF;
                        }
                    }
                }
                else
                {
                    message += "No changes to previous banner\r\n";
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverSetBanner() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Copies a stored server under a new name and port. The source record is loaded, pi, pl
        /// and pm are replaced, and qh() stores it as a new record. All other fields, including the
        /// password and pn, therefore come from the source. The copy is started only when the
        /// source's pn is true.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverClone(int server_id, string name, int port, ref int newserver_id, ref string message, ref string errors)
        {
            try
            {
                if (!this.ValidateIntRange("Port", port, 1000, 65535, ref errors)) return false;
                if (!this.ValidateStringLength("Name", name, 1, 50, ref errors)) return false;

                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                // qi is called on the loaded source record with the new port; a true result stops
                // the clone before anything is written.
                if (server.qi(port))
                {
                    errors += "A Server already runs on that port!\r\n";
                    return false;
                }
                server.pi = name;
                server.pl = DateTime.Now;
                server.pm = port;
                try
                {
                    newserver_id = server.qh();
                    message += "Server created\r\n";
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().ws(0, "Webservice::serverClone() : " + e.Message);
                    errors += "Could not create server\r\n";
                    return false;
                }
                try
                {
                    if (server.pn)
                    {
                        this.srv.CreateServer(newserver_id);
                    }
                    message += "Server started\r\n";
                    return true;
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().ws(0, "Webservice::serverClone() : " + e.Message);
                    errors += "Server could not start\r\n";
                    return false;
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverClone() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Deletes a server and everything stored for it in two phases. The first makes sure a live
        /// instance exists, starting one if needed, so it can call C with the server id and c with
        /// each user's qm. The server is then marked inactive and stopped. The second removes
        /// stored data table by table and the server record last. A failure in either phase returns
        /// false, and the steps already done stay done.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverDelete(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                message += "Trying to find server...\r\n";
                ServerBase server = srv.FindServerByPort(server_id);
                // A stopped server is started only so the live calls below have an instance to
                // work on; when CreateServer returns false the delete ends before any data is
                // removed.
                if (server == null)
                {
                    message += "Server not running. Attempting start...\r\n";
                    if (!srv.CreateServer(server_id))
                    {
                        errors += "Server could not start\r\n";
                        return false;
                    }
                    // The lookup is repeated because CreateServer returns only a bool, not the
                    // instance.
                    server = srv.FindServerByPort(server_id);
                    if (server == null)
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                message += "Cleaning plugin data...\r\n";
                server.C(server_id);
                List<D> users = D.rm(this.srv.GetDatabase(), server_id);
                foreach (D obj in users)
                {
                    server.c(obj.qm);
                }

                message += "Stopping server...\r\n";

                // pn is saved false before stopping, so a failure from this point on leaves the
                // server marked inactive.
                LoginInfo server_deactivate = new LoginInfo(this.srv.GetDatabase(), server_id);
                server_deactivate.pn = false;
                server_deactivate.j();
                this.srv.TryStopServer(server_id, true);
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }

            // The second phase has its own try, so its failures are reported after the server has
            // already been stopped.
            try
            {
                message += "Deleting plugin entries...\r\n";
                List<PluginEntry> pluginlist = PluginEntry.ol(srv.GetDatabase(), server_id);
                foreach (PluginEntry plugin in pluginlist)
                {
                    plugin.J();
                }
                message += "Deleting files...\r\n";
                List<PluginFile> filelist = PluginFile.bds(srv.GetDatabase(), server_id);
                foreach (PluginFile file in filelist)
                {
                    // The path is relative to the process working directory and built from nb and
                    // nc. File.Delete ignores a missing file but throws for a missing directory,
                    // and that ends the remaining deletions.
                    System.IO.File.Delete("pluginfiles/" + file.nb + "/" + file.nc);
                    file.J();
                }
                message += "Deleting roles...\r\n";
                List<Role> rolelist = Role.bdv(srv.GetDatabase(), server_id);
                foreach (Role role in rolelist)
                {
                    // For each role, rw and RolePermission.pe are called with its oo before J() is
                    // called on the role itself.
                    RoleAssignmentStore.rw(srv.GetDatabase(), role.oo);
                    RolePermission.pe(srv.GetDatabase(), role.oo);
                    role.J();
                }
                message += "Deleting user registrations...\r\n";
                Authenticator.bec(srv.GetDatabase(), server_id);
                message += "Deleting virtual channels...\r\n";
                List<VirtualChannel> virtualserverlist = VirtualChannel.sk(srv.GetDatabase(), server_id);
                // Each virtual channel's se goes to FileStore.su before bee runs for the server,
                // because the list read beforehand is the only source of those values.
                foreach (VirtualChannel vc in virtualserverlist)
                {
                    FileStore.su(srv.GetDatabase(), vc.se);
                }
                VirtualChannel.bee(srv.GetDatabase(), server_id);
                message += "Deleting users...\r\n";
                D.rk(srv.GetDatabase(), server_id);
                message += "Deleting voicegroups...\r\n";
                List<VoiceGroup2> vglist = VoiceGroup2.bek(srv.GetDatabase(), server_id);
                foreach (VoiceGroup2 vg in vglist)
                {
                    // Subscriptions are cleared per voice group sv before the bulk tg call, using
                    // the list read while the groups still exist.
                    Subscription.tp(srv.GetDatabase(), vg.sv);
                }
                VoiceGroup2.tg(srv.GetDatabase(), server_id);
                message += "Deleting channels...\r\n";
                List<Channel2> chanlist = Channel2.bdo(srv.GetDatabase(), server_id);
                foreach (Channel2 chan in chanlist)
                {
                    // Channel bans are cleared per channel ll before the two-argument Channel2.mg
                    // call for the server, again from a list read first.
                    ChannelBan.mr(srv.GetDatabase(), chan.ll);
                }
                Channel2.mg(srv.GetDatabase(), server_id);
                message += "Deleting bans...\r\n";
                Bans.bdl(srv.GetDatabase(), server_id);
                message += "Deleting codecs...\r\n";
                ChannelToken.mx(srv.GetDatabase(), server_id);
                message += "Deleting server...\r\n";
                // A fresh LoginInfo calls the qh overload that takes an id; the parameterless qh
                // returns a new id in serverCreate and serverClone.
                LoginInfo delserver = new LoginInfo(srv.GetDatabase());
                delserver.qh(server_id);
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Writes servers as CSV, running ones first. Each running instance gives a row from its
        /// in-memory GetData() plus GetServerType() in the fifth column. Its id is then taken out
        /// of the database list, so the second loop writes only servers with no live instance, with
        /// 0 in that column. Booleans print as True or False, HasPassword comes from pk being
        /// non-empty, and only text fields pass through csvEscape.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverList(ref string message, ref string errors)
        {
            try
            {
                List<LoginInfo> serverlist = LoginInfo.bdx(this.srv.GetDatabase());
                List<ServerBase> runningservers = this.srv.CopyServers();
                message += "\"ID\",\"Name\",\"Description\",\"MaxUsers\",\"Users\",\"Port\",\"DateCreated\",\"HomepageUrl\",\"BannerActive\",\"BannerURL\",\"BannerLinkURL\",\"DefaultCodec\",\"DefaultQuality\",\"Register\",\"ListOnSvNetwork\",\"MaintenanceModeActive\",\"MaintenanceModeMessage\",\"MaintenanceModeAltServer\",\"RedirectActive\",\"RedirectAddress\",\"NoAnonymous\",\"AnonRole\",\"RegRole\",\"HasPassword\",\"Active\"\r\n";
                foreach (ServerBase running in runningservers)
                {
                    LoginInfo server = running.GetData();
                    message += "\"" + server.pg + "\",\"" + Tools.csvEscape(server.pi) + "\",\"" + Tools.csvEscape(server.pj) + "\",\"" + server.ph + "\",\"" + running.GetServerType() + "\",\"" + server.pm + "\",\"" + server.pl + "\",\"" + Tools.csvEscape(server.pp) + "\",\"" + server.qd + "\",\"" + Tools.csvEscape(server.qb) + "\",\"" + Tools.csvEscape(server.qc) + "\",\"" + Tools.csvEscape(server.pv) + "\",\"" + server.pu + "\",\"" + server.pq + "\",\"" + server.pr + "\",\"" + server.pw + "\",\"" + Tools.csvEscape(server.px) + "\",\"" + Tools.csvEscape(server.py) + "\",\"" + server.qa + "\",\"" + Tools.csvEscape(server.pz) + "\",\"" + server.po + "\",\"" + server.ps + "\",\"" + server.pt + "\",\"" + (server.pk.Length > 0) + "\",\"" + server.pn + "\"" + CR_LF;
                    // Searching from the end and breaking right after RemoveAt takes out one
                    // database entry per running server, so that server is not written a second
                    // time.
                    for (int i = serverlist.Count - 1; i >= 0; i--)
                    {
                        if (serverlist[i].pg == server.pg)
                        {
                            serverlist.RemoveAt(i);
                            break;
                        }
                    }
                }
                foreach (LoginInfo server in serverlist)
                {
                    message += "\"" + server.pg + "\",\"" + Tools.csvEscape(server.pi) + "\",\"" + Tools.csvEscape(server.pj) + "\",\"" + server.ph + "\",\"0\",\"" + server.pm + "\",\"" + server.pl + "\",\"" + Tools.csvEscape(server.pp) + "\",\"" + server.qd + "\",\"" + Tools.csvEscape(server.qb) + "\",\"" + Tools.csvEscape(server.qc) + "\",\"" + Tools.csvEscape(server.pv) + "\",\"" + server.pu + "\",\"" + server.pq + "\",\"" + server.pr + "\",\"" + server.pw + "\",\"" + Tools.csvEscape(server.px) + "\",\"" + Tools.csvEscape(server.py) + "\",\"" + server.qa + "\",\"" + Tools.csvEscape(server.pz) + "\",\"" + server.po + "\",\"" + server.ps + "\",\"" + server.pt + "\",\"" + (server.pk.Length > 0) + "\",\"" + server.pn + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::serverStats() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Creates an account with the name, the password as given, the admin flag and the server
        /// id, and returns rn()'s result as newuser_id. A server id of 0 skips the existence check;
        /// any other id must pass qf. The three-argument D.rk must report no clash for the name and
        /// server id. Unlike serverCreate, the password is stored without Crypt.md5 and without
        /// ValidateMd5Field.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool userCreate(string name, string password, bool isadmin, int server_id, ref int newuser_id, ref string message, ref string errors)
        {
            try
            {
                if (server_id != 0)
                {
                    if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                // This rk overload takes name and server id; a true result is reported as "User
                // exists already", and nothing is written.
                if (D.rk(this.srv.GetDatabase(), name, server_id))
                {
                    errors += "User exists already\r\n";
                    return false;
                }
                D account = new D(this.srv.GetDatabase());
                account.qn = name;
                account.qo = password;
                account.qp = DateTime.Now;
                account.qr = isadmin;
                account.qv = server_id;
                newuser_id = account.rn();
                message += "User created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::userCreate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Loads the account by user_id and checks with the four-argument D.rk that its current
        /// name does not clash on the target server. It then replaces qr, qo, qs and qv and saves
        /// with j(). The name itself stays unchanged. qs, which userList prints as IsAnonymous, is
        /// reset to false on every successful call.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool userModify(int user_id, string password, bool isadmin, int server_id, ref string message, ref string errors)
        {
            try
            {
                if (server_id != 0)
                {
                    if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                D account = new D(this.srv.GetDatabase(), user_id);
                if (D.rk(this.srv.GetDatabase(), account.qn, user_id, server_id))
                {
                    errors += "User exists already\r\n";
                    return false;
                }
                account.qr = isadmin;
                account.qo = password;
                account.qs = false;
                account.qv = server_id;
                // Save failures get the generic "Could not update user" line, and the exception
                // text goes only to the log.
                try
                {
                    account.j();
                    message += "User updated\r\n";
                    return true;
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().ws(0, "Webservice::userModify() : " + e.Message);
                    errors += "Could not update user\r\n";
                    return false;
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::userModify() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Removes an account and its data in a fixed order: role assignments, plugin files on disk
        /// and their rows, channel bans, registrations, and virtual channels with their file
        /// stores. The account itself goes last through rn(user_id). The account object is built
        /// before any deletion starts, so a failure there stops the call with nothing removed.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool userDelete(int user_id, ref string message, ref string errors)
        {
            try
            {
                D account = new D(this.srv.GetDatabase(), user_id);
                message += "Deleting user roles...\r\n";
                RoleAssignmentStore.rx(srv.GetDatabase(), user_id);
                message += "Deleing user files...\r\n";
                // ni returns the user's files; each file is deleted from disk under
                // pluginfiles/nb/nc before J() is called on its row, as in serverDelete.
                List<PluginFile> filelist = PluginFile.ni(srv.GetDatabase(), user_id);
                foreach (PluginFile file in filelist)
                {
                    System.IO.File.Delete("pluginfiles/" + file.nb + "/" + file.nc);
                    file.J();
                }
                message += "Cleaning user channel bans...\r\n";
                ChannelBan.ms(this.srv.GetDatabase(), user_id);
                message += "Deleting user registrations...\r\n";
                Authenticator.sc(this.srv.GetDatabase(), user_id);
                message += "Deleting user virtual channels...\r\n";
                // The virtual channel list is read before so runs, so each se is still available
                // for FileStore.su.
                List<VirtualChannel> virtuallist = VirtualChannel.bed(srv.GetDatabase(), user_id);
                foreach (VirtualChannel vc in virtuallist)
                {
                    FileStore.su(this.srv.GetDatabase(), vc.se);
                }
                VirtualChannel.so(srv.GetDatabase(), user_id);
                message += "Deleting account...\r\n";
                account.rn(user_id);
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::userDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Copies a user to another server. The new name must be 1 to 50 characters, the password
        /// empty or 32 characters, the target server must exist, and SelectById must load the
        /// source. The loaded object is reused: server, dates, qu, name, qt and password are
        /// replaced, and rn() stores it as the new account. Then the source's roles are handed to
        /// the new user, with channel 0 for each assignment.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool userClone(int user_id, int server_id, string newname, string newpassword, ref int newuser_id, ref string message, ref string errors)
        {
            try
            {
                if (!this.ValidateStringLength("Newname", newname, 1, 50, ref errors)) return false;
                if (!this.ValidateMd5Field("Newpassword", newpassword, ref errors)) return false;

                if (!LoginInfo.qf(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server not found!\r\n";
                    return false;
                }
                D account = new D(this.srv.GetDatabase());
                if (!account.SelectById(user_id))
                {
                    errors += "User not found!\r\n";
                    return false;
                }
                message += "Creating new user...\r\n";
                account.qv = server_id;
                account.qp = DateTime.Now;
                account.qq = DateTime.Now;
                // qu and qt are cleared for the copy; userList prints them as IPAddress and
                // Nickname.
                account.qu = "";
                account.qn = newname;
                account.qt = "";
                account.qo = newpassword;
                newuser_id = account.rn();
                message += "Creating roles...\r\n";
                // Example: the source holds R1 on server 5, R2 with oq 0, and R3 on server 7 with
                // os 0, and is cloned to server 5. R1 and R2 are assigned by their existing ids.
                // R3 is recreated on server 5 with its name and a copy of each permission row, and
                // that new id is assigned.
                List<Role> roles = RoleAssignmentStore.ru(this.srv.GetDatabase(), user_id);
                foreach (Role role in roles)
                {
                    int newroleid = 0;
                    if (role.oq == server_id || role.oq == 0)
                    {
                        newroleid = role.oo;
                    }
                    else
                    {
                        // Roles from another server with a nonzero os are neither copied nor
                        // assigned.
                        if (role.os != 0) continue;
                        Role newrole = new Role(this.srv.GetDatabase());
                        newrole.oq = server_id;
                        newrole.op = role.op;
                        newroleid = newrole.ov();
                        List<RolePermission> permissions = RolePermission.pc(this.srv.GetDatabase(), role.oo);
                        foreach (RolePermission p in permissions)
                        {
                            RolePermission newp = new RolePermission(this.srv.GetDatabase());
                            newp.pb = p.pb;
                            newp.pa = p.pa;
                            newp.oz = p.oz;
                            newp.oy = newroleid;
                            newp.I();
                        }
                    }
                    RoleAssignmentStore.rt(this.srv.GetDatabase(), newuser_id, newroleid, 0);
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::userClone() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Writes the accounts of one server as CSV, qm through qu in header order. Only qn, qt and
        /// qu are escaped; qp and qq print in DateTime's default format and the flags as True or
        /// False. An empty result is just the header line.
        /// </summary>
        [SoapMethod]
        [PlainMarkerTwo]
        public bool userList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<D> accounts = D.rm(srv.GetDatabase(), server_id);
                message += "\"ID\",\"Name\",\"Nickname\",\"Active\",\"Expires\",\"DateExpires\",\"DateCreated\",\"LastOnline\",\"External\",\"IsAdmin\",\"IsAnonymous\",\"ServerID\",\"IPAddress\"\r\n";
                foreach (D user in accounts)
                {
                    message += "\"" + user.qm + "\",\"" + Tools.csvEscape(user.qn) + "\",\"" + Tools.csvEscape(user.qt) + "\",\"" + user.qx + "\",\"" + user.qy + "\",\"" + user.qz + "\",\"" + user.qp + "\",\"" + user.qq + "\",\"" + user.qw + "\",\"" + user.qr + "\",\"" + user.qs + "\",\"" + user.qv + "\",\"" + Tools.csvEscape(user.qu) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().ws(0, "Webservice::userList() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        /// <summary>
        /// Every SOAP method reaches the database, the log and the live servers through srv, so it
        /// has to refer to a working server host; user_id starts at 0.
        /// </summary>
        public SoapApi(SvServer srv)
        {
            this.srv = srv;
            this.user_id = 0;
        }
    }
}
