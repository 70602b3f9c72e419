/*
 * Checks a user name and password against the authentication plugins of one client server and, on
 * success, makes sure a user record and its roles exist. Authenticate asks each plugin in turn. An
 * offline or unauthorized answer moves on to the next plugin; unauthorized first goes through
 * DeactivateUser. The first authorized answer ends the loop by calling FindOrCreateUser and, for a
 * positive id, AddRoles with the roles that plugin filled in. Each helper catches and logs its own
 * exceptions, so a database error shows up as a failed login rather than a thrown exception.
 */
using System;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;
using Quaravel.API;
using Quaravel.Tools;

namespace ServerCore
{
public class Authenticator2 {
    
    /// Authenticate a user using all authentication plugins (the first one which returns true will be used)
    public static bool Authenticate(SvServer server, ClientServer clientServer, string userName, string password) {
        Quaravel.API.AuthenticationPlugin authPlugin;
        System.Collections.Generic.Dictionary<int, int> roles;
        bool resetRoles;
        int userId;
        foreach (Plugin plugin in clientServer.GetPlugins()) {
            try {
                if ((plugin.getPluginType() == Types.PluginType.AUTHENTICATION_PLUGIN)) {
                    authPlugin = ((AuthenticationPlugin)(plugin));
                    // A fresh dictionary and flag for every plugin, so roles filled in by a plugin
                    // that did not authorize never reach AddRoles through a later one.
                    roles = new System.Collections.Generic.Dictionary<int, int>();
                    resetRoles = false;
                    // The plugin returns its verdict and may fill roles with key/value pairs and
                    // set resetRoles through the ref arguments; only the AUTHORIZED branch uses
                    // them.
                    switch (authPlugin.authenticate(userName, password, clientServer.GetId(), ref roles, ref resetRoles)) {
                        case Types.AuthResult.OFFLINE:
                            server.GetLog().Log(clientServer.GetId(), ("AUTH: " 
                                            + (authPlugin.getID() + " responded \'offline\'.")));
                            break;
                        case Types.AuthResult.UNAUTHORIZED:
                            server.GetLog().Log(clientServer.GetId(), ("AUTH: " 
                                            + (authPlugin.getID() + " responded \'unauthorized\'.")));
                            // The break below only leaves the switch, so after deactivation the
                            // loop still asks the next plugin. A later AUTHORIZED answer may still
                            // log the user in, and FindOrCreateUser then sets qx back to true when
                            // qw is true.
                            DeactivateUser(server, clientServer, userName);
                            break;
                        case Types.AuthResult.AUTHORIZED:
                            server.GetLog().Log(clientServer.GetId(), ("AUTH: " 
                                            + (authPlugin.getID() + " responded \'authorized\'.")));
                            userId = FindOrCreateUser(server, clientServer, userName, password);
                            if ((userId > 0)) {
                                AddRoles(server, clientServer, userId, roles, resetRoles);
                            }
                            // Returns on the first AUTHORIZED answer even when userId is 0, so no
                            // later plugin is consulted and the login fails.
                            return (userId > 0);
                    }
                }
            }
            catch (System.Exception ex) {
                // A throwing plugin is logged with its id and skipped; the loop goes on with the
                // next plugin.
                SvServer.LogException(ex);
                server.GetLog().Log(clientServer.GetId(), ((("AUTH EXCEPTION (" 
                                + (plugin.getID() + ") : ")) + ex.Message)));
            }
        }
        // Reached when no plugin answered AUTHORIZED, including when the server has no
        // authentication plugins at all.
        return false;
    }
    
    /// <summary>
    /// Returns the positive id for userName on this client server, or 0 to refuse. When user.rm
    /// finds a record and qw is false, it refuses without changing anything. Otherwise, if qo
    /// differs from the MD5 of the password or qx is false, it writes both and saves with j. When
    /// nothing is found, it fills a new record with name, hash, current time, server id and both
    /// flags true, and the value rn returns goes into qm and is returned.
    /// </summary>
    private static int FindOrCreateUser(SvServer server, ClientServer clientServer, string userName, string password) {
        try {
            D user = new D(server.GetDatabase());
            if (user.rm(userName, clientServer.GetId())) {
                if ((user.qw == false)) {
                    return 0;
                }
                string hash = Crypt.md5(password);
                if (((user.qo != hash) 
                            || (user.qx == false))) {
                    user.qo = Crypt.md5(password);
                    user.qx = true;
                    user.j();
                    clientServer.GetContext().InvalidateUser2(user);
                }
                return user.qm;
            }
            user.qn = userName;
            user.qo = Crypt.md5(password);
            user.qp = System.DateTime.Now;
            user.qv = clientServer.GetId();
            user.qw = true;
            user.qx = true;
            user.qm = user.rn();
            clientServer.GetContext().InvalidateUser(user);
            return user.qm;
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
            server.GetLog().Log(clientServer.GetId(), ("AUTH createUser() : " 
                            + ex.Message));
        }
        // Reached only after a logged exception; Authenticate treats this 0 as a refused login.
        return 0;
    }
    
    /// <summary>
    /// Sets qx to false and saves only for a found record whose qw and qx are both true, so
    /// repeated refusals cause no further writes and unknown names are ignored.
    /// </summary>
    private static void DeactivateUser(SvServer server, ClientServer clientServer, string userName) {
        try {
            D user = new D(server.GetDatabase());
            if (((user.rm(userName, clientServer.GetId()) 
                        && (user.qw == true)) 
                        && (user.qx == true))) {
                user.qx = false;
                user.j();
            }
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
            server.GetLog().Log(clientServer.GetId(), ("AUTH deactivateUser() : " 
                            + ex.Message));
        }
    }

    /// Add roles (optionally remove roles that are not listed)
    private static void AddRoles(SvServer server, ClientServer clientServer, int userId, System.Collections.Generic.Dictionary<int, int> roles, bool resetRoles) {
        // Compares each pair in roles with each current Role by (oo, os). The first pass adds,
        // through the four-argument rt, every pair not yet present. With resetRoles set, the
        // second pass removes through ru every current pair missing from roles. currentRoles is
        // read once beforehand, so the second pass never sees pairs just added. Example: current
        // {(1,2),(3,4)}, roles {(1,2),(5,6)}, resetRoles true: (5,6) is added, (3,4) removed and
        // (1,2) kept. Empty roles with resetRoles removes every current role.
        try {
            System.Collections.Generic.List<Role> currentRoles = RoleAssignmentStore.rt(server.GetDatabase(), userId, clientServer.GetId());
            bool found;
            foreach (System.Collections.Generic.KeyValuePair<int, int> role in roles) {
                found = false;
                foreach (Role current in currentRoles) {
                    if (((current.oo == role.Key) 
                                && (current.os == role.Value))) {
                        found = true;
                        break;
                    }
                }
                if ((found == false)) {
                    RoleAssignmentStore.rt(server.GetDatabase(), userId, role.Key, role.Value);
                }
            }
            bool listed;
            if (resetRoles) {
                foreach (Role current in currentRoles) {
                    listed = false;
                    foreach (System.Collections.Generic.KeyValuePair<int, int> role in roles) {
                        if (((current.oo == role.Key) 
                                    && (current.os == role.Value))) {
                            listed = true;
                            break;
                        }
                    }
                    if ((listed == false)) {
                        RoleAssignmentStore.ru(server.GetDatabase(), userId, current.oo, current.os);
                    }
                }
            }
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
            server.GetLog().Log(clientServer.GetId(), ("AUTH addRoles() : " 
                            + ex.Message));
        }
    }
}
}
