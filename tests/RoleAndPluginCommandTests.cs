/*
 * Tests the voice protocol's role, permission and plugin commands against one running test server.
 * Before starting the TestServer, RolePluginServer creates two server rows, sets pn false on the
 * second and saves it, sets qr on the admin's D row, adds three more users, and deletes the CHAT
 * row from sv_permissionlist. Clean runs before and after. For each "voice test" server, it calls
 * RolePermission.pe, RoleAssignmentStore.rw and J for every Role, then PluginEntry.ol and
 * PluginFile J. Tests send commands with Send and read replies with Expect or List, with helpers
 * for permission lookup, role creation and sv_chat traffic. Roles a test creates and does not
 * delete stay in the database until the fixture's Clean.
 */
using System;
using System.Linq;
using Quaravel.Database;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>One server for the class: "voice test roles" (running) and "voice test other" (not running).</summary>
    public sealed class RolePluginServer : IDisposable
    {
        public readonly DbConn Db = TestServer.Database();
        public readonly LoginInfo Main, Other;
        public readonly int Lobby, Admin, Alice, Bob, Carol;
        readonly TestServer server;

        public RolePluginServer()
        {
            Clean();
            Main = AddServer(Db, "roles", false);
            Other = AddServer(Db, "other", false);
            // Other gets pn false and is saved before the server starts. Its roles and plugins
            // serve as the second server in the cross-server refusals.
            Other.pn = false;
            Other.j();
            Lobby = AddChannel(Db, Main, "lobby");
            Admin = AddUser(Db, Main, "admin", "pw");
            // The admin's D row gets qr set and is saved with j, before the server reads the
            // database.
            D admin = new D(Db, Admin);
            admin.qr = true;
            admin.j();
            Alice = AddUser(Db, Main, "alice", "pw");
            Bob = AddUser(Db, Main, "bob", "pw");
            Carol = AddUser(Db, Main, "carol", "pw");
            // as on a fresh database: the CHAT permission comes in only when this start reads the plugins
            Db.execute(Db.createCommand("DELETE FROM sv_permissionlist WHERE name = 'CHAT'"));
            // No plugin configuration is passed. The tests below activate sv_chat and sv_vmail
            // themselves.
            server = new TestServer();
            server.WaitStarted();
        }

        void Clean()
        {
            foreach (LoginInfo s in LoginInfo.bdx(Db).Where(s => s.pi.StartsWith("voice test")))
            {
                // For each role, pe and rw run before J, so these calls are made while the role
                // row still exists.
                foreach (Role r in Role.bdv(Db, s.pg)) { RolePermission.pe(Db, r.oo); RoleAssignmentStore.rw(Db, r.oo); r.J(); }
                foreach (PluginEntry p in PluginEntry.ol(Db, s.pg)) PluginEntry.ol(Db, p.oh, s.pg);
                foreach (PluginFile f in PluginFile.bds(Db, s.pg)) f.J();
            }
            RemoveTestServers(Db);
        }

        public void Dispose()
        {
            server.Dispose();
            Clean();
        }
    }

    [Collection("server")]
    public class RoleAndPluginCommandTests : IClassFixture<RolePluginServer>
    {
        readonly RolePluginServer s;

        public RoleAndPluginCommandTests(RolePluginServer s) { this.s = s; }

        static int PermissionId(VoiceClient c, string name)
        {
            c.Send("role_permissionlist");
            // Reads the lines List collects between 389 and 391 and picks the one whose third
            // field equals the encoded name. For a line "<code> 17 <encoded CHAT>", this returns
            // 17. Single throws on zero or several matches, so a missing CHAT row fails the first
            // test here.
            return int.Parse(c.List("389", "391").Single(l => l.Split(' ')[2] == Quaravel.API.Tools.encode(name)).Split(' ')[1]);
        }

        static int CreateRole(VoiceClient c, int serverId, string name)
        {
            c.Send("role_create", serverId, name);
            // Everything after the four characters "139 " is parsed as the new role id, so "139
            // 42" gives 42.
            return int.Parse(c.Expect("139 ").Substring(4));
        }

        /// <summary>The next line the plugin sent to this client (409 "plugin" "data") with the reply code, decoded.</summary>
        static string PluginReply(VoiceClient c, string code, string plugin = "sv_chat")
        {
            // Same layout as the whiteboard reply: p[2] is the quoted, encoded payload that starts
            // with the code.
            string[] p = c.Expect("409 \"" + plugin + "\" \"" + code + "+").Split(' ');
            return Quaravel.API.Tools.decode(p[2].Trim('"')).TrimEnd();
        }

        static void Chat(VoiceClient c, string command, params object[] args)
        {
            // Each argument gets a leading space. Strings are encoded with Tools.encode, and other
            // values keep their ToString form, so Chat(bob, "cmsg", 5, "x") sends "cmsg 5 " plus
            // the encoding of "x".
            c.Send("plugin_data", "sv_chat", command + string.Concat(args.Select(a => " " + (a is string ? Quaravel.API.Tools.encode((string)a) : a))));
        }

        [Fact]
        public void AdminManagesRolesAndPluginsAndUsersChatThroughTheChatPlugin()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby), alice = LoggedIn(s.Main, "alice", "pw", s.Lobby), bob = LoggedIn(s.Main, "bob", "pw", s.Lobby))
            {
                // Needs the CHAT row that the fixture deleted and the server start added back;
                // otherwise PermissionId throws.
                int chat = PermissionId(admin, "CHAT");
                int role = CreateRole(admin, s.Main.pg, "chatters");
                admin.Send("role_set_permission", role, chat, 1, 1);
                admin.Expect("138");
                // After the rename, both role_info and role_list show "talkers" together with the
                // server's pg and 0.
                admin.Send("role_modify", role, s.Main.pg, "talkers");
                admin.Expect("138");
                admin.Send("role_info", role);
                Assert.Equal("385 " + role + " \"talkers\" " + s.Main.pg + " 0", admin.Expect("385 "));
                Assert.Equal(new[] { "387 " + role + " " + chat + " 1 1" }, admin.List("386", "388"));
                admin.Send("role_list");
                Assert.Contains("383 " + role + " \"talkers\" " + s.Main.pg + " 0", admin.List("382", "384"));

                // alice and bob both join the role, with 0 as the third argument, so both may use
                // the chat plugin below.
                admin.Send("role_assign", role, s.Alice, 0);
                admin.Expect("100");
                admin.Send("role_assign", role, s.Bob, 0);
                admin.Expect("100");
                admin.Send("role_user_info", s.Alice);
                Assert.Equal(new[] { "393 " + s.Alice + " " + s.Main.pg + " " + role }, admin.List("392", "394"));

                admin.Send("plugin_list");
                Assert.Contains(admin.List("312", "314"), l => l.StartsWith("313 \"sv_chat\" "));
                // The same plugin_exists query answers 239 before activation and 126 with the name
                // after it, so the two replies tell the states apart.
                admin.Send("plugin_exists", "sv_chat");
                admin.Expect("239");
                admin.Send("plugin_activate", "sv_chat", s.Main.pg);
                admin.Expect("100");
                // Activation announces 410 "sv_chat" to other logged-in clients, as alice's line
                // shows. Deactivation later announces 411.
                alice.Expect("410 \"sv_chat\"");
                admin.Send("plugin_exists", "sv_chat");
                admin.Expect("126 \"sv_chat\"");
                // A quota row for the Other server is inserted straight into the database with oj
                // 7, so the next command can be shown to leave it alone.
                new PluginEntry(s.Db) { oh = "sv_chat", oi = s.Other.pg, oj = 7 }.I();
                admin.Send("plugin_set_quota", "sv_chat", s.Main.pg, 1000);
                admin.Expect("100");
                Assert.Equal(7, new PluginEntry(s.Db, "sv_chat", s.Other.pg).oj);   // the other server's quota stays
                admin.Send("plugin_list_server", s.Main.pg);
                // After the quota is set, the server's plugin list holds exactly one line: the
                // name, the server, 1000 and 0.
                Assert.Equal(new[] { "316 \"sv_chat\" " + s.Main.pg + " 1000 0" }, admin.List("315", "317"));

                // gmsg is delivered both to bob and back to the sender alice as 100, with the
                // sender's id and the encoded text.
                Chat(alice, "gmsg", "hello all");
                Assert.Equal("100 " + s.Alice + " " + Quaravel.API.Tools.encode("hello all"), PluginReply(bob, "100"));
                Assert.Equal("100 " + s.Alice + " " + Quaravel.API.Tools.encode("hello all"), PluginReply(alice, "100"));
                // cmsg takes a channel id and arrives at alice as 101. pmsg takes a user id and
                // arrives as 102, each with the sender's id.
                Chat(bob, "cmsg", s.Lobby, "in the lobby");
                Assert.Equal("101 " + s.Bob + " " + Quaravel.API.Tools.encode("in the lobby"), PluginReply(alice, "101"));
                Chat(bob, "pmsg", s.Alice, "just you");
                Assert.Equal("102 " + s.Bob + " " + Quaravel.API.Tools.encode("just you"), PluginReply(alice, "102"));

                // Once bob has left the role, his gmsg is answered only with a 203 plugin line.
                admin.Send("role_revoke", role, s.Bob, 0);
                admin.Expect("138");
                Chat(bob, "gmsg", "still here?");
                PluginReply(bob, "203");
                // The UC permission with 1 and 0 is added to the role. After role_reevaluate,
                // alice, still a member, receives 352 "uc" 1 0 0 0.
                admin.Send("role_set_permission", role, PermissionId(admin, "UC"), 1, 0);
                admin.Expect("138");
                admin.Send("role_reevaluate", role);
                admin.Expect("138");
                alice.Expect("352 \"uc\" 1 0 0 0");

                // After deactivation, plugin_data is no longer passed to sv_chat: alice receives a
                // plain 239 instead of a 409 line.
                admin.Send("plugin_deactivate", "sv_chat", s.Main.pg);
                admin.Expect("100");
                alice.Expect("411 \"sv_chat\"");
                Chat(alice, "gmsg", "gone?");
                alice.Expect("239");
                admin.Send("plugin_rescan");
                admin.Expect("100");

                admin.Send("role_assign", role, s.Carol, 0);   // carol is not connected
                admin.Expect("100");
                admin.Send("role_delete", role);
                admin.Expect("138");
                // The count checks that deleting the role also removed carol's assignment,
                // although she never connected.
                Assert.Equal(0, s.Db.queryValueInt("SELECT COUNT(*) FROM sv_user_role WHERE role_id = " + role));
                admin.Send("role_list");
                Assert.DoesNotContain(admin.List("382", "384"), l => l.StartsWith("383 " + role + " "));
            }
        }

        [Fact]
        public void RoleAndPluginCommandsRefuseWhatTheyCheck()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby), carol = LoggedIn(s.Main, "carol", "pw", s.Lobby))
            {
                // The id 999999 is not expected to exist. Each command here is paired with the
                // reply the test expects for it.
                admin.Send("role_create", 999999, "nowhere");
                admin.Expect("553");
                admin.Send("role_delete", 999999);
                admin.Expect("541");
                int sub = CreateRole(admin, s.Main.pg, "subadmins");
                admin.Send("role_set_permission", 999999, 1, 1, 1);
                admin.Expect("541");
                admin.Send("role_set_permission", sub, 999999, 1, 1);
                admin.Expect("544");
                admin.Send("role_assign", sub, 999999, 0);
                admin.Expect("214");
                admin.Send("role_revoke", sub, 999999, 0);
                admin.Expect("542");
                admin.Send("plugin_activate", "no_such_plugin", s.Main.pg);
                admin.Expect("239");
                admin.Send("plugin_deactivate", "sv_chat", s.Main.pg);
                admin.Expect("241");
                // A negative quota gets 203 even though sv_chat is inactive, while a valid quota
                // for the same inactive plugin gets 241.
                admin.Send("plugin_set_quota", "sv_chat", s.Main.pg, -1);
                admin.Expect("203");
                admin.Send("plugin_set_quota", "sv_chat", s.Main.pg, 5);
                admin.Expect("241");
                admin.Send("plugin_data", "sv_chat", "hi");
                admin.Expect("239");

                // carol may manage and assign this server's roles and plugins, nothing global
                carol.Send("role_create", s.Main.pg, "not yet");
                // Without a role, carol is refused role_create with 209.
                carol.Expect("209");
                // sub receives SRM, SRA and SP, each with 1 and 0. The role rich, made next on the
                // same server, gets SM with 1 and 1.
                foreach (string p in new[] { "SRM", "SRA", "SP" })
                    admin.Send("role_set_permission", sub, PermissionId(admin, p), 1, 0);
                admin.Send("role_assign", sub, s.Carol, 0);
                admin.Expect("100");
                int foreign = CreateRole(admin, s.Other.pg, "foreign");
                int rich = CreateRole(admin, s.Main.pg, "rich");
                admin.Send("role_set_permission", rich, PermissionId(admin, "SM"), 1, 1);

                carol.Send("role_create", s.Other.pg, "elsewhere");
                carol.Expect("540");
                carol.Send("role_info", foreign);
                carol.Expect("540");
                // Assigning the role of another server gets 238, while assigning rich on carol's
                // own server gets 202.
                carol.Send("role_assign", foreign, s.Carol, 0);
                carol.Expect("238");
                carol.Send("role_set_permission", foreign, PermissionId(carol, "SM"), 0, 0);
                carol.Expect("540");
                carol.Send("role_assign", rich, s.Carol, 0);
                carol.Expect("202");
                carol.Send("plugin_activate", "sv_chat", s.Other.pg);
                carol.Expect("202");
                admin.Send("plugin_activate", "sv_chat", s.Main.pg);
                admin.Expect("100");
                carol.Send("plugin_activate", "sv_chat", s.Main.pg);
                // carol can reach sv_chat on Main, but it is already active, so she gets 240 where
                // admin got 100.
                carol.Expect("240");
                carol.Send("plugin_data", "sv_chat", "hi");
                // carol holds no CHAT permission, so the plugin answers her hi with 203.
                PluginReply(carol, "203");
                // Leaves sv_chat inactive again, as the other tests here expect when they check
                // plugin_exists or activate it with reply 100.
                admin.Send("plugin_deactivate", "sv_chat", s.Main.pg);
                admin.Expect("100");
            }
        }

        [Fact]
        public void VoicemailTravelsThroughPluginDataWithinThePluginQuota()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby), alice = LoggedIn(s.Main, "alice", "pw", s.Lobby))
            {
                int mailers = CreateRole(admin, s.Main.pg, "mailers");
                admin.Send("role_set_permission", mailers, PermissionId(admin, "VMAIL"), 1, 0);
                admin.Send("role_assign", mailers, s.Alice, 0);
                admin.Expect("100");
                admin.Send("plugin_activate", "sv_vmail", s.Main.pg);
                admin.Expect("100");
                admin.Send("plugin_set_quota", "sv_vmail", s.Main.pg, 1000);
                admin.Expect("100");
                // The finally block deactivates sv_vmail even if an assertion fails, so later
                // tests find it inactive.
                try
                {
                    // The recipient (alice's id) and the subject are encoded, followed by 1. The
                    // second word of admin's 102 reply is the new mail's id.
                    admin.Send("plugin_data", "sv_vmail", "sendmail " + Quaravel.API.Tools.encode(s.Alice.ToString()) + " " + Quaravel.API.Tools.encode("hi") + " 1");
                    string mail = PluginReply(admin, "102", "sv_vmail").Split(' ')[1];
                    // The three bytes 7, 8, 9 travel as the Base64 text "BwgJ", and getmail must
                    // return the same text in quotes.
                    admin.Send("plugin_data", "sv_vmail", "voicedata " + mail + " " + Convert.ToBase64String(new byte[] { 7, 8, 9 }));
                    admin.Send("plugin_data", "sv_vmail", "voicedata_end " + mail);
                    // voicedata_end is answered with 103 to admin, and alice is notified with 100
                    // plus the mail id.
                    PluginReply(admin, "103", "sv_vmail");
                    Assert.Equal("100 " + mail, PluginReply(alice, "100", "sv_vmail"));
                    alice.Send("plugin_data", "sv_vmail", "getmail " + mail);
                    Assert.Equal("304 " + mail + " \"" + Convert.ToBase64String(new byte[] { 7, 8, 9 }) + "\"", PluginReply(alice, "304", "sv_vmail"));
                    PluginReply(alice, "305", "sv_vmail");
                    // While the mail is stored, ok on the sv_vmail quota row is above zero.
                    Assert.NotEqual(0, new PluginEntry(s.Db, "sv_vmail", s.Main.pg).ok);
                    alice.Send("plugin_data", "sv_vmail", "deletemail " + mail);
                    alice.Send("plugin_data", "sv_vmail", "getmail " + mail);
                    PluginReply(alice, "202", "sv_vmail");
                    Assert.Equal(0, new PluginEntry(s.Db, "sv_vmail", s.Main.pg).ok);   // the deleted mail's bytes are free again
                }
                finally
                {
                    admin.Send("plugin_deactivate", "sv_vmail", s.Main.pg);
                    admin.Expect("100");
                }
            }
        }
    }
}
