/*
 * Tests the virtual channel and voice group commands on one shared test server. The fixture writes
 * a server, a channel, an admin, a registered user and a role. When disposed, it stops the server
 * and then removes rows for this server. Tests log in alice, bob and a third client, carol. They
 * drive the create, modify, membership, key and delete commands, and check the broadcasts other
 * clients receive. They also check that UDP audio goes only to members. The refusal tests match
 * each failed check to the error code it must return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quaravel.Database;
using Quaravel.Tools;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>One server for the class: a channel, a role, an admin (alice) and a registered user (bob).</summary>
    public sealed class VoiceGroupServer : IDisposable
    {
        public readonly DbConn Db = TestServer.Database();
        public readonly LoginInfo Srv;
        public readonly int Lobby, Role, Alice, Bob;
        public readonly TestServer Server;

        /// <summary>
        /// Every row, including the role built on Srv.pg, is written before the server starts.
        /// WaitStarted holds the constructor until the server is up.
        /// </summary>
        public VoiceGroupServer()
        {
            RemoveTestServers(Db);
            Srv = AddServer(Db, "groups", false);
            Lobby = AddChannel(Db, Srv, "lobby");
            Alice = AddUser(Db, Srv, "alice", "secret", true);
            Bob = AddUser(Db, Srv, "bob", "secret");
            Role = new Role(Db) { op = "team", oq = Srv.pg }.ov();
            Server = new TestServer();
            Server.WaitStarted();
        }

        public void Dispose()
        {
            // The server is stopped before any row is deleted.
            Server.Dispose();
            VoiceGroup2.tg(Db, Srv.pg);
            VirtualChannel.bee(Db, Srv.pg);
            ServerCore.Role.DeleteById(Db, Role);
            RemoveTestServers(Db);
        }
    }

    [Collection("server")]
    public class VChannelVoiceGroupCommandTests : IClassFixture<VoiceGroupServer>
    {
        readonly VoiceGroupServer f;
        public VChannelVoiceGroupCommandTests(VoiceGroupServer f) { this.f = f; }

        /// <summary>
        /// The four trailing flag arguments of voicegroup_create and voicegroup_modify. They are
        /// off in every call here.
        /// </summary>
        static readonly object[] NoFlags = { false, false, false, false };

        VoiceClient Alice() { return LoggedIn(f.Srv, "alice", "secret"); }
        VoiceClient Bob() { return LoggedIn(f.Srv, "bob", "secret"); }

        /// <summary>
        /// Sends the lobby, name, password and role, followed by NoFlags. The new id is the second
        /// space-separated field of the 425 reply, so '425 12 ...' gives 12. The relay test shows
        /// that other clients also receive the same 425 line.
        /// </summary>
        int CreateGroup(VoiceClient admin, string name, string password, int role)
        {
            admin.Send("voicegroup_create", new object[] { f.Lobby, name, password, role }.Concat(NoFlags).ToArray());
            return int.Parse(admin.Expect("425 ").Split(' ')[1]);
        }

        [Fact]
        public void VirtualChannelRelaysAudioToItsMembers()
        {
            // carol joins neither the channel nor the group, so she is the client that must not
            // receive the relayed audio.
            using (VoiceClient a = Alice(), b = Bob(), c = LoggedIn(f.Srv, "carol", null))
            {
                // The id comes from the 142 reply. The modify call renames the channel to team and
                // changes its second argument from F1 to F2, which the list line then shows.
                a.Send("vchannel_create", "whisper", "F1");
                int vc = int.Parse(a.Expect("142 ").Substring(4));
                a.Send("vchannel_modify", vc, "team", "F2");
                a.Expect("143 " + vc);
                a.Send("vchannel_add_member", vc, (int)R.TargetKind.Single, f.Bob);
                a.Expect("136");
                a.Send("vchannel_list");
                // The list must hold exactly this channel, so the other tests must delete the
                // virtual channels they create. The line gives the id, the name, the owner alice,
                // the server and F2.
                Assert.Equal(new[] { "368 " + vc + " \"team\" " + f.Alice + " " + f.Srv.pg + " \"F2\"" }, a.List("367", "369"));
                a.Send("vchannel_info", vc);
                a.Expect("370 " + vc);
                Assert.Equal(new[] { "372 " + vc + " 0 " + f.Bob }, a.List("371", "373"));

                foreach (VoiceClient v in new[] { a, b, c })
                    v.RegisterUdp();
                // Audio sent to the virtual channel reaches bob, its only member, with alice's id
                // as source. Nothing reaches carol.
                a.SendAudio(new byte[] { 5, 6 }, AudioPackage.DestType.VCHANNEL, (uint)vc);
                uint source;
                Assert.Equal(new byte[] { 5, 6 }, b.ReceiveAudio(out source));
                Assert.Equal((uint)f.Alice, source);
                Assert.Null(c.ReceiveAudio(out source));

                a.Send("vchannel_stats");
                a.Expect("144 -1");
                // After bob is removed the info reply has no member lines. After deletion the list
                // is empty again.
                a.Send("vchannel_remove_member", vc, (int)R.TargetKind.Single, f.Bob);
                a.Expect("136");
                a.Send("vchannel_info", vc);
                Assert.Empty(a.List("371", "373"));
                a.Send("vchannel_delete", vc);
                a.Expect("136");
                a.Send("vchannel_list");
                Assert.Empty(a.List("367", "369"));
            }
        }

        [Fact]
        public void VoiceGroupRelaysAudioToWhoJoinedItAndKeepsKeys()
        {
            using (VoiceClient a = Alice(), b = Bob(), c = LoggedIn(f.Srv, "carol", null))
            {
                // The group is created with the md5 of 'pw', while joining sends 'pw' itself. bob
                // is told about the new group before he joins. The 1 after the name changes to 0
                // once the password is cleared further down.
                int vg = CreateGroup(a, "squad", Crypt.md5("pw"), 0);
                b.Expect("425 " + vg + " " + f.Lobby + " \"squad\" 1 0 " + f.Alice);
                a.Send("voicegroup_list");
                Assert.Contains(a.List("374", "376"), l => l.StartsWith("375 " + vg + " "));
                a.Send("voicegroup_info", vg);
                a.Expect("377 " + vg + " " + f.Lobby + " \"squad\" 1");

                // Each join is announced to alice with the group id and the id of the client who
                // joined.
                b.Send("voicegroup_join", vg, "pw");
                a.Expect("428 " + vg + " " + f.Bob);
                a.Send("voicegroup_join", vg, "");
                a.Expect("428 " + vg + " " + f.Alice);
                foreach (VoiceClient v in new[] { a, b, c })
                    v.RegisterUdp();
                // bob has joined and carol has not, so bob gets the packet and carol gets null.
                a.SendAudio(new byte[] { 7 }, AudioPackage.DestType.VOICEGROUP, (uint)vg);
                uint source;
                Assert.Equal(new byte[] { 7 }, b.ReceiveAudio(out source));
                Assert.Null(c.ReceiveAudio(out source));

                // The modify renames the group and sets the role. bob sees the change in a 427
                // line that ends with the role id.
                a.Send("voicegroup_modify", new object[] { vg, f.Lobby, "crew", f.Role }.Concat(NoFlags).ToArray());
                b.Expect("427 " + vg + " " + f.Lobby + " \"crew\" 1 " + f.Role);
                a.Send("voicegroup_setpassword", vg, "");
                b.Expect("427 " + vg + " " + f.Lobby + " \"crew\" 0");
                b.Send("voicegroup_leave", vg);
                a.Expect("429 " + vg + " " + f.Bob);

                // A second key create for the same group replaces the first. The list then holds
                // one entry with F6, and after the delete the info request answers 529.
                a.Send("voicegroupkey_create", vg, "F5");
                a.Expect("136");
                a.Send("voicegroupkey_create", vg, "F6");
                a.Expect("136");
                a.Send("voicegroupkey_list");
                Assert.Equal(new[] { "379 " + f.Alice + " " + vg + " \"F6\"" }, a.List("378", "380"));
                a.Send("voicegroupkey_info", vg);
                a.Expect("381 " + f.Alice + " " + vg + " \"F6\"");
                a.Send("voicegroupkey_delete", vg);
                a.Expect("136");
                a.Send("voicegroupkey_info", vg);
                a.Expect("529");

                // Deleting the group is announced to bob with 426. The list is checked with
                // DoesNotContain because groups from other tests may remain.
                a.Send("voicegroup_delete", vg);
                b.Expect("426 " + vg);
                a.Send("voicegroup_list");
                Assert.DoesNotContain(a.List("374", "376"), l => l.StartsWith("375 " + vg + " "));
            }
        }

        [Fact]
        public void VChannelCommandsRefuseWhatTheyCheck()
        {
            using (VoiceClient a = Alice(), b = Bob())
            {
                b.Send("vchannel_create", "mine", "");
                b.Expect("523");                                    // no UVC allowance
                // This channel is deleted at the end so that the relay test's exact list check
                // still holds.
                a.Send("vchannel_create", "own", "");
                int vc = int.Parse(a.Expect("142 ").Substring(4));
                a.Send("vchannel_create", "own", "");
                a.Expect("522");                                    // name in use
                a.Send("vchannel_info", 999999);
                a.Expect("521");                                    // not found
                b.Send("vchannel_delete", vc);
                b.Expect("505");                                    // not the owner
                a.Send("vchannel_add_member", vc, (int)R.TargetKind.Single, 999999);
                a.Expect("526");                                    // no such user
                // Member kinds other than Single are checked the same way: the role by its id and
                // the lobby by its channel id.
                a.Send("vchannel_add_member", vc, (int)R.TargetKind.Multiple, f.Role);
                a.Expect("136");
                a.Send("vchannel_add_member", vc, (int)R.TargetKind.Multiple, f.Role);
                a.Expect("524");                                    // already a member
                a.Send("vchannel_remove_member", vc, (int)R.TargetKind.Room, f.Lobby);
                a.Expect("525");                                    // not a member
                a.Send("vchannel_delete", vc);
                a.Expect("136");
            }
        }

        [Fact]
        public void VoiceGroupCommandsRefuseWhatTheyCheck()
        {
            using (VoiceClient a = Alice(), b = Bob(), c = LoggedIn(f.Srv, "carol", null))
            {
                b.Send("voicegroup_create", new object[] { f.Lobby, "g", "", 0 }.Concat(NoFlags).ToArray());
                b.Expect("505");                                    // no CV
                a.Send("voicegroup_create", new object[] { 999999, "g", "", 0 }.Concat(NoFlags).ToArray());
                a.Expect("537");                                    // no such channel
                a.Send("voicegroup_create", new object[] { f.Lobby, "g", "", 999999 }.Concat(NoFlags).ToArray());
                a.Expect("538");                                    // no such role
                // The test does not delete these two groups. The relay test's Contains and
                // DoesNotContain checks tolerate them.
                int locked = CreateGroup(a, "locked", Crypt.md5("pw"), 0);
                int roled = CreateGroup(a, "roled", "", f.Role);
                a.Send("voicegroup_create", new object[] { f.Lobby, "locked", "", 0 }.Concat(NoFlags).ToArray());
                a.Expect("528");                                    // name in use

                a.Send("voicegroup_info", 999999);
                a.Expect("527");                                    // not found
                a.Send("voicegroup_delete", 999999);
                a.Expect("527");
                a.Send("voicegroup_join", 999999, "");
                a.Expect("527");
                c.Send("voicegroup_join", locked, "wrong");
                c.Expect("532 " + locked);                          // wrong password
                b.Send("voicegroup_join", roled, "");
                b.Expect("505");                                    // not in the group's role
                a.Send("voicegroup_join", locked, "");
                a.Expect("428 " + locked);
                a.Send("voicegroup_join", locked, "");
                a.Expect("530");                                    // already joined
                b.Send("voicegroup_leave", locked);
                b.Expect("531");                                    // not joined

                // On modify and setpassword bob gets 506, not the 505 he got on create.
                b.Send("voicegroup_modify", new object[] { locked, f.Lobby, "x", 0 }.Concat(NoFlags).ToArray());
                b.Expect("506");                                    // no CV
                a.Send("voicegroup_modify", new object[] { 999999, f.Lobby, "x", 0 }.Concat(NoFlags).ToArray());
                a.Expect("533");                                    // not found
                a.Send("voicegroup_modify", new object[] { locked, 999999, "x", 0 }.Concat(NoFlags).ToArray());
                a.Expect("534");                                    // no such channel
                a.Send("voicegroup_modify", new object[] { locked, f.Lobby, "x", 999999 }.Concat(NoFlags).ToArray());
                a.Expect("535");                                    // no such role
                a.Send("voicegroup_modify", new object[] { locked, f.Lobby, "roled", 0 }.Concat(NoFlags).ToArray());
                a.Expect("536");                                    // name in use
                b.Send("voicegroup_setpassword", locked, "");
                b.Expect("506");                                    // no CV
                a.Send("voicegroupkey_delete", 999999);
                a.Expect("529");                                    // no key
            }
        }
    }
}
