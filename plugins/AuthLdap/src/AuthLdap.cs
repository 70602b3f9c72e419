/*
 * Implements LDAP-backed authentication. `init` builds a fresh instance and hands it the server
 * query handle and config dictionary, and `config` reads the LDAP path, the bind method and a
 * role-to-group mapping list. `authenticate` binds to the directory with the caller's credentials.
 * A successful search counts as valid credentials, and every configured mapping is then added to
 * the caller's roles dictionary. The remaining getters return fixed identity, version and type
 * values.
 */
using System;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;
using System.DirectoryServices;

namespace Quaravel.ServerPlugin.Authentication.Ldap
{
    public class AuthLdap : AuthenticationPlugin
    {
        private const string c_pluginname = "sv_auth_ldap";
        private const string c_name = "Quaravel LDAP Authentication Plugin";
        private const string c_description = "Provided authentication through LDAP";
        private const int c_versionMajor = 1;
        private const int c_versionMinor = 0;

        private ServerQuery cq = null;
        private string ldap_server = "";
        /// <summary>
        /// Stays true when the "method" key is absent.
        /// </summary>
        private bool ldap_secure = true;
                              

        /// <summary>
        /// One role/group pair parsed from the "groupidlist" setting.
        /// </summary>
        private class RoleMapping
        {
            public int roleid = 0;
            public int groupid = 0;
        };

        private List<RoleMapping> groupid_list = new List<RoleMapping>();
              
        public void config(ServerQuery cq, Dictionary<string, string> config)
        {
            this.cq = cq;


            // Each key is read in its own try block, so a missing key throws, is swallowed, and
            // leaves that field at its default while later keys are still read.
            try
            {
                ldap_server = config["ldap_server"];
                         
            }catch (Exception ex){}

            try
            {
                // Any value other than "secure", compared case-insensitively, turns secure binding
                // off.
                ldap_secure = config["method"].ToLower() == "secure";
            }
            catch (Exception ex) { }

            try
            {
                //roleid,groupid;roleid,groupid
                string idListString = config["groupidlist"];
                // For example, "1,10;2,20" yields two mappings, (1,10) and (2,20). An entry with
                // no comma throws at index 1, which stops parsing but keeps mappings already
                // added, then logs.
                string[] idList = idListString.Split(';');
                foreach (string id in idList)
                {
                    string[] groupidlist = id.Split(',');

                    int roleid = Tools.toInt(groupidlist[0]);
                    int groupid = Tools.toInt(groupidlist[1]);
                    RoleMapping tmp = new RoleMapping();
                    tmp.roleid = roleid;
                    tmp.groupid = groupid;
                    groupid_list.Add(tmp);

                }
            }
            catch (Exception ex)
            {
                cq.logEx("Group ID list invalid");
            }

        }

        public AuthenticationPlugin init(ServerQuery cq, Dictionary<string, string> config)
        {
           
            // A new instance is configured and returned; this instance's fields are left
            // untouched.
            AuthLdap auth = new AuthLdap();
            auth.config(cq, config);
            return auth;
        }


        

        public API.Types.AuthResult authenticate(string username, string password, int server_id, ref Dictionary<int, int> roles, ref bool exact_roles)
        {
            // An empty or null password is rejected without contacting the directory.
            if (string.IsNullOrEmpty(password))
                return AuthResult.UNAUTHORIZED;

            try
            {                
                AuthenticationTypes secure_options = AuthenticationTypes.Secure;
                     
                // Secure bind is used by default, and plain encryption only when the config asks
                // otherwise.
                if (!ldap_secure){                                    
                     secure_options = AuthenticationTypes.Encryption;
                }
               
                DirectoryEntry entry;                
                entry = new DirectoryEntry(ldap_server, username, password, secure_options);

                DirectorySearcher deSearch = new DirectorySearcher(entry);             

                try
                {   
                    // The search forces the bind with the supplied credentials; a failed bind
                    // throws and is caught below.
                    var temp = deSearch.FindOne(); 
                    if (temp != null)
                    {               
                                               
                        foreach(RoleMapping rolemap in groupid_list){
                            // Dictionary.Add throws if the role id is already a key, which lands
                            // in the outer catch and yields UNAUTHORIZED.
                            roles.Add(rolemap.roleid, rolemap.groupid);
                        }                                                            
                        return AuthResult.AUTHORIZED;

                    }
                }
                finally
                {                  
                    if (deSearch != null)
                        deSearch.Dispose();
                   
                }
            }
            catch (Exception ex)
            {
            }

            // Reached when the search finds nothing or when any step throws.
            return AuthResult.UNAUTHORIZED;
        }

        public string getID()
        {
            return c_pluginname;
        }

        public string getName()
        {
            return c_name;
        }

        public string getDescription()
        {
            return c_description;
        }

        public int getVersionMajor()
        {
            return c_versionMajor;
        }

        public int getVersionMinor()
        {
            return c_versionMinor;
        }

        public API.Types.PluginType getPluginType()
        {
            return PluginType.AUTHENTICATION_PLUGIN;
        }
    }
}
