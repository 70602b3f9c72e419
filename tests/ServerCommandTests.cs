using System;
using System.Linq;
using Quaravel.Database;
using Quaravel.Tools;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>The server group's commands, sent by an admin (and a plain user) over a voice client.</summary>
    [Collection("server")]
    public class ServerCommandTests : IClassFixture<ServerCommandTests.Fixture>
    {
        public sealed class Fixture : IDisposable
        {
            public readonly DbConn Db = TestServer.Database();
            public readonly LoginInfo A, B;
            public readonly int Root, Bob, Eve, Dave;
            public readonly TestServer Server;

            public Fixture()
            {
                // Test servers left over from an interrupted run are removed first.
                RemoveTestServers(Db);
                A = AddServer(Db, "srvcmd", false);
                // The refusal tests rely on B not running.
                B = AddServer(Db, "srvcmd idle", false);
                B.pn = false;
                B.j();
                AddChannel(Db, A, "lobby");
                Root = AddUser(Db, A, "root", "rootpw");
                D root = new D(Db, Root) { qr = true };
                root.j();
                Bob = AddUser(Db, A, "bob", "bobpw");
                Eve = AddUser(Db, A, "eve", "evepw");
                // Dave is not a member of A here; the members test adds him and removes him.
                Dave = new D(Db) { qn = "srvcmd dave", qo = Crypt.md5("x"), qt = "dave", qx = true }.rn();
                Server = new TestServer();
                Server.WaitStarted();
            }

            public void Dispose()
            {
                Server.Dispose();
                // Dave's rows go before Dave, and A's bans before the servers are removed.
                Authenticator.sc(Db, Dave);
                new D(Db).rn(Dave);
                Bans.bdl(Db, A.pg);
                RemoveTestServers(Db);
            }
        }

        readonly Fixture f;

        public ServerCommandTests(Fixture fixture) { f = fixture; }

        /// <summary>The head args, then the server settings in protocol order with the rest at defaults.</summary>
        static object[] Args(object[] head, int maxUsers, int port, bool active, string homepage)
        {
            // 19 settings follow the head in protocol order; with a 3-item head that is 22
            // arguments. A setting out of place shifts every one after it.
            return head.Concat(new object[] { maxUsers, port, false, active, homepage, false, false, 0, 0, "SPEX", 8, false, "", "", "", false, "", "", false }).ToArray();
        }

        [Fact]
        public void AdminCreatesListsModifiesStopsStartsAndDeletesAServer()
        {
            int port = TestServer.FreePort();
            using (VoiceClient root = LoggedIn(f.A, "root", "rootpw"))
            {
                root.Send("server_create", Args(new object[] { "voice test created", "desc", "" }, 5, port, true, "http://home"));
                // server_create answers 140 with the new id, then 141 with the same id.
                int id = int.Parse(root.Expect("140 ").Substring(4));
                root.Expect("141 " + id);
                LoginInfo s = new LoginInfo(f.Db, id);
                Assert.Equal(new object[] { "voice test created", "desc", 5, port, true, "http://home" }, new object[] { s.pi, s.pj, s.ph, s.pm, s.pn, s.pp });
                using (new VoiceClient(port)) { }          // greets: the server runs

                root.Send("server_list");
                Assert.Contains(root.List("300", "302"), l => l.StartsWith("301 " + id + " "));
                root.Send("server_shortlist");
                Assert.Contains("304 " + id + " " + Quaravel.API.Tools.encode("voice test created"), root.List("303", "305"));
                root.Send("server_info", id);
                root.Expect("357 " + id + " ");

                root.Send("server_modify", Args(new object[] { id, "voice test renamed", "desc2" }, 6, port, true, "http://other"));
                root.Expect("130 " + id);
                s = new LoginInfo(f.Db, id);
                Assert.Equal(new object[] { "voice test renamed", "desc2", 6, "http://other", true }, new object[] { s.pi, s.pj, s.ph, s.pp, s.pn });
                root.Send("server_modify_basic", id, "voice test basic", "desc3", true, "http://basic", 0, 0, "SPEX", 9);
                root.Expect("130 " + id);
                root.Send("server_set_password", id, Crypt.md5("pw"));
                root.Expect("130 " + id);
                s = new LoginInfo(f.Db, id);
                Assert.Equal(new object[] { "voice test basic", true, 9, Crypt.md5("pw") }, new object[] { s.pi, s.po, s.pu, s.pk });

                // Stopping must clear the stored state and also release the port.
                root.Send("server_stop", id);
                root.Expect("100");
                Assert.False(new LoginInfo(f.Db, id).pn);
                Assert.False(TestServer.Listens(port));
                root.Send("server_start", id);
                root.Expect("100");
                using (new VoiceClient(port)) { }

                root.Send("server_delete", id);
                // Deletion answers 131 with the id, then 100.
                root.Expect("131 " + id);
                root.Expect("100");
                Assert.False(LoginInfo.qf(f.Db, id));
                Assert.False(TestServer.Listens(port));
            }
        }

        [Fact]
        public void AdminManagesMembersMessagesKicksAndBans()
        {
            using (VoiceClient root = LoggedIn(f.A, "root", "rootpw"), bob = LoggedIn(f.A, "bob", "bobpw"), eve = LoggedIn(f.A, "eve", "evepw"))
            {
                root.Send("server_send_message", "hello");
                bob.Expect("408 " + f.Root + " " + Quaravel.API.Tools.encode("hello"));

                root.Send("server_add_user", f.A.pg, f.Dave);
                root.Expect("138");
                root.Send("server_user_list", f.A.pg);
                Assert.Equal(new[] { "307 " + f.Dave + " " + f.A.pg }, root.List("306", "308"));
                root.Send("server_remove_user", f.A.pg, f.Dave);
                root.Expect("100");
                Assert.False(Authenticator.sa(f.Db, f.Dave, f.A.pg));

                // a kick bans the address for a minute; server_remove_userban lifts the ban on an online user's address
                root.Send("server_kickuser", f.A.pg, f.Eve);
                root.Expect("417 " + f.Eve + " " + f.Root);
                root.Expect("100");
                Assert.True(eve.WaitClosed());
                // Every client connects from loopback, so the kick bans 127.0.0.1.
                Assert.True(new Bans(f.Db).le(f.A.pg, "127.0.0.1"));
                root.Send("server_remove_userban", f.A.pg, f.Bob);
                root.Expect("100");
                Assert.False(new Bans(f.Db).le(f.A.pg, "127.0.0.1"));

                root.Send("server_add_userban", f.A.pg, f.Bob, "bye", "20991231235959");
                // A user ban also kicks the user (417) before the 138 reply.
                root.Expect("417 " + f.Bob + " " + f.Root);
                root.Expect("138");
                Assert.True(bob.WaitClosed());
                root.Send("server_ban_list", f.A.pg);
                string ban = Assert.Single(root.List("395", "397"));
                Assert.StartsWith("396 " + f.A.pg + " " + Quaravel.API.Tools.encode("127.0.0.1"), ban);
                Assert.Contains(" " + f.Root + " " + Quaravel.API.Tools.encode("bye") + " 20991231235959", ban);
                // The ban is removed so the next steps start with no ban on 127.0.0.1.
                root.Send("server_remove_ban", f.A.pg, "127.0.0.1");
                root.Expect("100");

                root.Send("server_add_ban", f.A.pg, "10.0.0.0/8", "net", "20991231235959");
                root.Expect("138");
                Assert.True(new Bans(f.Db).le(f.A.pg, "10.0.0.0/8"));
                root.Send("server_add_ban", f.A.pg, "10.0.0.0/8", "again", "20991231235959");
                root.Expect("552");                         // already banned
                root.Send("server_remove_ban", f.A.pg, "10.0.0.0/8");
                root.Expect("100");
                root.Send("server_remove_ban", f.A.pg, "10.0.0.0/8");
                root.Expect("230");                         // no such ban
            }
        }

        [Fact]
        public void CommandsRefuseWhatTheyCheck()
        {
            using (VoiceClient root = LoggedIn(f.A, "root", "rootpw"), bob = LoggedIn(f.A, "bob", "bobpw"))
            {
                bob.Send("server_delete", f.A.pg);
                bob.Expect("209");                          // protocol permission
                bob.Send("server_info", f.B.pg);
                bob.Expect("202");                          // neither IM nor a member
                root.Send("server_info", 999999);
                root.Expect("217");
                root.Send("server_create", Args(new object[] { "voice test dup", "", "" }, 5, f.A.pm, false, ""));
                root.Expect("550");                         // port taken
                // Moving idle server B onto A's port is refused with 219.
                root.Send("server_modify", Args(new object[] { f.B.pg, "voice test srvcmd idle", "" }, 5, f.A.pm, false, ""));
                root.Expect("219");
                root.Send("server_add_user", f.A.pg, 999999);
                root.Expect("545");
                root.Send("role_create", f.A.pg, "srvcmd dave");
                int role = int.Parse(root.Expect("139 ").Substring(4));
                // Dave holds a role on A without being a member. The refusal below must leave that
                // assignment alone.
                RoleAssignmentStore.rt(f.Db, f.Dave, role, 0);
                root.Send("server_remove_user", f.A.pg, f.Dave);
                root.Expect("214");                         // no member: what he holds on the server stays
                root.Send("server_add_userban", f.B.pg, f.Bob, "", "20991231235959");
                root.Expect("546");                         // server not running
                root.Send("server_add_ban", f.A.pg, "no address", "", "20991231235959");
                root.Expect("551");                         // not an address
                root.Send("server_kickuser", f.A.pg, 999999);
                root.Expect("227");
                root.Send("server_start", f.A.pg);
                root.Expect("221");                         // already running
                root.Send("server_stop", f.B.pg);
                root.Expect("223");
                // The assignment made above is still there after the refused removal.
                Assert.Equal(1, f.Db.queryValueInt("SELECT COUNT(*) FROM sv_user_role WHERE user_id = " + f.Dave));
                // The role's assignments go before the role itself.
                RoleAssignmentStore.rw(f.Db, role);
                new Role(f.Db, role).J();
            }
        }
    }
}
