/*
 * Tests the user commands against one running test server for the class. A fixture writes a
 * server, a channel and two accounts to the database and starts the server; when the class is done
 * it stops the server and removes the rows. Each test logs clients in through the fixture's Login,
 * sends commands and waits for the reply codes the server should send. The tests cover account
 * administration, guest registration, the user state that other clients are told about, muting of
 * audio, and refused requests.
 */
using System;
using Quaravel.Database;
using Quaravel.Tools;
using ServerCore;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>One server (password "srvpw") with an operator "root", a plain user "bob" and a channel.</summary>
    public sealed class UserCommandServer : IDisposable
    {
        public readonly DbConn Db = TestServer.Database();
        public readonly LoginInfo Info;
        public readonly int Lobby, Root, Bob;
        readonly TestServer server;

        /// <summary>
        /// Old test servers are removed first, so rows left by an aborted run cannot clash. The
        /// server is started only after every row is written, and WaitStarted holds the constructor
        /// until it is up.
        /// </summary>
        public UserCommandServer()
        {
            VoiceClientTests.RemoveTestServers(Db);
            Info = VoiceClientTests.AddServer(Db, "users", false);
            // The server password is stored as its md5 while anonlogin sends the plain text.
            // Root's account below uses the same pairing.
            Info.pk = Crypt.md5("srvpw");
            Info.j();
            Lobby = VoiceClientTests.AddChannel(Db, Info, "lobby");
            Root = new D(Db) { qn = "root", qo = Crypt.md5("rootpw"), qv = Info.pg, qr = true }.rn();
            Bob = VoiceClientTests.AddUser(Db, Info, "bob", "bobpw");
            server = new TestServer();
            server.WaitStarted();
        }

        /// <summary>A client logged in as the user (anonymously with the server password when name is null) under
        /// a nickname no earlier test used, so a session the server has not yet dropped holds none of them.</summary>
        public VoiceClient Login(string name, string password, string nick, out int id)
        {
            VoiceClient c = new VoiceClient(Info.pm);
            if (name == null) c.Send("anonlogin", "srvpw", nick, VoiceClientTests.Version, false);
            else c.Send("login", name, password, nick, VoiceClientTests.Version, false);
            // Login waits for 104 and then for the 116 line. Substring(4) cuts off the code and
            // its space, so '116 42' gives id 42.
            c.Expect("104");
            id = int.Parse(c.Expect("116 ").Substring(4));
            return c;
        }

        public void Dispose()
        {
            server.Dispose();
            VoiceClientTests.RemoveTestServers(Db);
        }
    }

    /// <summary>
    /// Classes in the 'server' collection are not run in parallel by xUnit. The file below uses the
    /// same database and collection. One fixture instance is shared by every test in this class.
    /// </summary>
    [Collection("server")]
    public class UserCommandTests : IClassFixture<UserCommandServer>
    {
        const string Expires = "20300101000000";
        readonly UserCommandServer s;

        public UserCommandTests(UserCommandServer s) { this.s = s; }

        [Fact]
        public void OperatorCreatesModifiesListsAndDeletesAccountsAndGetsATemporaryPassword()
        {
            int id;
            using (VoiceClient root = s.Login("root", "rootpw", "root1", out id))
            {
                // Account commands send passwords as md5, yet carol later logs in with the plain
                // 'c2'. The new account's id is read from the 132 reply.
                root.Send("user_create", "carol", Crypt.md5("c1"), false, s.Info.pg, false, Expires);
                int carol = int.Parse(root.Expect("132 ").Substring(4));
                root.Send("user_modify", carol, "carol2", false, s.Info.pg, true, true, Expires);
                root.Expect("133 " + carol);
                root.Send("user_set_password", carol, Crypt.md5("c2"));
                root.Expect("133 " + carol);

                root.Send("user_info", carol);
                Assert.StartsWith("356 " + carol + " \"carol2\"", root.Expect("356 "));
                // The info reply is followed by two lists, and both are read here so that their
                // lines are used up before the next command. The first list must include this
                // server.
                Assert.Contains(root.List("303", "305"), l => l.StartsWith("304 " + s.Info.pg + " "));
                root.List("306", "308");
                root.Send("user_list");
                Assert.Contains(root.List("340", "342"), l => l.StartsWith("341 " + carol + " \"carol2\""));
                root.Send("user_shortlist_server", s.Info.pg);
                Assert.Contains("344 " + carol + " \"carol2\"", root.List("343", "345"));
                root.Send("user_role_info", carol);
                root.List("346", "348");
                // user_role_info answers with two lists, and the second one must be empty.
                Assert.Empty(root.List("349", "351"));

                using (VoiceClient c = s.Login("carol2", "c2", "carol", out id))
                {
                    // Here the account being deleted is logged in. Root gets 100, while carol's
                    // session gets 134 and is then closed by the server.
                    root.Send("user_delete", carol);
                    root.Expect("100");
                    c.Expect("134");
                    Assert.True(c.WaitClosed());
                }
                Assert.False(D.rk(s.Db, "carol2", s.Info.pg));

                root.Send("request_temppw");
                // The temporary password comes back quoted in the 121 reply and must be 10
                // characters long. A fresh client then uses it in place of the server password for
                // an anonymous login.
                string temp = root.Expect("121 ").Substring(4).Trim('"');
                Assert.Equal(10, temp.Length);
                using (VoiceClient g = new VoiceClient(s.Info.pm))
                {
                    g.Send("anonlogin", temp, "temp guest", VoiceClientTests.Version, false);
                    g.Expect("104");
                }
            }
        }

        [Fact]
        public void GuestAllowedToRegisterLogsInWithTheNewAccount()
        {
            int id, gus;
            using (VoiceClient root = s.Login("root", "rootpw", "root2", out id), guest = s.Login(null, null, "gus", out gus))
            {
                // The guest is named by the session id that Login parsed from its 116 reply. The
                // guest learns of the permission through 124, and 125 confirms the registration.
                root.Send("user_allow_register", gus);
                root.Expect("100");
                guest.Expect("124");
                guest.Send("user_register", "gus", "guspw");
                guest.Expect("125");
            }
            // The empty block is the check: Login must receive 104 and 116 for the account the
            // guest just registered.
            using (VoiceClient again = s.Login("gus", "guspw", "gus again", out id)) { }
        }

        [Fact]
        public void OthersSeeNameStatusAwayAndRecordingAndAMovedUserAndMutedSpeakerIsSilenced()
        {
            int id;
            using (VoiceClient root = s.Login("root", "rootpw", "root3", out id), bob = s.Login("bob", "bobpw", "bob3", out id))
            {
                // Each change bob makes is sent to root with bob's id. The away message arrives
                // trimmed, so ' lunch ' becomes "lunch".
                bob.Send("user_set_name", "bobby");
                bob.Expect("100");
                root.Expect("404 " + s.Bob + " \"bobby\"");
                bob.Send("user_set_status", 4);
                root.Expect("403 " + s.Bob + " 4");
                bob.Send("user_set_away_message", " lunch ");
                root.Expect("405 " + s.Bob + " \"lunch\"");
                bob.Send("user_recording", true);
                root.Expect("406 " + s.Bob + " 1");

                // Root moves bob into the lobby and then switches there too, so both are in the
                // same channel before UDP is registered and audio is sent.
                root.Send("user_move", s.Bob, s.Lobby);
                root.Expect("100");
                bob.Expect("402 " + s.Bob + " " + s.Lobby);
                root.Send("channel_switch", s.Lobby);
                root.Expect("100");
                root.RegisterUdp();
                bob.RegisterUdp();
                uint source;
                bob.SendAudio(new byte[] { 1, 2 });
                Assert.Equal(new byte[] { 1, 2 }, root.ReceiveAudio(out source));
                // While bob is muted his packet is not relayed and ReceiveAudio returns null.
                // After unmute, the next packet arrives again.
                root.Send("user_mute", s.Bob);
                root.Expect("122 " + s.Bob);
                bob.SendAudio(new byte[] { 5, 6 });
                Assert.Null(root.ReceiveAudio(out source));
                root.Send("user_unmute", s.Bob);
                root.Expect("123 " + s.Bob);
                bob.SendAudio(new byte[] { 3, 4 });
                Assert.Equal(new byte[] { 3, 4 }, root.ReceiveAudio(out source));
            }
        }

        [Fact]
        public void RefusedAndInvalidRequestsGetTheirErrors()
        {
            int id, gal;
            // Three clients stay open so that refusals can be seen for an ordinary user, the
            // operator and an anonymous guest. gal's session id is needed to permit her
            // registration later.
            using (VoiceClient root = s.Login("root", "rootpw", "root4", out id), bob = s.Login("bob", "bobpw", "bob4", out id), guest = s.Login(null, null, "gal", out gal))
            {
                // permission: from the protocol definition (209) and from the command's own checks (202)
                bob.Send("user_create", "eve", Crypt.md5("e"), false, s.Info.pg, false, Expires);
                bob.Expect("209");
                bob.Send("user_move", s.Bob, s.Lobby);
                bob.Expect("209");
                bob.Send("request_temppw");
                bob.Expect("209");
                bob.Send("user_delete", s.Root);
                bob.Expect("202");
                bob.Send("user_modify", s.Bob, "bob", true, s.Info.pg, true, false, Expires);
                bob.Expect("202");
                guest.Send("user_register", "gal", "galpw");
                guest.Expect("202");

                // names and ids
                root.Send("user_create", "bob", Crypt.md5("b"), false, s.Info.pg, false, Expires);
                root.Expect("225");
                root.Send("user_create", "eve", Crypt.md5("e"), false, 999999, false, Expires);
                root.Expect("217");
                root.Send("user_set_password", 999999, Crypt.md5("x"));
                root.Expect("227");
                // bob already has an account, so permitting him to register gets 228. The guest
                // gal can be permitted.
                root.Send("user_allow_register", s.Bob);
                root.Expect("228");
                root.Send("user_mute", 999999);
                root.Expect("227");
                root.Send("user_allow_register", gal);
                guest.Expect("124");
                guest.Send("user_register", "bob", "x");
                guest.Expect("226");

                // values
                bob.Send("user_set_password", s.Bob, "");
                bob.Expect("229");
                // Root is logged in under the nickname root4 in this test, so bob cannot take that
                // name.
                bob.Send("user_set_name", "root4");
                bob.Expect("215");
                bob.Send("user_set_name", " ");
                bob.Expect("203");
                // Status 4 was accepted in another test; 8 is refused.
                bob.Send("user_set_status", 8);
                bob.Expect("203");
            }
        }
    }
}
