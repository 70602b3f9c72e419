/*
 * Authenticates a login against a remote character-sheet service configured by URL, and grants
 * configured group roles when the returned corporation ID is on an allowed list. init creates a
 * new instance and calls config on it, which fills the URL, the corporation list and the
 * group-to-role list; authenticate relies on all three. authenticate splits the password into two
 * key parts and passes them, with the username, to requestCharSheet, which POSTs them as a form.
 * It then scans the XML reply for the first corporationid text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;

namespace Quaravel.ServerPlugin.Authentication.Eve
{
    public class AuthEve : AuthenticationPlugin
    {
        private const string ID = "sv_auth_eve"; //Identificator (Like namespace)
        private const string NAME = "Quaravel Eve-Online Authentication Plugin"; //Name of the plugin
        private const string DESCRIPTION = "Provides authentication through Eve Online"; //Description of the plugin
        private const int VERSION_MAJOR = 1; //Major version of the plugin
        private const int VERSION_MINOR = 0; //Minor version of the plugin

        private ServerQuery sq = null;
        private string apiUrl = "";
        private List <string> corpidlist = new List<string>();
        private List <Group> grouplist = new List<Group>();

        //Called after the plugin is loaded, should return the plugin itself
        public AuthenticationPlugin init(ServerQuery cq, Dictionary<string, string> config)
        {
            // A fresh instance is configured and returned, so the host must use the returned
            // object, not the one init was called on.
            AuthEve p = new AuthEve();
            p.config(cq, config);
            return p;
        }

        public void config(ServerQuery cq, Dictionary<string, string> config)
        {
            this.sq = cq;

            // A missing key throws and is swallowed, leaving the field at its default, so the URL
            // stays empty and the corporation list stays empty.
            try { this.apiUrl = config["url"]; }catch{}

            // Entries are compared as exact strings with the XML text, so "1, 2" keeps " 2" with
            // its leading space and never matches "2".
            try { this.corpidlist = new List<string>(config["corpidlist"].Split(',')); }catch{}

            //Var initialization
            string tmpGroupList;
            string[] groups;
            string[] groupcfg;

            int groupID;
            int roleID;
            Group grp;

            //Generate group list
            try
            {
                tmpGroupList = config["groupidlist"];
                // The expected format is "groupID,roleID;groupID,roleID", so "5,2;7,3" yields two
                // Groups, 5→2 and 7→3. An entry without a comma throws at groupcfg[1]. The catch
                // below then logs once and stops, keeping the groups added before it.
                groups = tmpGroupList.Split(';');
                foreach(string tmp in groups)
                {
                    groupcfg = tmp.Split(',');
                    groupID = Tools.toInt(groupcfg[0]);
                    roleID = Tools.toInt(groupcfg[1]);
                    grp = new Group();
                    grp.GroupID = groupID;
                    grp.RoleID = roleID;
                    grouplist.Add(grp);
                }
            }
            catch
            {
                sq.logEx("Group ID list invalid");
            }
        }

        //Called when a user tries to log in with this authentication backend
        public AuthResult authenticate(string username, string password, int server_id, ref Dictionary<int, int> roles, ref bool exact_roles)
        {
            //password holds the key id and the verification code, separated by ';'
            Stream CharacterSheet = null;
            XmlTextReader r = null;
            try
            {
                // A password like "123;abc" splits into the two request values. Zero or more than
                // one ';' gives a length other than 2 and is rejected before any request.
                string[] apiKeyCombination = password.Split(';');

                if (apiKeyCombination.Length != 2) return AuthResult.UNAUTHORIZED;

                // The username is sent as the characterID field. A failure thrown by the request
                // lands in the catch below and yields UNAUTHORIZED, not OFFLINE.
                CharacterSheet = requestCharSheet(apiKeyCombination[0], apiKeyCombination[1], username);
                if (CharacterSheet == null) return AuthResult.OFFLINE;

                r = new XmlTextReader(CharacterSheet);
                string tmp = "";
                //load char
                while (r.Read())
                {
                    // tmp holds the lowercased name of the element being read, so each text node
                    // is judged by its enclosing element. EndElement clears tmp so that text after
                    // a closing tag is not attributed to it.
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            tmp = r.Name.ToLower();
                            break;
                        case XmlNodeType.Text:
                            // Only the first corporationid text decides the result. If the XML
                            // never contains one, the loop ends and the method falls through to
                            // UNAUTHORIZED.
                            if (tmp.CompareTo("corporationid") == 0)
                            {
                                if (corpidlist.Contains(r.Value))
                                {
                                    foreach (Group grpid in grouplist)
                                    {
                                        // Dictionary.Add throws if one group ID appears twice in
                                        // groupidlist; the catch below then logs it and the login
                                        // falls through to UNAUTHORIZED.
                                        roles.Add(grpid.GroupID, grpid.RoleID);
                                    }
                                    return AuthResult.AUTHORIZED;
                                }
                                else
                                {
                                    return AuthResult.UNAUTHORIZED;
                                }
                            }
                            if (tmp.CompareTo("error") == 0)
                            {
                                // Error text is logged, but reading continues in case a
                                // corporationid follows.
                                sq.log(r.Value); //shows all errors
                            }
                            break;
                        case XmlNodeType.EndElement:
                            tmp = "";
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                sq.logEx(e.Message);
            }
            finally
            {
                // The finally block runs on every return path, including the early returns inside
                // the loop, so the reader and the response stream are always released here.
                if (r != null) r.Close();
                if (CharacterSheet != null) CharacterSheet.Close();
            }
            return AuthResult.UNAUTHORIZED;
        }

        public Stream requestCharSheet(string userid, string apikey, string characterid)
        {
            string postData = "";
            // Each value is percent-escaped so that '&' or '=' inside a key cannot split the form
            // body into extra fields.
            postData += "userid=" + Uri.EscapeDataString(userid);
            postData += "&apiKey=" + Uri.EscapeDataString(apikey);
            postData += "&characterID=" + Uri.EscapeDataString(characterid);

            byte[] data = Encoding.UTF8.GetBytes(postData);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.apiUrl);
            request.UserAgent = "Quaravel EVE Plugin";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded"; //format for post data
            // ContentLength is the UTF-8 byte count, not the string length, and it must be set
            // before the request stream is opened.
            request.ContentLength = data.Length;
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(data, 0, data.Length);

            // The body stream is closed before GetResponse so that the request is complete when
            // the reply is awaited.
            requestStream.Close();

            WebResponse response = request.GetResponse();

            // The caller owns the returned stream and must close it, as authenticate does in its
            // finally block.
            return response.GetResponseStream();
        }

       
        /// <summary>
        /// These getters expose the identity constants declared at the top of the class.
        /// </summary>
        public string getID()
        {
            return AuthEve.ID;
        }

        public string getName()
        {
            return AuthEve.NAME;
        }

        public string getDescription()
        {
            return AuthEve.DESCRIPTION;
        }

        public int getVersionMajor()
        {
            return AuthEve.VERSION_MAJOR;
        }

        public int getVersionMinor()
        {
            return VERSION_MINOR;
        }

        public PluginType getPluginType()
        {
            return PluginType.AUTHENTICATION_PLUGIN;
        }

        /// <summary>
        /// Holds one configured pair. authenticate adds it to roles keyed by GroupID, so a repeated
        /// GroupID makes Dictionary.Add throw.
        /// </summary>
        private class Group
        {
            public int GroupID = 0;
            public int RoleID = 0;
        }
    }
}
