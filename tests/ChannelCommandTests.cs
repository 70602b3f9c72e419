/*
 * Tests channel commands end to end against one live server that the Server fixture builds once
 * for the class. The fixture writes a server row, two channels and two users, then starts the
 * server. It stops the server and removes the rows on dispose. Each test logs in boss and joe as
 * VoiceClients and sends commands whose arguments come from Args. It then checks the numbered
 * replies each client receives and, in places, the sv_channel rows. All tests share the fixture's
 * ids and database, so a test that adds a ban removes it again before it ends.
 */
using System;
using System.Linq;
using Quaravel.Database;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, which keeps this class's
    /// TestServer from overlapping with the other class's TestServer.
    /// </summary>
    [Collection("server")]
    public class ChannelCommandTests : IClassFixture<ChannelCommandTests.Server>
    {
        /// <summary>One running server for the class: channels lobby and side, the admin boss and the user joe.</summary>
        public sealed class Server : IDisposable
        {
            public readonly DbConn Db = TestServer.Database();
            public readonly LoginInfo Info;
            /// <summary>
            /// Row ids from AddChannel and AddUser. The tests put them into commands and into
            /// expected reply lines.
            /// </summary>
            public readonly int Lobby, Side, Boss, Joe;
            readonly TestServer running;

            public Server()
            {
                // Clears leftovers from earlier runs before adding rows, so names like "lobby"
                // exist only once.
                RemoveTestServers(Db);
                Info = AddServer(Db, "channel", false);
                Lobby = AddChannel(Db, Info, "lobby");
                Side = AddChannel(Db, Info, "side");
                Boss = AddUser(Db, Info, "boss", "pw");
                Joe = AddUser(Db, Info, "joe", "pw");
                D admin = new D(Db, Boss);
                admin.qr = true;
                admin.j();
                // The server is started only after every row above exists, and the constructor
                // returns only after WaitStarted, so the first test can log in at once.
                running = new TestServer();
                running.WaitStarted();
            }

            public void Dispose()
            {
                // The server is stopped before its rows are deleted.
                running.Dispose();
                ChannelBan.ms(Db, Joe);
                RemoveTestServers(Db);
            }
        }

        readonly Server s;

        public ChannelCommandTests(Server server) { s = server; }

        /// <summary>channel_create's or channel_modify's args: head (parent, name, topic / id, parent, name), then max users,
        /// quality, type, position, password, description, the 7 flags, codec, time to live.</summary>
        static object[] Args(string codec, bool noTempSubchannels, params object[] head)
        {
            // The tail is always 15 values after the head. For example, Args("CELT", false, 0,
            // "new", "talk") gives 18 values: 0, "new", "talk", 5, 0, 1, 3, "", "about", then
            // seven flags with noTempSubchannels at index 11, then "CELT" and 0. With a
            // three-value head, index 5 is the type and index 15 is the last flag.
            return head.Concat(new object[] { 5, 0, 1, 3, "", "about", false, false, noTempSubchannels, false, false, false, false, codec, 0 }).ToArray();
        }

        [Fact]
        public void AdminCreatesInspectsModifiesReordersVoicesAndDeletesChannels()
        {
            using (VoiceClient boss = LoggedIn(s.Info, "boss", "pw"), joe = LoggedIn(s.Info, "joe", "pw"))
            {
                // Joe, not boss, is read for the 419 reply, so the creation notice also reaches
                // other logged-in users. For example, "419 42 ..." yields id 42.
                boss.Send("channel_create", Args("CELT", false, 0, "new", "talk"));
                int id = int.Parse(joe.Expect("419 ").Split(' ')[1]);
                // Type 1 and codec CELT come from the Args defaults, and created_by must be boss's
                // user id.
                Assert.Equal(1, s.Db.queryValueInt("SELECT COUNT(*) FROM sv_channel WHERE id = " + id + " AND server_id = " + s.Info.pg
                    + " AND name = 'new' AND topic = 'talk' AND type = 1 AND codec = 'CELT' AND created_by = " + s.Boss));

                boss.Send("channel_info", id);
                // The expected creator text is passed through Tools.encode before matching against
                // the 363 reply.
                Assert.Contains(Quaravel.API.Tools.encode("boss (" + s.Boss + ")"), boss.Expect("363 " + id + " 0 \"new\""));

                // The head here is id, new parent and name, so the channel moves under lobby, and
                // joe sees 415 with all three.
                boss.Send("channel_modify", Args("CELT", false, id, s.Lobby, "renamed"));
                joe.Expect("415 " + id + " " + s.Lobby + " \"renamed\"");

                object[] hidden = Args("CELT", false, 0, "hidden", "");
                // This sets the last of the seven flags, the flag the check below ties to hidden
                // channels.
                hidden[15] = true;
                boss.Send("channel_create", hidden);
                int hid = int.Parse(boss.Expect("419 ").Split(' ')[1]);
                // Both positions are set between order_begin and order_commit, and joe's 421
                // notices are read only after the commit is sent.
                boss.Send("channel_order_begin");
                boss.Send("channel_set_position", hid, 0, 6);
                boss.Send("channel_set_position", id, 0, 7);
                boss.Send("channel_order_commit");
                // the hidden channel's new place goes only to who may see hidden channels
                Assert.DoesNotContain(joe.Until("421 " + id + " "), l => l.StartsWith("421 " + hid + " "));
                joe.Expect("421 " + id + " 0 7");
                Assert.Equal(7, s.Db.queryValueInt("SELECT position FROM sv_channel WHERE id = " + id + " AND parent_id = 0"));

                // Joe receives the 336 voice notice for lobby, and boss gets the plain 100 success
                // reply.
                boss.Send("channel_give_voice", s.Lobby, s.Joe);
                joe.Expect("336 " + s.Lobby + " " + s.Joe);
                boss.Expect("100");

                // Joe receives 418 for the deleted id, and the row is gone from sv_channel.
                boss.Send("channel_delete", id);
                joe.Expect("418 " + id);
                Assert.Equal(0, s.Db.queryValueInt("SELECT COUNT(*) FROM sv_channel WHERE id = " + id));
            }
        }

        [Fact]
        public void ModeratorKicksAndBansUsersFromChannel()
        {
            using (VoiceClient boss = LoggedIn(s.Info, "boss", "pw"), joe = LoggedIn(s.Info, "joe", "pw"))
            {
                // Joe joins lobby first so the kick has a channel to remove him from.
                joe.Send("channel_switch", s.Lobby);
                joe.Expect("100");
                boss.Send("channel_kickuser", s.Joe);
                // Joe gets 422 naming the kicker, then 402 placing him in channel 0.
                joe.Expect("422 " + s.Joe + " \"boss\"");
                joe.Expect("402 " + s.Joe + " 0");
                boss.Expect("100");
                joe.Send("channel_switch", s.Lobby);
                joe.Expect("236"); // a kick bans for a minute
                // Removing the ban the kick left lets the next switch succeed with 100.
                boss.Send("channel_remove_ban", s.Lobby, s.Joe);
                boss.Expect("100");
                joe.Send("channel_switch", s.Lobby);
                joe.Expect("100");

                // The ban takes a reason and an end time in yyyyMMddHHmmss form. Joe is in lobby
                // when the ban is added, so he gets 422 again.
                boss.Send("channel_add_ban", s.Lobby, s.Joe, "noise", "20991231235959");
                joe.Expect("422 " + s.Joe);
                boss.Expect("100");
                boss.Send("channel_ban_list", s.Lobby);
                // List collects the lines between 364 and 366. Single fails unless there is
                // exactly one ban.
                string ban = boss.List("364", "366").Single();
                Assert.StartsWith("365 " + s.Lobby + " " + s.Joe + " ", ban);
                Assert.Contains("\"noise\" 20991231235959", ban);
                joe.Send("channel_switch", s.Lobby);
                joe.Expect("236");
                // The ban is lifted before the test ends because the fixture, and joe, are shared
                // with the other tests.
                boss.Send("channel_remove_ban", s.Lobby, s.Joe);
                boss.Expect("100");
            }
        }

        [Fact]
        public void ChannelCommandsRefuseWhatTheirChecksForbid()
        {
            using (VoiceClient boss = LoggedIn(s.Info, "boss", "pw"), joe = LoggedIn(s.Info, "joe", "pw"))
            {
                // Joe has no admin rights, so creating a channel is refused with 202.
                joe.Send("channel_create", Args("CELT", false, 0, "mine", ""));
                joe.Expect("202");
                object[] unknownType = Args("CELT", false, 0, "mine", "");
                unknownType[5] = 3; // no such channel type: it takes the right of the highest one
                joe.Send("channel_create", unknownType);
                joe.Expect("202");
                // An id with no channel gives 231.
                boss.Send("channel_info", 999999);
                boss.Expect("231");
                // An id with no user gives 227.
                boss.Send("channel_give_voice", s.Lobby, 999999);
                boss.Expect("227");
                // Removing a ban that does not exist gives 230.
                boss.Send("channel_remove_ban", s.Lobby, s.Joe);
                boss.Expect("230");
                boss.Send("channel_add_ban", s.Lobby, s.Joe, "", "20991231235959");
                boss.Expect("100");
                // Adding the same ban a second time gives 514. The next call removes the first ban
                // so joe ends unbanned.
                boss.Send("channel_add_ban", s.Lobby, s.Joe, "", "20991231235959");
                boss.Expect("514");
                boss.Send("channel_remove_ban", s.Lobby, s.Joe);
                boss.Expect("100");
                // "lobby" already exists under parent 0, so the name clash gives 508.
                boss.Send("channel_create", Args("CELT", false, 0, "lobby", ""));
                boss.Expect("508");
                // Codec NONE is refused with 511.
                boss.Send("channel_create", Args("NONE", false, 0, "odd", ""));
                boss.Expect("511");
                // A channel made its own parent is refused with 509.
                boss.Send("channel_modify", Args("CELT", false, s.Side, s.Side, "side"));
                boss.Expect("509");
                // This keeps side at parent 0 and only sets the noTempSubchannels flag, which the
                // create below relies on.
                boss.Send("channel_modify", Args("CELT", true, s.Side, 0, "side"));
                boss.Expect("415 " + s.Side);
                object[] child = Args("CELT", false, s.Side, "child", "");
                child[5] = 0; // a temporary channel
                boss.Send("channel_create", child);
                // A temporary child under side is refused with 510 once side carries that flag.
                boss.Expect("510");
            }
        }
    }
}
