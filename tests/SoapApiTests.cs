/*
 * Tests the server's SOAP web service over HTTP. The nested Running fixture starts one TestServer
 * with the web service on a free port. Its configuration adds a password file holding the MD5 of
 * "secret" for user "soap", default channels, and a default group "soap pack" with the SK
 * permission. The fixture waits until the port listens, then deletes every 'soap …' row, and does
 * so again at dispose. Call wraps name/value pairs in an op SoapIn element inside a SOAP 1.1
 * envelope and posts it with Basic credentials and a SOAPAction header. Succeeds and Fails use
 * "soap:secret" and check the Result flag and the error text. Bound probes ports to see whether a
 * server holds them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Quaravel.Database;
using Quaravel.Tools;
using ServerCore;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>The web service's operations, posted as SOAP 1.1 calls to one running server; rows the tests make are
    /// named 'soap ...'.</summary>
    [Collection("server")]
    public class SoapApiTests : IClassFixture<SoapApiTests.Running>
    {
        public sealed class Running : IDisposable
        {
            public readonly DbConn Db = TestServer.Database();
            public readonly TestServer Server;
            public readonly string Url;

            public Running()
            {
                int port = TestServer.FreePort();
                Url = "http://127.0.0.1:" + port + "/";
                // The arguments come in key/value pairs: the service switch and port, the password
                // file name and its content, the default channel tree, and a default group with
                // its permission.
                Server = new TestServer("webserviceactive", "true", "webserviceport", port.ToString(),
                    "soap_passwd.xml", "<ArrayOfUserPassword><UserPassword><user>soap</user><password>" + Crypt.md5("secret")
                        + "</password></UserPassword></ArrayOfUserPassword>",
                    "defaultchannels", "<channel name=\"soap lobby\"><channel name=\"soap corner\" /></channel>",
                    "defaultgroup name=\"soap pack\"", "<permission name=\"SK\" assign=\"1\" execute=\"1\" />");
                // Polls Listens for up to 30 seconds. On timeout the assertion fails and shows the
                // server log as its message.
                Assert.True(SpinWait.SpinUntil(() => TestServer.Listens(port), 30000), Server.Log);
                Clean();
            }

            void Clean()
            {
                // The server and role ids are picked by subqueries on the names. For that reason
                // sv_server and sv_role rows are deleted last, and voice groups are deleted before
                // the channels they are found through; otherwise those subqueries would find
                // nothing.
                const string servers = "(SELECT id FROM sv_server WHERE name LIKE 'soap %')", roles = "(SELECT id FROM sv_role WHERE name LIKE 'soap %')";
                Db.execute("DELETE FROM sv_user WHERE name LIKE 'soap %' OR server_id IN " + servers);
                Db.execute("DELETE FROM sv_voicegroup WHERE channel_id IN (SELECT id FROM sv_channel WHERE server_id IN " + servers + ")");
                foreach (string table in new[] { "sv_channel", "sv_plugin", "sv_codec" })
                    Db.execute("DELETE FROM " + table + " WHERE server_id IN " + servers);
                Db.execute("DELETE FROM sv_rolepermission WHERE role_id IN " + roles);
                Db.execute("DELETE FROM sv_user_role WHERE role_id IN " + roles);
                Db.execute("DELETE FROM sv_role WHERE name LIKE 'soap %'");
                Db.execute("DELETE FROM sv_server WHERE name LIKE 'soap %'");
            }

            public void Dispose()
            {
                // Stop runs before Dispose, and Clean runs only after both, once the server is
                // down.
                Server.Stop();
                Server.Dispose();
                Clean();
            }
        }

        /// <summary>
        /// T is the namespace of every operation, argument and result element; Soap is the SOAP 1.1
        /// envelope namespace.
        /// </summary>
        static readonly XNamespace T = "http://tempuri.org/", Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        readonly Running run;
        public SoapApiTests(Running run) { this.run = run; }

        static WebClient Client(string credentials)
        {
            WebClient web = new WebClient();
            // Basic authentication carries "user:password" as Base64 of its UTF-8 bytes, for
            // example "soap:secret".
            web.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            return web;
        }

        /// <summary>Posts a SOAP 1.1 call (arguments as name/value pairs) and returns its &lt;op&gt;SoapOut element.</summary>
        XElement Call(string credentials, string op, params object[] args)
        {
            XElement input = new XElement(T + (op + "SoapIn"));
            // Arguments are read in pairs, and a trailing odd argument is dropped. ("server_id",
            // 5, "active", false) becomes a server_id element holding 5 and an active element
            // holding "false", since XElement writes bool values with XmlConvert in lowercase.
            for (int i = 0; i + 1 < args.Length; i += 2) input.Add(new XElement(T + (string)args[i], args[i + 1]));
            using (WebClient web = Client(credentials))
            {
                web.Headers["SOAPAction"] = "\"http://tempuri.org/" + op + "\"";
                web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                // UploadData sends a POST. A status other than success throws WebException, which
                // the credentials test relies on.
                byte[] reply = web.UploadData(run.Url, Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", input)).ToString()));
                // If the body has no op SoapOut element, for example on a fault, this returns
                // null, and Succeeds or Fails then throw NullReferenceException.
                return XDocument.Load(new MemoryStream(reply)).Root.Element(Soap + "Body").Element(T + (op + "SoapOut"));
            }
        }

        XElement Succeeds(string op, params object[] args)
        {
            XElement r = Call("soap:secret", op, args);
            // The flag must be exactly "True", and on failure the whole reply is shown.
            Assert.True(r.Element(T + (op + "Result")).Value == "True", r.ToString());
            return r;
        }

        void Fails(string error, string op, params object[] args)
        {
            XElement r = Call("soap:secret", op, args);
            Assert.Equal("False", r.Element(T + (op + "Result")).Value);
            // An XElement cast to string gives null when the element is missing, and concatenation
            // treats null as empty, so the error may come in either errors or message.
            Assert.Contains(error, (string)r.Element(T + "errors") + (string)r.Element(T + "message"));
        }

        static int Id(XElement r, string name) => int.Parse(r.Element(T + name).Value);

        int Value(string sql) => run.Db.queryValueInt(sql);

        // bound, tried without connecting: a connection would hand the passive server over to a client server meanwhile
        static bool Bound(int port)
        {
            // Returns true only if binding the port on every address throws SocketException. The
            // listener is stopped at once, so a free port is not kept busy.
            TcpListener probe = new TcpListener(IPAddress.Any, port);
            try { probe.Start(); probe.Stop(); return false; }
            catch (SocketException) { return true; }
        }

        /// <summary>
        /// One fixed list of server fields, shared by serverCreate, serverModify and the refusal
        /// tests. maxUsers defaults to 10.
        /// </summary>
        object[] ServerArgs(string name, int port, bool active, int maxUsers = 10) => new object[] { "name", name, "description", "about " + name,
            "max_users", maxUsers, "port", port, "no_anonymous", false, "active", active, "homepage", "", "register", false, "list_on_svn", false };

        /// <summary>
        /// Inserts a server row straight into the database with a free pm and ph 10, without going
        /// through the service. The tests use the value of qh as the server id.
        /// </summary>
        int AddServer(string name) => new LoginInfo(run.Db) { pi = name, pm = TestServer.FreePort(), ph = 10 }.qh();

        [Fact]
        public void WsdlDescribesTheOperationsAndOnlyKnownUsersAreServed()
        {
            using (WebClient web = Client("soap:secret"))
            {
                XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
                // The WSDL's portType must list exactly 33 operations, so adding or removing an
                // operation changes this number.
                Assert.Equal(33, XDocument.Load(new MemoryStream(web.DownloadData(run.Url))).Root.Element(wsdl + "portType").Elements(wsdl + "operation").Count());
            }
            // serverList answers with quoted comma-separated text, beginning with a header row
            // that contains "ID","Name".
            Assert.Contains("\"ID\",\"Name\"", Succeeds("serverList").Element(T + "message").Value);
            WebException refused = Assert.Throws<WebException>(() => Call("soap:wrong", "serverList"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void ServersAreCreatedModifiedListedAndDeleted()
        {
            int port = TestServer.FreePort(), moved = TestServer.FreePort();
            // The service is given the plain password "pw" and stores its MD5 in pk. Because
            // active is true, the port is bound right away.
            int id = Id(Succeeds("serverCreate", ServerArgs("soap one", port, true).Concat(new object[] { "password", "pw" }).ToArray()), "newserver_id");
            LoginInfo s = new LoginInfo(run.Db, id);
            Assert.Equal(new object[] { "soap one", "about soap one", Crypt.md5("pw"), port, true }, new object[] { s.pi, s.pj, s.pk, s.pm, s.pn });
            Assert.True(Bound(port));

            // The move to a new port with 12 users must bind the new port and release the old one.
            Succeeds("serverModify", new object[] { "server_id", id }.Concat(ServerArgs("soap uno", moved, true, 12)).ToArray());
            s = new LoginInfo(run.Db, id);
            Assert.Equal(new object[] { "soap uno", 12, moved }, new object[] { s.pi, s.ph, s.pm });
            Assert.True(Bound(moved));
            Assert.False(Bound(port));

            Succeeds("serverSetBanner", "server_id", id, "banner_active", true, "banner_url", "http://b/x.png", "banner_link_url", "http://b/");
            Assert.Equal("http://b/x.png", new LoginInfo(run.Db, id).qb);
            // The listing row is matched as quoted fields: id, name, description, 12, 0 and the
            // new port.
            Assert.Contains("\"" + id + "\",\"soap uno\",\"about soap uno\",\"12\",\"0\",\"" + moved + "\"", Succeeds("serverList").Element(T + "message").Value);

            // A channel, a voice group in it, and a user are created under the server, so the
            // delete can be shown to take them all along.
            int channel = new Channel2(run.Db) { ln = id, lp = "soap room", lo = 10, me = 1 }.mi();
            int group = new VoiceGroup2(run.Db) { sw = channel, sx = "soap group" }.Insert();
            int user = new D(run.Db) { qn = "soap member", qv = id }.rn();
            Succeeds("serverDelete", "server_id", id);
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_server WHERE id = " + id));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_channel WHERE id = " + channel));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_voicegroup WHERE id = " + group));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user WHERE id = " + user));
            Assert.False(Bound(moved));
        }

        [Fact]
        public void ServersAreStartedStoppedReloadedAndCloned()
        {
            int port = TestServer.FreePort();
            // A server created with active false gets pn false and leaves its port unbound.
            int id = Id(Succeeds("serverCreate", ServerArgs("soap two", port, false)), "newserver_id");
            Assert.False(new LoginInfo(run.Db, id).pn);
            Assert.False(Bound(port));

            Succeeds("serverStart", "server_id", id);
            Assert.True(new LoginInfo(run.Db, id).pn);
            Assert.True(Bound(port));
            // The reload must log that the server is stopping, and the port is bound again
            // afterwards.
            Succeeds("serverReload", "server_id", id);
            Assert.True(run.Server.WaitFor("Stopping 'soap two'..."));
            Assert.True(Bound(port));
            Succeeds("serverStop", "server_id", id);
            Assert.False(new LoginInfo(run.Db, id).pn);
            Assert.False(Bound(port));
            // a stopped server that only moves its port stays stopped
            int moved = TestServer.FreePort();
            Succeeds("serverModify", new object[] { "server_id", id }.Concat(ServerArgs("soap two", moved, false)).ToArray());
            Assert.False(new LoginInfo(run.Db, id).pn);
            Assert.False(Bound(moved));

            int clonePort = TestServer.FreePort();
            // The clone keeps the source's description and its stopped state, and takes the new
            // name and port.
            int clone = Id(Succeeds("serverClone", "server_id", id, "name", "soap two copy", "port", clonePort), "newserver_id");
            LoginInfo c = new LoginInfo(run.Db, clone);
            Assert.Equal(new object[] { "soap two copy", "about soap two", clonePort, false }, new object[] { c.pi, c.pj, c.pm, c.pn });
        }

        [Fact]
        public void ServersGetTheConfiguredChannelsAndRoles()
        {
            int id = AddServer("soap three");
            // The configured tree becomes "soap lobby" at parent 0 with "soap corner" beneath it,
            // on this server only.
            Succeeds("serverCreateDefaultChannels", "server_id", id);
            int lobby = Value("SELECT id FROM sv_channel WHERE name = 'soap lobby' AND parent_id = 0 AND server_id = " + id);
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_channel WHERE name = 'soap corner' AND parent_id = " + lobby + " AND server_id = " + id));

            // The group "soap pack" from the configuration becomes a role on this server, with SK
            // set to execute 1 and assign 1.
            Succeeds("serverCreateDefaultRoles", "server_id", id, "roles", "soap pack");
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_role r JOIN sv_rolepermission p ON p.role_id = r.id JOIN sv_permissionlist l ON l.id = p.permission_id"
                + " WHERE r.name = 'soap pack' AND l.name = 'SK' AND p.may_execute = 1 AND p.may_assign = 1 AND r.server_id = " + id));
        }

        [Fact]
        public void ServerOperationsRefuseWhatTheyCheck()
        {
            int id = AddServer("soap four"), other = AddServer("soap five"), otherPort = new LoginInfo(run.Db, other).pm;
            // Each expected text only needs to be contained in the reply's errors or message.
            Fails("Field 'Name' must have a minimum length of 1", "serverCreate", ServerArgs("", TestServer.FreePort(), false));
            // otherPort belongs to a row made by AddServer, which this test never starts, and
            // serverCreate still refuses it.
            Fails("A server is already running on this port!", "serverCreate", ServerArgs("soap six", otherPort, false));
            Fails("Server does not exist", "serverModify", new object[] { "server_id", 0 }.Concat(ServerArgs("soap six", TestServer.FreePort(), false)).ToArray());
            Fails("Port is in use", "serverModify", new object[] { "server_id", id }.Concat(ServerArgs("soap four", otherPort, false)).ToArray());
            // 1024 users are refused, while the default of 10 passes.
            Fails("Slotlimit exceeded", "serverModify", new object[] { "server_id", id }.Concat(ServerArgs("soap four", TestServer.FreePort(), false, 1024)).ToArray());
            Fails("Server not running!", "serverStop", "server_id", id);
            Succeeds("serverStart", "server_id", id);
            Fails("Server already running!", "serverStart", "server_id", id);
            Succeeds("serverStop", "server_id", id);
            Fails("A Server already runs on that port!", "serverClone", "server_id", id, "name", "soap six", "port", otherPort);
        }

        [Fact]
        public void UsersAreCreatedModifiedClonedListedAndDeleted()
        {
            int id = AddServer("soap seven"), other = AddServer("soap eight");
            // The password is passed already as an MD5 hex string and stored unchanged in qo.
            int user = Id(Succeeds("userCreate", "name", "soap alice", "password", Crypt.md5("pw"), "isadmin", false, "server_id", id), "newuser_id");
            D u = new D(run.Db, user);
            Assert.Equal(new object[] { "soap alice", Crypt.md5("pw"), id }, new object[] { u.qn, u.qo, u.qv });
            Succeeds("userModify", "user_id", user, "password", Crypt.md5("new"), "isadmin", true, "server_id", id);
            u = new D(run.Db, user);
            Assert.Equal(new object[] { Crypt.md5("new"), true }, new object[] { u.qo, u.qr });
            Assert.Contains("\"" + user + "\",\"soap alice\"", Succeeds("userList", "server_id", id).Element(T + "message").Value);

            // a role of another server is copied with its permissions to the clone's server
            int role = new Role(run.Db) { op = "soap speakers", oq = id }.ov();
            // The role gets SK with pa 1 and is assigned to the user with 0 as the last argument,
            // before the clone copies it.
            new RolePermission(run.Db) { oy = role, oz = Value("SELECT id FROM sv_permissionlist WHERE name = 'SK'"), pa = 1 }.I();
            RoleAssignmentStore.rt(run.Db, user, role, 0);
            // An empty newpassword is accepted, while "pw" is refused further down because it is
            // not empty or MD5 hex.
            int clone = Id(Succeeds("userClone", "user_id", user, "server_id", other, "newname", "soap bob", "newpassword", ""), "newuser_id");
            Assert.Equal(new object[] { other, true }, new object[] { new D(run.Db, clone).qv, new D(run.Db, clone).qr });   // the source's settings are copied
            // The clone's assignment must point to a role named "soap speakers" on the other
            // server that still has execute set.
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_user_role u JOIN sv_role r ON r.id = u.role_id JOIN sv_rolepermission p ON p.role_id = r.id"
                + " WHERE r.name = 'soap speakers' AND p.may_execute = 1 AND u.user_id = " + clone + " AND r.server_id = " + other));

            Succeeds("userDelete", "user_id", user);
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user WHERE id = " + user));
            // Deleting the user also removes their role assignments.
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user_role WHERE user_id = " + user));
        }

        [Fact]
        public void UserOperationsRefuseWhatTheyCheck()
        {
            int id = AddServer("soap nine");
            int user = new D(run.Db) { qn = "soap carol", qv = id }.rn();
            Fails("User exists already", "userCreate", "name", "soap carol", "password", "", "isadmin", false, "server_id", id);
            Fails("Server not found", "userCreate", "name", "soap dave", "password", "", "isadmin", false, "server_id", -1);
            Fails("Server not found", "userModify", "user_id", user, "password", "", "isadmin", false, "server_id", -1);
            Fails("must be either empty or a hexencoded MD5", "userClone", "user_id", user, "server_id", id, "newname", "soap erin", "newpassword", "pw");
            Fails("Server not found!", "userClone", "user_id", user, "server_id", -1, "newname", "soap erin", "newpassword", "");
            Fails("User not found!", "userClone", "user_id", -1, "server_id", id, "newname", "soap erin", "newpassword", "");
        }

        [Fact]
        public void RolesAreCreatedFoundChangedAssignedRevokedListedAndDeleted()
        {
            int id = AddServer("soap ten");
            int user = new D(run.Db) { qn = "soap frank", qv = id }.rn();
            // roleFind on the same name and server returns the same id that roleCreate produced.
            int role = Id(Succeeds("roleCreate", "name", "soap admins", "server_id", id), "newrole_id");
            Assert.Equal(role, Id(Succeeds("roleFind", "name", "soap admins", "server_id", id), "role_id"));
            Succeeds("roleModify", "role_id", role, "name", "soap chiefs");
            Assert.Equal("soap chiefs", new Role(run.Db, role).op);

            Succeeds("roleSetPermission", "role_id", role, "permission_name", "SK", "assign", 1, "execute", 1);
            // The listing then shows SK(1,0) for assign 0 and execute 1, so a second call replaces
            // the first instead of adding a row.
            Succeeds("roleSetPermission", "role_id", role, "permission_name", "SK", "assign", 0, "execute", 1);
            Assert.Contains("\"" + role + "\",\"soap chiefs\",\"SK(1,0)\"", Succeeds("roleList", "server_id", id).Element(T + "message").Value);

            Succeeds("roleAssign", "role_id", role, "user_id", user, "channel_id", 0);
            Assert.True(RoleAssignmentStore.rv(run.Db, user, role));
            Succeeds("roleRevoke", "role_id", role, "user_id", user, "channel_id", 0);
            Assert.False(RoleAssignmentStore.rv(run.Db, user, role));
            // The role is assigned again so that deleting it can be shown to remove the assignment
            // too.
            Succeeds("roleAssign", "role_id", role, "user_id", user, "channel_id", 0);
            Succeeds("roleDelete", "role_id", role);
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_role WHERE id = " + role));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user_role WHERE role_id = " + role));
        }

        [Fact]
        public void RoleOperationsRefuseWhatTheyCheck()
        {
            int id = AddServer("soap eleven"), other = AddServer("soap twelve");
            int stranger = new D(run.Db) { qn = "soap grace", qv = other }.rn();
            int role = new Role(run.Db) { op = "soap guests", oq = id }.ov();
            Fails("Server not found!", "roleCreate", "name", "soap x", "server_id", -1);
            Fails("Role not found", "roleFind", "name", "soap x", "server_id", id);
            Fails("Role not found", "roleModify", "role_id", -1, "name", "soap x");
            Fails("Permission not found!", "roleSetPermission", "role_id", role, "permission_name", "NOPE", "assign", 0, "execute", 1);
            // The stranger belongs to the other server, so assigning a role of this server is
            // refused.
            Fails("User not registered on server!", "roleAssign", "role_id", role, "user_id", stranger, "channel_id", 0);
            int user = new D(run.Db) { qn = "soap heidi", qv = id }.rn();
            Fails("Channel not found!", "roleAssign", "role_id", role, "user_id", user, "channel_id", -1);
            Fails("Role not found", "roleDelete", "role_id", -1);
        }

        [Fact]
        public void PluginsAreActivatedGivenQuotaListedAndDeactivated()
        {
            int port = TestServer.FreePort();
            // The server is created active so the plugin starts right away, and it is stopped at
            // the end to free its port.
            int id = Id(Succeeds("serverCreate", ServerArgs("soap thirteen", port, true)), "newserver_id");
            Succeeds("pluginActivate", "server_id", id, "plugin_id", "sv_vmail");
            Assert.True(run.Server.WaitFor("Starting Plugin 'Quaravel Voicemail Plugin'"));
            Fails("Plugin 'sv_vmail' already active", "pluginActivate", "server_id", id, "plugin_id", "sv_vmail");
            Fails("Plugin 'sv_nope' not found", "pluginActivate", "server_id", id, "plugin_id", "sv_nope");

            Succeeds("pluginSetQuota", "server_id", id, "plugin_id", "sv_vmail", "quota", 1000);
            // The plugin listing shows the name, the quota 1000 and 0, as quoted fields.
            Assert.Contains("\"sv_vmail\",\"1000\",\"0\"", Succeeds("pluginList", "server_id", id).Element(T + "message").Value);
            Fails("Plugin 'sv_chat' not active", "pluginSetQuota", "server_id", id, "plugin_id", "sv_chat", "quota", 1000);

            Succeeds("pluginDeactivate", "server_id", id, "plugin_id", "sv_vmail");
            // After deactivation, PluginEntry.bdu reports false for this plugin and server.
            Assert.False(PluginEntry.bdu(run.Db, "sv_vmail", id));
            Fails("Plugin 'sv_vmail' not active", "pluginDeactivate", "server_id", id, "plugin_id", "sv_vmail");
            Succeeds("serverStop", "server_id", id);
        }

        [Fact]
        public void CodecsAreAddedListedReplacedAndRemoved()
        {
            int id = AddServer("soap fourteen");
            Succeeds("codecAdd", "server_id", id, "codecname", "TEST", "quality", 1, "qualityname", "Test one");
            // Two qualities of one codec may exist side by side; only the same name and quality
            // twice is refused.
            Succeeds("codecAdd", "server_id", id, "codecname", "TEST", "quality", 2, "qualityname", "Test two");
            Fails("Codec already installed!", "codecAdd", "server_id", id, "codecname", "TEST", "quality", 1, "qualityname", "Test one");
            Assert.Contains("\"TEST\",\"2\",\"Test two\"", Succeeds("codecList", "server_id", id).Element(T + "message").Value);

            // The channel uses TEST quality 1, so that quality cannot be removed until
            // codecReplace moves the channel to quality 2.
            int channel = new Channel2(run.Db) { ln = id, lp = "soap room", lo = 10, me = 1, lu = "TEST", lv = 1 }.mi();
            Fails("Codec is in use!", "codecRemove", "server_id", id, "codecname", "TEST", "quality", 1);
            Succeeds("codecReplace", "server_id", id, "oldcodecname", "TEST", "oldquality", 1, "newcodecname", "TEST", "newquality", 2);
            Assert.Equal(2, Value("SELECT quality FROM sv_channel WHERE id = " + channel));
            Succeeds("codecRemove", "server_id", id, "codecname", "TEST", "quality", 1);
            Assert.False(new ChannelToken(run.Db).bdq("TEST", 1, id));
            Fails("Codec not installed!", "codecRemove", "server_id", id, "codecname", "TEST", "quality", 1);

            Channel2.mg(run.Db, id);
            Succeeds("codecRemoveAllQualities", "server_id", id, "codecname", "TEST");
            // sv_codec keeps the codec name in its id column, so this counts every quality of TEST
            // left on the server, here quality 2.
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_codec WHERE id = 'TEST' AND server_id = " + id));
        }
    }
}
