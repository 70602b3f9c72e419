/*
 * Drives the hoster control interface through TestServer.Svctl, logged in as the 'hif root' admin
 * that the Running fixture inserts. Each command's reply codes are checked against database rows
 * and against whether a port listens. The fixture starts one server, wipes rows named 'hif ...'
 * and rows tied to such servers or roles, and adds the admin with server_id 0. On dispose it stops
 * the server and wipes again. Most tests build their own servers with Insert, stored inactive on a
 * free port, so each test works on rows it made.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Quaravel.Database;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>Every svctl command against one running server; rows the tests make are named 'hif ...'.</summary>
    [Collection("server")]
    public class HosterInterfaceTests : IClassFixture<HosterInterfaceTests.Running>
    {
        public sealed class Running : IDisposable
        {
            public readonly DbConn Db = TestServer.Database();
            public readonly TestServer Server;

            // cleans only once it holds the one server lock: a test run of another process leaves these rows alone
            public Running()
            {
                // The server is started before Clean, which is what the comment above relies on.
                Server = new TestServer();
                Server.WaitStarted();
                Clean();
                // Svctl logs in with this name and the plain password "secret", and the row stores
                // its MD5.
                Db.execute("INSERT INTO sv_user (name, password, date_created, is_admin, is_anonymous, server_id, active) VALUES ('hif root', MD5('secret'), '20260101000000', 1, 0, 0, 1)");
            }

            void Clean()
            {
                // The subquery finds servers by name. Users, channels and plugins are deleted
                // first, because deleting the servers first would leave the subquery matching
                // nothing.
                const string servers = "(SELECT id FROM sv_server WHERE name LIKE 'hif %')";
                Db.execute("DELETE FROM sv_user WHERE name LIKE 'hif %' OR server_id IN " + servers);
                Db.execute("DELETE FROM sv_channel WHERE server_id IN " + servers);
                Db.execute("DELETE FROM sv_plugin WHERE server_id IN " + servers);
                Db.execute("DELETE FROM sv_server WHERE name LIKE 'hif %'");
                // User-role links go before roles for the same reason: the subquery finds roles by
                // name.
                Db.execute("DELETE FROM sv_user_role WHERE role_id IN (SELECT id FROM sv_role WHERE name LIKE 'hif %')");
                Db.execute("DELETE FROM sv_role WHERE name LIKE 'hif %'");
            }

            public void Dispose()
            {
                Server.Stop();
                Server.Dispose();
                Clean();
            }
        }

        readonly Running run;
        public HosterInterfaceTests(Running run) { this.run = run; }

        /// <summary>
        /// Each argument is sent through ToString, so Svctl("server_start", 42) sends
        /// "server_start" and "42". The result is svctl's printed text.
        /// </summary>
        string Svctl(params object[] command) => run.Server.Svctl("hif root", "secret", Array.ConvertAll(command, c => c.ToString()));

        int Value(string sql) => run.Db.queryValueInt(sql);

        int Insert(string name)
        {
            // Active 0 means the server row exists but is not started. MAX(id) returns the newest
            // row with that name.
            run.Db.execute("INSERT INTO sv_server (name, max_users, port, active, date_created) VALUES ('" + name + "', 10, " + TestServer.FreePort() + ", 0, '20260101000000')");
            return Value("SELECT MAX(id) FROM sv_server WHERE name = '" + name + "'");
        }

        // svctl prints each reply as "<code> <params>" on a line of its own
        static void Reply(string output, string line) => Assert.Matches("(?m)^" + Regex.Escape(line) + " ?$", output);

        /// <summary>
        /// Polls for up to 5000 ms for the port to open. Checks that a port is closed call
        /// TestServer.Listens once, right after the reply.
        /// </summary>
        static bool Listens(int port) => SpinWait.SpinUntil(() => TestServer.Listens(port), 5000);

        [Fact]
        public void ServerStartStatsReloadAndStop()
        {
            int id = Insert("hif running"), port = Value("SELECT port FROM sv_server WHERE id = " + id);
            Reply(Svctl("server_start", id), "100");
            Assert.True(Listens(port));
            Assert.Equal(1, Value("SELECT active FROM sv_server WHERE id = " + id));
            // The 310 line carries the name with + for the space, the id, max users 10, one more
            // number and the port.
            Assert.Matches("310 \"hif\\+running\" " + id + " 10 \\d+ " + port, Svctl("server_stats"));

            Svctl("server_reload", id);
            // The reload is seen in the server's "Stopping" output, after which the port listens
            // again.
            Assert.True(run.Server.WaitFor("Stopping 'hif running'..."));
            Assert.True(Listens(port));

            Reply(Svctl("server_stop", id), "100");
            Assert.False(TestServer.Listens(port));
            Assert.Equal(0, Value("SELECT active FROM sv_server WHERE id = " + id));
            Assert.DoesNotContain("hif+running", Svctl("server_stats"));
        }

        [Fact]
        public void ServerCreateListensAndDeleteRemovesItWithItsUsers()
        {
            int port = TestServer.FreePort();
            // Arguments are name, description, password, max users, port, two flags, homepage and
            // two more values. The reply gives 128 for the new id and 129 once it is started.
            string created = Svctl("server_create", "hif created", "about", "pw", 5, port, 1, 1, "http://home", 0, 0);
            int id = Value("SELECT id FROM sv_server WHERE name = 'hif created'");
            Reply(created, "128 " + id);
            Reply(created, "129 " + id);
            Assert.True(Listens(port));
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_server WHERE id = " + id + " AND description = 'about' AND password = MD5('pw') AND no_anonymous = 1 AND homepage_url = 'http://home'"));
            // A new server gets a channel named 'Lounge'.
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_channel WHERE name = 'Lounge' AND server_id = " + id));

            // a server created inactive is stored inactive and not started
            int idle = TestServer.FreePort();
            Svctl("server_create", "hif idle", "", "", 5, idle, 0, 0, "", 0, 0);
            Assert.Equal(0, Value("SELECT active FROM sv_server WHERE name = 'hif idle'"));
            Assert.False(TestServer.Listens(idle));

            // Arguments are name, password, admin flag and server id, and the 132 reply carries
            // the new user id.
            string user = Svctl("user_create", "hif member", "pw", 0, id);
            Reply(user, "132 " + Value("SELECT id FROM sv_user WHERE name = 'hif member' AND server_id = " + id));

            // Deleting a running server replies 131, as stopping does, then 100. Its users and
            // channels are removed with it.
            string deleted = Svctl("server_delete", id);
            Reply(deleted, "131 " + id);
            Reply(deleted, "100");
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_server WHERE id = " + id));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user WHERE server_id = " + id));
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_channel WHERE server_id = " + id));
            Assert.False(TestServer.Listens(port));
        }

        [Fact]
        public void ServerModifyStartsAndStopsItOnTheNewPort()
        {
            int id = Insert("hif modified"), port = TestServer.FreePort();
            // The reply is 130 for the change and 129 because the server is started on the new
            // port.
            string modified = Svctl("server_modify", id, "hif modified2", "about", 20, port, 0, 1, "http://home", 1, 0);
            Reply(modified, "130 " + id);
            Reply(modified, "129 " + id);
            Assert.True(Listens(port));
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_server WHERE id = " + id + " AND name = 'hif modified2' AND max_users = 20 AND port = " + port + " AND register = 1"));

            // Only the seventh argument differs from the call above, 1 becoming 0. That gives 131
            // and a closed port.
            Reply(Svctl("server_modify", id, "hif modified2", "about", 20, port, 0, 0, "http://home", 1, 0), "131 " + id);
            Assert.False(TestServer.Listens(port));
            // a stopped server that only moves its port stays stopped
            int moved = TestServer.FreePort();
            Assert.DoesNotMatch("(?m)^129 ", Svctl("server_modify", id, "hif modified2", "about", 20, moved, 0, 0, "http://home", 1, 0));
            Assert.False(TestServer.Listens(moved));
            Assert.Equal(0, Value("SELECT active FROM sv_server WHERE id = " + id));
        }

        [Fact]
        public void ServerCloneStartsTheCopyOnItsPort()
        {
            int id = Insert("hif original"), port = TestServer.FreePort();
            // Active is set only in the row, so the original is never started here. The clone is
            // started on the port given to server_clone.
            run.Db.execute("UPDATE sv_server SET active = 1 WHERE id = " + id);
            string cloned = Svctl("server_clone", id, "hif clone", port);
            int clone = Value("SELECT id FROM sv_server WHERE name = 'hif clone' AND port = " + port);
            Reply(cloned, "128 " + clone);
            Reply(cloned, "129 " + clone);
            Assert.True(Listens(port));
            // The clone is stopped so it no longer listens once the test ends.
            Reply(Svctl("server_stop", clone), "100");
        }

        [Fact]
        public void PluginActivateAddsItsRowAndDeactivateRemovesIt()
        {
            int id = Insert("hif plugins");
            string rows = "SELECT COUNT(*) FROM sv_plugin WHERE id = 'sv_chat' AND server_id = " + id;
            Reply(Svctl("plugin_activate", id, "sv_chat"), "100");
            Assert.Equal(1, Value(rows));
            // Activating a plugin that is already active gives 240.
            Reply(Svctl("plugin_activate", id, "sv_chat"), "240");
            Reply(Svctl("plugin_deactivate", id, "sv_chat"), "100");
            Assert.Equal(0, Value(rows));
        }

        [Fact]
        public void UserCreateModifyAndDelete()
        {
            int id = Insert("hif users");
            Svctl("user_create", "hif user", "pw", 1, id);
            string user = "SELECT id FROM sv_user WHERE name = 'hif user' AND password = MD5('pw') AND is_admin = 1 AND server_id = " + id;
            int uid = Value(user);
            // The same name on the same server gives 225.
            Reply(Svctl("user_create", "hif user", "pw", 1, id), "225");

            // The last two arguments become is_admin 0 and server_id 0, as the check below shows.
            Reply(Svctl("user_modify", uid, "pw2", 0, 0), "133 " + uid);
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_user WHERE id = " + uid + " AND password = MD5('pw2') AND is_admin = 0 AND server_id = 0"));

            Reply(Svctl("user_delete", uid), "100");
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_user WHERE id = " + uid));
        }

        [Fact]
        public void UserCloneCanLogInWithTheCopiedRoles()
        {
            int id = Insert("hif from"), to = Insert("hif to");
            Svctl("user_create", "hif source", "pw", 1, id);
            int uid = Value("SELECT id FROM sv_user WHERE name = 'hif source'");
            // The role belongs to the source server and is linked with channel_id 0.
            run.Db.execute("INSERT INTO sv_role (name, server_id) VALUES ('hif role', " + id + ")");
            int role = Value("SELECT MAX(id) FROM sv_role WHERE name = 'hif role'");
            run.Db.execute("INSERT INTO sv_user_role (user_id, role_id, channel_id) VALUES (" + uid + ", " + role + ", 0)");

            Reply(Svctl("user_clone", uid, to, "hif copy", "pw3"), "100");
            int copy = Value("SELECT id FROM sv_user WHERE name = 'hif copy' AND server_id = " + to + " AND is_admin = 1");   // the source's settings are copied
            // The copy's role is one named 'hif role' on the target server, not the source's role.
            Assert.Equal(1, Value("SELECT COUNT(*) FROM sv_user_role ur JOIN sv_role r ON r.id = ur.role_id WHERE ur.user_id = " + copy + " AND r.name = 'hif role' AND r.server_id = " + to));
            // Logging in as the copy gives the 309 reply to server_stats.
            Reply(run.Server.Svctl("hif copy", "pw3", "server_stats"), "309");
        }

        [Fact]
        public void RefusesWrongArgumentCountUnknownServerAndLowPort()
        {
            // Hif sends the raw line. In both lines, the first number matches the count the
            // command takes and the second the count sent.
            Assert.Contains("204 \"SERVER_STOP\" 1 0", run.Server.Hif("hif root", "secret", "server_stop"));
            Assert.Contains("206 \"SERVER_STATS\" 0 1", run.Server.Hif("hif root", "secret", "server_stats 1"));
            // An id with no server gives 217.
            Reply(Svctl("server_start", 999999), "217");
            // Port 999 is refused with 203, and the check below confirms no row is written.
            Reply(Svctl("server_create", "hif low", "", "", 5, 999, 0, 1, "", 0, 0), "203");
            Assert.Equal(0, Value("SELECT COUNT(*) FROM sv_server WHERE name = 'hif low'"));
        }
    }
}
