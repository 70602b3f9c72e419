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
    class SoapApi
    {
        const string CR_LF = "\r\n";
        SvServer srv;
        int user_id;

        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecAdd(int server_id, string codecname, int quality, string qualityname, ref string message, ref string errors)
        {
            try
            {
                ChannelToken codec = new ChannelToken(srv.GetDatabase());
                if (codec.install(codecname, quality, server_id))
                {
                    errors += "Codec already installed!\r\n";
                    return false;
                }
                codec.codec = codecname;
                codec.quality = quality;
                codec.qualityname = qualityname;
                codec.server_id = server_id;
                codec.Insert();
                ServerBase server = srv.FindServerByPort(server_id);
                if (server != null)
                {
                    server.GetContext().Add(codec);
                    if (!server.IsPassive())
                    {
                        ((ClientServer)server).Broadcast(CommandBuilder.GenerateCodec(codec));
                    }
                }
                message += "Codec added\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::codecAdd() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecRemove(int server_id, string codecname, int quality, ref string message, ref string errors)
        {
            try
            {
                ChannelToken codec = new ChannelToken(srv.GetDatabase());
                if (!codec.install(codecname, quality, server_id))
                {
                    errors += "Codec not installed!\r\n";
                    return false;
                }
                List<Channel2> voicegroups = Channel2.All(srv.GetDatabase(), server_id);
                foreach (Channel2 group in voicegroups)
                {
                    if (group.codec == codecname && group.codec_quality == quality)
                    {
                        errors += "Codec is in use!\r\n";
                        return false;
                    }
                }
                codec.delete(codecname, quality, server_id);
                ServerBase server = srv.FindServerByPort(server_id);

                if (server != null)
                {
                    server.GetContext().Remove(codecname, quality);

                    if (!server.IsPassive())
                    {
                        ((ClientServer)server).Broadcast(CommandBuilder.GenerateCodecIdentifier(codecname, quality));
                    }
                }

                message += "Codec removed\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::codecRemove() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecRemoveAllQualities(int server_id, string codecname, ref string message, ref string errors)
        {
            try
            {
                List<ChannelToken> codecs = ChannelToken.All(srv.GetDatabase(), server_id);
                foreach (ChannelToken codec in codecs)
                {
                    if (codec.codec == codecname)
                    {
                        this.codecRemove(server_id, codecname, codec.quality, ref message, ref errors);
                    }
                }
                message += "All qualities removed\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::codecRemoveAllQualities() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecReplace(int server_id, string oldcodecname, int oldquality, string newcodecname, int newquality, ref string message, ref string errors)
        {
            try
            {
                Channel2.Replace(this.srv.GetDatabase(), server_id, oldcodecname, oldquality, newcodecname, newquality);
                ServerBase s = this.srv.FindServerByPort(server_id);

                if (s != null)
                {
                    s.GetContext().Update();

                    if (!s.IsPassive())
                    {
                        ClientServer cs = (ClientServer)s;
                        lock (cs.ClientPool)
                        {

                            foreach (ChannelLink c in cs.ClientPool)
                            {
                                Channel2 v = c.GetVoicegroup();
                                if (v.codec == oldcodecname && v.codec_quality == oldquality)
                                {
                                    v.codec = newcodecname;
                                    v.codec_quality = newquality;
                                }
                            }
                        }

                        cs.Broadcast(CommandBuilder.GenerateCodecReplacement(oldcodecname, oldquality, newcodecname, newquality));
                    }
                }

                message += "Codec replaced\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::codecReplace() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool codecList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<ChannelToken> codecs = ChannelToken.All(srv.GetDatabase(), server_id);
                message += "\"ID\",\"Quality\",\"QualityName\"\r\n";
                foreach (ChannelToken codec in codecs)
                {
                    message += "\"" + codec.codec + "\",\"" + codec.quality + "\",\"" + Tools.csvEscape(codec.qualityname) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::codecList() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        public bool ValidateStringLength(string fieldname, string field, int minlen, int maxlen, ref string errors)
        {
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
                if (PluginEntry.PluginActive(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' already active" + CR_LF;
                    return false;
                }
                PluginEntry plugin = new PluginEntry(srv.GetDatabase());
                plugin.quota = 0;
                plugin.server_id = server_id;
                plugin.plugin_id = plugin_id;
                plugin.Insert();
                ServerBase s = srv.FindServerByPort(server_id);
                
                if (s != null)
                {
                    s.StartPlugin(plugin_id);
                    if (!s.IsPassive())
                    {
                        ((ClientServer)s).Broadcast(CommandBuilder.GeneratePlugin(plugin_id));
                    }
                }

                message += "Plugin '" + plugin_id + "' activated" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::pluginActivate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginDeactivate(int server_id, string plugin_id, ref string message, ref string errors)
        {
            try
            {
                if (!PluginEntry.PluginActive(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' not active" + CR_LF;
                    return false;
                }
                PluginEntry.Delete(srv.GetDatabase(), plugin_id, server_id);
                ServerBase s = srv.FindServerByPort(server_id);
                if (s != null)
                {
                    s.StopPlugin(plugin_id);
                    if (!s.IsPassive())
                    {
                        ((ClientServer)s).Broadcast(CommandBuilder.GenerateRemovePlugin(plugin_id));
                    }
                }
                message += "Plugin '" + plugin_id + "' deactivated" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::pluginDeactivate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginSetQuota(int server_id, string plugin_id, int quota, ref string message, ref string errors)
        {
            try
            {
                if (!PluginEntry.PluginActive(srv.GetDatabase(), plugin_id, server_id))
                {
                    errors += "Plugin '" + plugin_id + "' not active" + CR_LF;
                    return false;
                }
                PluginEntry plugin = new PluginEntry(srv.GetDatabase(), plugin_id, server_id);
                plugin.quota = quota < 0 ? 0 : quota;
                plugin.Save();
                message += "Quota of '" + plugin_id + "' updated to '" + quota + "'" + CR_LF;
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::pluginSetQuota() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool pluginList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<PluginEntry> plugins = PluginEntry.All(srv.GetDatabase(), server_id);
                message += "\"ID\",\"FileQuota\",\"UsedQuota\"\r\n";
                foreach (PluginEntry p in plugins)
                {
                    message += "\"" + Tools.csvEscape(p.plugin_id) + "\",\"" + p.quota + "\",\"" + p.usedquota + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::pluginSetQuota() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleFind(string name, int server_id, ref int role_id, ref string message, ref string errors)
        {
            try
            {
                List<Role> roles = Role.All(srv.GetDatabase(), server_id);
                foreach (Role r in roles)
                {
                    if (r.name == name)
                    {
                        role_id = r.id;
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
                srv.GetLog().LogMessage(0, "Webservice::roleFind() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleCreate(string name, int server_id, ref int newrole_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(srv.GetDatabase(), server_id))
                {
                    errors += "Server not found!\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase());
                role.server_id = server_id;
                role.name = name;
                newrole_id = role.Create();
                message += "Role created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleCreate() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleModify(int role_id, string name, ref string message, ref string errors)
        {
            try
            {
                if (!Role.exist(this.srv.GetDatabase(), role_id))
                {
                    errors += "Role not found\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase(), role_id);
                role.name = name;
                role.Save();
                message += "Role updated\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleModify() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleDelete(int role_id, ref string message, ref string errors)
        {
            try
            {
                if (!Role.exist(this.srv.GetDatabase(), role_id))
                {
                    errors += "Role not found\r\n";
                    return false;
                }
                Role role = new Role(srv.GetDatabase(), role_id);
                ClientServer s = null;
                ServerBase server = srv.FindServerByPort(role.server_id);
                if (server != null && !server.IsPassive())
                {
                    s = (ClientServer)server;
                }
                List<int> channels = RoleAssignmentStore.ChannelsRoleIsAssignedTo(srv.GetDatabase(), role_id, role.server_id);
                foreach (int channel_id in channels)
                {
                    try
                    {
                        if (s != null)
                        {
                            ClientConnection2 c = s.GetClientById(channel_id);
                            if (c != null)
                            {
                                RoleAssignmentStore.Revoke(srv.GetDatabase(), channel_id, role_id);
                                c.UpdateChannelAccess(true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        SvServer.LogException(null);
                        string error = "Could not revoke role from '" + channel_id + "' : " + e.Message;
                        errors += error + CR_LF;
                        srv.GetLog().LogMessage(0, "Webservice::roleDelete() : " + error);
                    }
                }
                role.Delete();
                message += "Role deleted\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleAssign(int role_id, int user_id, int channel_id, ref string message, ref string errors)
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
                if (!AccessControl.IsUserRegistered(this.srv.GetDatabase(), user_id, r.server_id))
                {
                    errors += "User not registered on server!\r\n";
                    return false;
                }
                if (channel_id != 0)
                {
                    if (!Channel2.exists(this.srv.GetDatabase(), r.server_id, channel_id))
                    {
                        errors += "Channel not found!\r\n";
                        return false;
                    }
                }
                RoleAssignmentStore.Assign(this.srv.GetDatabase(), user_id, role_id, channel_id);
                ServerBase server = srv.FindServerByPort(r.server_id);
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
                message += "Role assigned\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleAssign() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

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
                if (!AccessControl.IsUserRegistered(this.srv.GetDatabase(), user_id, r.server_id))
                {
                    errors += "User not registered on server!\r\n";
                    return false;
                }
                RoleAssignmentStore.Revoke(this.srv.GetDatabase(), user_id, role_id, channel_id);
                ServerBase server = srv.FindServerByPort(r.server_id);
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
                srv.GetLog().LogMessage(0, "Webservice::roleRevoke() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleSetPermission(int role_id, string permission_name, int assign, int execute, ref string message, ref string errors)
        {
            try
            {
                if (!Role.exist(this.srv.GetDatabase(), role_id))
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
                if (RolePermission.Exists(this.srv.GetDatabase(), role_id, perm.perm_id))
                {
                    RolePermission p = new RolePermission(srv.GetDatabase(), role_id, perm.perm_id);
                    p.assign = assign;
                    p.execute = execute;
                    p.Save();
                }
                else
                {
                    RolePermission p = new RolePermission(srv.GetDatabase());
                    p.role_id = role_id;
                    p.perm_id = perm.perm_id;
                    p.assign = assign;
                    p.execute = execute;
                    p.Insert();
                }
                message += "Permission set\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleSetPermission() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool roleList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<Role> roles = Role.All(srv.GetDatabase(), server_id);
                PermissionDefinition.Load(srv.GetDatabase());
                message += "\"ID\",\"Name\",\"Permission(Execute, Assign)\"\r\n";
                foreach (Role role in roles)
                {
                    string perms = "";
                    List<RolePermission> pp = RolePermission.All(this.srv.GetDatabase(), role.id);
                    foreach (RolePermission p in pp)
                    {
                        PermissionDefinition perm = PermissionRegistry.GetById(p.perm_id);
                        if (perm != null)
                        {
                            perms += "" + perm.perm + "(" + p.execute + "," + p.assign + ");";
                        }
                    }
                    perms = perms.TrimEnd(';');
                    message += "\"" + role.id + "\",\"" + Tools.csvEscape(role.name) + "\",\"" + Tools.csvEscape(perms) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::roleList() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverStart(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist" + CR_LF;
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                server.Active = true;
                server.Save();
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
                srv.GetLog().LogMessage(0, "Webservice::serverStart() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverStop(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist" + CR_LF;
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                server.Active = false;
                server.Save();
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
                srv.GetLog().LogMessage(0, "Webservice::serverStop() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverReload(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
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
                srv.GetLog().LogMessage(0, "Webservice::serverReload() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreate(string name, string description, string password, int max_users, int port,
            bool no_anonymous, bool active, string homepage, bool register, bool list_on_svn,
            ref int newserver_id, ref string message, ref string errors)
        {
            try
            {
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

                if (server.existsRunningPort(port))
                {
                    errors += "A server is already running on this port!\r\n";
                    return false;
                }

                server.max_users = max_users;
                server.name = name;
                server.description = description;
                server.password = password;
                server.date_created = DateTime.Now;
                server.port = port;
                server.no_anonymous = no_anonymous;
                server.Active = true;
                server.homepage_url = homepage;
                server.register = register;
                server.list_on_sv_network = list_on_svn;
                server.anon_role = 0;

                try
                {
                    newserver_id = server.Create();

                    message += "Server created\r\n";
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    throw new Exception(e.Message);
                }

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
                srv.GetLog().LogMessage(0, "Webservice::serverCreate() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreateDefaultRoles(int server_id, string roles, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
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
                srv.GetLog().LogMessage(0, "Webservice::serverCreateDefaultRoles() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverCreateDefaultChannels(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                RuleApplier.ApplyRules(srv, server_id, 0, server.def_codec, server.def_codec_quality);
                message += "Channels created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverCreateDefaultChannels() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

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

                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }

                if (LoginInfo.existsRunningPort(this.srv.GetDatabase(), port, server_id))
                {
                    errors += "Port is in use\r\n";
                    return false;
                }

                server = new LoginInfo(this.srv.GetDatabase(), server_id);

                int diff = max_users - server.max_users;

                if (diff > 0)
                {
                    int limit = srv.GetLimits().GetSlotLimit();
                    if (limit >= 0)
                    {
                        if (this.srv.CountUsersOnline() + diff > limit)
                        {
                            errors += "Slotlimit exceeded\r\n";
                            return false;
                        }
                    }
                }

                if (port != server.port)
                {
                    restart = true;
                }
                if (active != server.Active)
                {
                    newport = true;
                }

                server.max_users = max_users;
                server.name = name;
                server.description = description;
                server.port = port;
                server.no_anonymous = no_anonymous;
                server.Active = active;
                server.homepage_url = homepage;
                server.register = register;
                server.list_on_sv_network = list_on_svn;

                try
                {
                    server.Save();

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
                    srv.GetLog().LogMessage(0, "Webservice::serverModify() : " + e.Message);

                    throw;
                }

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
                            srv.GetLog().LogMessage(0, "Webservice::serverModify() : " + e.Message);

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
                            srv.GetLog().LogMessage(0, "HifParser::server_modify() : " + e.Message);

                            throw;
                        }
                    }
                }
                else if (restart)
                {
                    try
                    {
                        srv.TryStopServer(server_id, true);
                        message += "Server stopped\r\n";
                    }
                    catch (Exception e)
                    {
                        SvServer.LogException(e);
                        errors += "Server could not stop\r\n";
                        srv.GetLog().LogMessage(0, "Webservice::serverModify() : " + e.Message);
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
                        srv.GetLog().LogMessage(0, "Webservice::serverModify() : " + e.Message);
                        throw;
                    }
                }

                this.srv.KickServer(server_id);
                message += "Server registered\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverModify() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverSetBanner(int server_id, bool banner_active, string banner_url, string banner_link_url, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = null;
                server = new LoginInfo(this.srv.GetDatabase(), server_id);
                if (banner_url != server.banner_url || banner_link_url != server.banner_link_url || banner_active != server.banner_active)
                {
                    server.banner_url = banner_url;
                    server.banner_link_url = banner_link_url;
                    server.banner_active = banner_active;
                    server.Save();
                    message += "Database updated\r\n";

                    ServerBase s = this.srv.FindServerByPort(server_id);

                    if (s != null)
                    {
                        try
                        {
                            s.SaveData();
                            if (!s.IsPassive())
                            {
                                if (server.banner_active)
                                {
                                    ((ClientServer)s).Broadcast(CommandBuilder.GenerateBanner(server.banner_url, server.banner_link_url));
                                }
                                else
                                {
                                    ((ClientServer)s).Broadcast(CommandBuilder.GenerateBanner("", ""));
                                }
                            }
                            message += "Change broadcasted to clients\r\n";
                        }
                        catch (Exception e)
                        {
                            SvServer.LogException(null);
                            srv.GetLog().LogMessage(0, "Webservice::serverSetBanner() : " + e.Message);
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
                srv.GetLog().LogMessage(0, "Webservice::serverSetBanner() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverClone(int server_id, string name, int port, ref int newserver_id, ref string message, ref string errors)
        {
            try
            {
                if (!this.ValidateIntRange("Port", port, 1000, 65535, ref errors)) return false;
                if (!this.ValidateStringLength("Name", name, 1, 50, ref errors)) return false;

                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                LoginInfo server = new LoginInfo(this.srv.GetDatabase(), server_id);
                if (server.existsRunningPort(port))
                {
                    errors += "A Server already runs on that port!\r\n";
                    return false;
                }
                server.name = name;
                server.date_created = DateTime.Now;
                server.port = port;
                try
                {
                    newserver_id = server.Create();
                    message += "Server created\r\n";
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().LogMessage(0, "Webservice::serverClone() : " + e.Message);
                    errors += "Could not create server\r\n";
                    return false;
                }
                try
                {
                    if (server.Active)
                    {
                        this.srv.CreateServer(newserver_id);
                    }
                    message += "Server started\r\n";
                    return true;
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().LogMessage(0, "Webservice::serverClone() : " + e.Message);
                    errors += "Server could not start\r\n";
                    return false;
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverClone() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverDelete(int server_id, ref string message, ref string errors)
        {
            try
            {
                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server does not exist\r\n";
                    return false;
                }
                message += "Trying to find server...\r\n";
                ServerBase server = srv.FindServerByPort(server_id);
                if (server == null)
                {
                    message += "Server not running. Attempting start...\r\n";
                    if (!srv.CreateServer(server_id))
                    {
                        errors += "Server could not start\r\n";
                        return false;
                    }
                    server = srv.FindServerByPort(server_id);
                    if (server == null)
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                message += "Cleaning plugin data...\r\n";
                server.NotifyServerDeleted(server_id);
                List<AccessControl> users = AccessControl.AllByServer(this.srv.GetDatabase(), server_id);
                foreach (AccessControl obj in users)
                {
                    server.NotifyUserDeleted(obj.user_id);
                }

                message += "Stopping server...\r\n";

                LoginInfo server_deactivate = new LoginInfo(this.srv.GetDatabase(), server_id);
                server_deactivate.Active = false;
                server_deactivate.Save();
                this.srv.TryStopServer(server_id, true);
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }

            try
            {
                message += "Deleting plugin entries...\r\n";
                List<PluginEntry> pluginlist = PluginEntry.All(srv.GetDatabase(), server_id);
                foreach (PluginEntry plugin in pluginlist)
                {
                    plugin.Delete();
                }
                message += "Deleting files...\r\n";
                List<PluginFile> filelist = PluginFile.All(srv.GetDatabase(), server_id);
                foreach (PluginFile file in filelist)
                {
                    System.IO.File.Delete("pluginfiles/" + file.plugin_id + "/" + file.filename);
                    file.Delete();
                }
                message += "Deleting roles...\r\n";
                List<Role> rolelist = Role.All(srv.GetDatabase(), server_id);
                foreach (Role role in rolelist)
                {
                    RoleAssignmentStore.DeleteByRole(srv.GetDatabase(), role.id);
                    RolePermission.DeleteByRole(srv.GetDatabase(), role.id);
                    role.Delete();
                }
                message += "Deleting user registrations...\r\n";
                Authenticator.CleanupByServer(srv.GetDatabase(), server_id);
                message += "Deleting virtual channels...\r\n";
                List<VirtualChannel> virtualserverlist = VirtualChannel.AllByServer(srv.GetDatabase(), server_id);
                foreach (VirtualChannel vc in virtualserverlist)
                {
                    FileStore.Delete(srv.GetDatabase(), vc.virtual_id);
                }
                VirtualChannel.DeleteByServer(srv.GetDatabase(), server_id);
                message += "Deleting users...\r\n";
                AccessControl.CleanupByServer(srv.GetDatabase(), server_id);
                message += "Deleting voicegroups...\r\n";
                List<VoiceGroup2> vglist = VoiceGroup2.All(srv.GetDatabase(), server_id);
                foreach (VoiceGroup2 vg in vglist)
                {
                    Subscription.Delete(srv.GetDatabase(), vg.id);
                }
                VoiceGroup2.Delete(srv.GetDatabase(), server_id);
                message += "Deleting channels...\r\n";
                List<Channel2> chanlist = Channel2.All(srv.GetDatabase(), server_id);
                foreach (Channel2 chan in chanlist)
                {
                    ChannelAccess.Delete(srv.GetDatabase(), chan.uid);
                }
                Channel2.Delete(srv.GetDatabase(), server_id);
                message += "Deleting bans...\r\n";
                Bans.CleanupByServer(srv.GetDatabase(), server_id);
                message += "Deleting codecs...\r\n";
                ChannelToken.Delete(srv.GetDatabase(), server_id);
                message += "Deleting server...\r\n";
                LoginInfo delserver = new LoginInfo(srv.GetDatabase());
                delserver.Delete(server_id);
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool serverList(ref string message, ref string errors)
        {
            try
            {
                List<LoginInfo> serverlist = LoginInfo.All(this.srv.GetDatabase());
                List<ServerBase> runningservers = this.srv.CopyServers();
                message += "\"ID\",\"Name\",\"Description\",\"MaxUsers\",\"Users\",\"Port\",\"DateCreated\",\"HomepageUrl\",\"BannerActive\",\"BannerURL\",\"BannerLinkURL\",\"DefaultCodec\",\"DefaultQuality\",\"Register\",\"ListOnSvNetwork\",\"MaintenanceModeActive\",\"MaintenanceModeMessage\",\"MaintenanceModeAltServer\",\"RedirectActive\",\"RedirectAddress\",\"NoAnonymous\",\"AnonRole\",\"RegRole\",\"HasPassword\",\"Active\"\r\n";
                foreach (ServerBase running in runningservers)
                {
                    LoginInfo server = running.GetData();
                    message += "\"" + server.id + "\",\"" + Tools.csvEscape(server.name) + "\",\"" + Tools.csvEscape(server.description) + "\",\"" + server.max_users + "\",\"" + running.GetServerType() + "\",\"" + server.port + "\",\"" + server.date_created + "\",\"" + Tools.csvEscape(server.homepage_url) + "\",\"" + server.banner_active + "\",\"" + Tools.csvEscape(server.banner_url) + "\",\"" + Tools.csvEscape(server.banner_link_url) + "\",\"" + Tools.csvEscape(server.def_codec) + "\",\"" + server.def_codec_quality + "\",\"" + server.register + "\",\"" + server.list_on_sv_network + "\",\"" + server.maintenance_mode + "\",\"" + Tools.csvEscape(server.maintenance_text_message) + "\",\"" + Tools.csvEscape(server.maintenance_alt_server_id) + "\",\"" + server.redirect_active + "\",\"" + Tools.csvEscape(server.redirect_address) + "\",\"" + server.no_anonymous + "\",\"" + server.anon_role + "\",\"" + server.reg_role + "\",\"" + (server.password.Length > 0) + "\",\"" + server.Active + "\"" + CR_LF;
                    for (int i = serverlist.Count - 1; i >= 0; i--)
                    {
                        if (serverlist[i].id == server.id)
                        {
                            serverlist.RemoveAt(i);
                            break;
                        }
                    }
                }
                foreach (LoginInfo server in serverlist)
                {
                    message += "\"" + server.id + "\",\"" + Tools.csvEscape(server.name) + "\",\"" + Tools.csvEscape(server.description) + "\",\"" + server.max_users + "\",\"0\",\"" + server.port + "\",\"" + server.date_created + "\",\"" + Tools.csvEscape(server.homepage_url) + "\",\"" + server.banner_active + "\",\"" + Tools.csvEscape(server.banner_url) + "\",\"" + Tools.csvEscape(server.banner_link_url) + "\",\"" + Tools.csvEscape(server.def_codec) + "\",\"" + server.def_codec_quality + "\",\"" + server.register + "\",\"" + server.list_on_sv_network + "\",\"" + server.maintenance_mode + "\",\"" + Tools.csvEscape(server.maintenance_text_message) + "\",\"" + Tools.csvEscape(server.maintenance_alt_server_id) + "\",\"" + server.redirect_active + "\",\"" + Tools.csvEscape(server.redirect_address) + "\",\"" + server.no_anonymous + "\",\"" + server.anon_role + "\",\"" + server.reg_role + "\",\"" + (server.password.Length > 0) + "\",\"" + server.Active + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::serverStats() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool userCreate(string name, string password, bool isadmin, int server_id, ref int newuser_id, ref string message, ref string errors)
        {
            try
            {
                if (server_id != 0)
                {
                    if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                if (AccessControl.existByName(this.srv.GetDatabase(), name, server_id))
                {
                    errors += "User exists already\r\n";
                    return false;
                }
                AccessControl account = new AccessControl(this.srv.GetDatabase());
                account.username = name;
                account.password = password;
                account.date_created = DateTime.Now;
                account.isadmin = isadmin;
                account.server_id = server_id;
                newuser_id = account.Create();
                message += "User created\r\n";
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::userCreate() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool userModify(int user_id, string password, bool isadmin, int server_id, ref string message, ref string errors)
        {
            try
            {
                if (server_id != 0)
                {
                    if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                    {
                        errors += "Server not found\r\n";
                        return false;
                    }
                }
                AccessControl account = new AccessControl(this.srv.GetDatabase(), user_id);
                if (AccessControl.existByName(this.srv.GetDatabase(), account.username, user_id, server_id))
                {
                    errors += "User exists already\r\n";
                    return false;
                }
                account.isadmin = isadmin;
                account.password = password;
                account.isanonymous = false;
                account.server_id = server_id;
                try
                {
                    account.Save();
                    message += "User updated\r\n";
                    return true;
                }
                catch (Exception e)
                {
                    SvServer.LogException(e);
                    srv.GetLog().LogMessage(0, "Webservice::userModify() : " + e.Message);
                    errors += "Could not update user\r\n";
                    return false;
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::userModify() : " + e.Message);
                errors += e.Message + "\r\n";
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool userDelete(int user_id, ref string message, ref string errors)
        {
            try
            {
                AccessControl account = new AccessControl(this.srv.GetDatabase(), user_id);
                message += "Deleting user roles...\r\n";
                RoleAssignmentStore.DeleteByUser(srv.GetDatabase(), user_id);
                message += "Deleing user files...\r\n";
                List<PluginFile> filelist = PluginFile.AllByUser(srv.GetDatabase(), user_id);
                foreach (PluginFile file in filelist)
                {
                    System.IO.File.Delete("pluginfiles/" + file.plugin_id + "/" + file.filename);
                    file.Delete();
                }
                message += "Cleaning user channel bans...\r\n";
                ChannelAccess.CleanupByUser(this.srv.GetDatabase(), user_id);
                message += "Deleting user registrations...\r\n";
                Authenticator.Cleanup(this.srv.GetDatabase(), user_id);
                message += "Deleting user virtual channels...\r\n";
                List<VirtualChannel> virtuallist = VirtualChannel.AllByUser(srv.GetDatabase(), user_id);
                foreach (VirtualChannel vc in virtuallist)
                {
                    FileStore.Delete(this.srv.GetDatabase(), vc.virtual_id);
                }
                VirtualChannel.DeleteByUser(srv.GetDatabase(), user_id);
                message += "Deleting account...\r\n";
                account.Delete(user_id);
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::userDelete() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool userClone(int user_id, int server_id, string newname, string newpassword, ref int newuser_id, ref string message, ref string errors)
        {
            try
            {
                if (!this.ValidateStringLength("Newname", newname, 1, 50, ref errors)) return false;
                if (!this.ValidateMd5Field("Newpassword", newpassword, ref errors)) return false;

                if (!LoginInfo.exists(this.srv.GetDatabase(), server_id))
                {
                    errors += "Server not found!\r\n";
                    return false;
                }
                AccessControl account = new AccessControl(this.srv.GetDatabase());
                if (account == null)
                {
                    errors += "User not found!\r\n";
                    return false;
                }
                message += "Creating new user...\r\n";
                account.server_id = server_id;
                account.date_created = DateTime.Now;
                account.last_login = DateTime.Now;
                account.address = "";
                account.username = newname;
                account.nickname = "";
                account.password = newpassword;
                newuser_id = account.Create();
                message += "Creating roles...\r\n";
                List<Role> roles = RoleAssignmentStore.AllByUser(this.srv.GetDatabase(), user_id);
                foreach (Role role in roles)
                {
                    int newroleid = 0;
                    if (role.server_id == server_id || role.server_id == 0)
                    {
                        newroleid = role.id;
                    }
                    else
                    {
                        if (role.istemp != 0) continue;
                        Role newrole = new Role(this.srv.GetDatabase());
                        newrole.server_id = server_id;
                        newrole.name = role.name;
                        newroleid = newrole.Create();
                        List<RolePermission> permissions = RolePermission.All(this.srv.GetDatabase(), role.id);
                        foreach (RolePermission p in permissions)
                        {
                            RolePermission newp = new RolePermission(this.srv.GetDatabase());
                            newp.assign = p.assign;
                            newp.execute = p.execute;
                            newp.perm_id = p.perm_id;
                            newp.role_id = newroleid;
                            newp.Insert();
                        }
                    }
                    RoleAssignmentStore.Assign(this.srv.GetDatabase(), newuser_id, newroleid, 0);
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::userClone() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        [SoapMethod]
        [PlainMarkerTwo]
        public bool userList(int server_id, ref string message, ref string errors)
        {
            try
            {
                List<AccessControl> accounts = AccessControl.All(srv.GetDatabase(), server_id);
                message += "\"ID\",\"Name\",\"Nickname\",\"Active\",\"Expires\",\"DateExpires\",\"DateCreated\",\"LastOnline\",\"External\",\"IsAdmin\",\"IsAnonymous\",\"ServerID\",\"IPAddress\"\r\n";
                foreach (AccessControl user in accounts)
                {
                    message += "\"" + user.user_id + "\",\"" + Tools.csvEscape(user.username) + "\",\"" + Tools.csvEscape(user.nickname) + "\",\"" + user.active + "\",\"" + user.expires + "\",\"" + user.expires_date + "\",\"" + user.date_created + "\",\"" + user.last_login + "\",\"" + user.external + "\",\"" + user.isadmin + "\",\"" + user.isanonymous + "\",\"" + user.server_id + "\",\"" + Tools.csvEscape(user.address) + "\"" + CR_LF;
                }
                return true;
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                srv.GetLog().LogMessage(0, "Webservice::userList() : " + e.Message);
                errors += e.Message + CR_LF;
                return false;
            }
        }

        public SoapApi(SvServer srv)
        {
            this.srv = srv;
            this.user_id = 0;
        }
    }
}
