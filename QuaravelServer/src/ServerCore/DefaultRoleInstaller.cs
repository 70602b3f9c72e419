using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Quaravel.Server.Library;

namespace ServerCore
{
    /// <summary>
    /// Server side install of default role packs
    /// </summary>
    class DefaultRoleInstaller
    {
        /// <summary>
        /// Install all default roles
        /// </summary>
        /// <param name="server"></param>
        /// <param name="serverId"></param>
        public static void InstallDefaultRoles(SvServer server, int serverId)
        {
            // Passing null installs only packs flagged IsDefault.
            InstallRolesFor(server, serverId, null);
        }

        /// <summary>
        /// Install all default roles
        /// </summary>
        /// <param name="server"></param>
        /// <param name="serverId"></param>
        /// <param name="packNames"></param>
        public static void InstallRolesFor(SvServer server, int serverId, String packNames)
        {
            //get all available default role packs
            ServerConfig config = server.GetConfig();
            // Null means "no selection"; an empty string is not null and yields one empty name
            // that matches no pack.
            List<String> selected = null; //by default all packs are installed
            if (packNames != null)
            {
                //convert to array (so only a set of the packs are installed)
                selected = new List<String>();
                // Names are comma-separated and trimmed; matching by name is case-sensitive.
                String[] names = packNames.Split(',');
                foreach (String name in names)
                    selected.Add(name.Trim());
            }
            //foreach default pack
            foreach (ServerConfig.GroupConfig pack in config.DefaultGroups)
            {
                if (selected == null)
                {
                    //all standard packs are being installed
                    if (pack.Automatic)
                        InstallRole(server, serverId, pack, config.DefaultGroups);
                    continue;
                }
                //not selected pack? skip
                if (!selected.Contains(pack.Name))
                    continue;
                //install pack
                DefaultRoleInstaller.InstallRole(server, serverId, pack, config.DefaultGroups);
            }
        }

        /// <summary>
        /// Install a single default role pack
        /// </summary>
        /// <param name="server"></param>
        /// <param name="serverId"></param>
        /// <param name="pack"></param>
        /// <param name="packs"></param>
        private static void InstallRole(SvServer server, int serverId, ServerConfig.GroupConfig pack, List<ServerConfig.GroupConfig> packs)
        {
            //create virtual server role
            int roleId = 0;
            try
            {
                Role role = new Role(server.GetDatabase());
                role.op = pack.Name;
                role.oq = serverId;
                // The new role id is needed before permissions can be attached to it.
                roleId = role.ov();
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                // Either failure is rethrown with the pack name, which stops installing the
                // remaining packs; a role inserted before a permission failure is left in place.
                throw new Exception("Could not install default role '" + pack.Name + "' : " + ex.Message);
            }
            try
            {
                //install permissions on vs role
                DefaultRoleInstaller.InstallPermissions(server, pack, packs, roleId);
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                throw new Exception("Could not install permissions for default role '" + pack.Name + "' : " + ex.Message);
            }
        }

        /// <summary>
        /// Helper
        /// </summary>
        /// <param name="server"></param>
        /// <param name="pack"></param>
        /// <param name="packs"></param>
        /// <param name="roleId"></param>
        private static void InstallPermissions(SvServer server, ServerConfig.GroupConfig pack, List<ServerConfig.GroupConfig> packs, int roleId)
        {
            // Parent permissions are inserted first, so for a permission set by both, the child's
            // row is inserted later.
            if (pack.Base != "")
            {
                //has parent
                foreach (ServerConfig.GroupConfig parent in packs)
                {
                    // The first pack with the matching name is used; a missing parent is skipped
                    // silently. A parent chain that loops back recurses without end.
                    if (parent.Name == pack.Base)
                    {
                        InstallPermissions(server, parent, packs, roleId);
                        break;
                    }
                }
            }
            foreach (ServerConfig.PermissionEntry entry in pack.Permissions)
            {
                PermissionDefinition definition = PermissionRegistry.GetByName(entry.Name);
                // Unknown permission names in config are skipped rather than failing the install.
                if (definition == null)
                    continue;
                RolePermission permission = new RolePermission(server.GetDatabase());
                permission.oy = roleId;
                permission.oz = definition.no;
                permission.pa = entry.Execute;
                permission.pb = entry.Assign;
                permission.I();
            }
        }
    }
}
