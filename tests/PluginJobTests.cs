/*
 * Tests three plugins of one running test server from end to end. The PluginJobServer fixture
 * first cleans up rows left by earlier runs. It then creates a server row with a lobby channel and
 * two users and starts a TestServer, with the sv_query plugin on QueryPort and the sv_hlsw plugin
 * on HlswPort. When the class finishes, it disposes the server and cleans up again. Each test logs
 * in over VoiceClient and activates its plugin with plugin_activate. It then reaches that plugin
 * by HTTP (sv_query), by UDP (sv_hlsw), or through plugin_data lines passed between two logged-in
 * clients (sv_wboard).
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quaravel.Database;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>One server for the class, with query, hlsw and whiteboard on free ports; "voice test plugins" runs.</summary>
    public sealed class PluginJobServer : IDisposable
    {
        /// <summary>
        /// Set by its field initializer, so Db already exists when the constructor calls Clean.
        /// </summary>
        public readonly DbConn Db = TestServer.Database();
        public readonly LoginInfo Main;
        /// <summary>
        /// Both ports come from FreePort when the fixture is built, before the server starts, so
        /// the constructor can write them into the plugin configuration and the tests know where to
        /// connect.
        /// </summary>
        public readonly int Lobby, Admin, Bob, QueryPort = TestServer.FreePort(), HlswPort = TestServer.FreePort();
        readonly TestServer server;

        public PluginJobServer()
        {
            // Clean runs first so that rows left by an aborted run do not collide with the rows
            // made below.
            Clean();
            // The query and hlsw tests expect this row under the name "voice test plugins", which
            // Clean's "voice test" prefix filter also matches.
            Main = AddServer(Db, "plugins", false);
            Lobby = AddChannel(Db, Main, "lobby");
            Admin = AddUser(Db, Main, "admin", "pw", true);
            Bob = AddUser(Db, Main, "bob", "pw", true);
            // The strings alternate between a plugin entry and the port element given to it.
            // sv_wboard is not configured here, and its test reaches it only through plugin_data.
            server = new TestServer("plugin name=\"sv_query\"", "<queryport>" + QueryPort + "</queryport>",
                "plugin name=\"sv_hlsw\"", "<port>" + HlswPort + "</port>");
            // Blocks until the server has started, so the first test does not connect before
            // anything listens.
            server.WaitStarted();
        }

        void Clean()
        {
            // For every server row whose pi starts with "voice test", PluginEntry.ol is called for
            // each listed entry with its oh and the server's pg. This happens before
            // RemoveTestServers, so the server rows still exist when these calls run.
            foreach (LoginInfo s in LoginInfo.bdx(Db).Where(s => s.pi.StartsWith("voice test")))
                foreach (PluginEntry p in PluginEntry.ol(Db, s.pg)) PluginEntry.ol(Db, p.oh, s.pg);
            RemoveTestServers(Db);
        }

        public string Log => server.Log;

        /// <summary>
        /// The server is disposed before Clean, so cleanup runs only after the server is gone.
        /// </summary>
        public void Dispose()
        {
            server.Dispose();
            Clean();
        }
    }

    /// <summary>
    /// The xUnit collection "server" stops this class from running in parallel with other classes
    /// in the same collection, so only one of their test servers runs at a time.
    /// </summary>
    [Collection("server")]
    public class PluginJobTests : IClassFixture<PluginJobServer>
    {
        readonly PluginJobServer s;

        public PluginJobTests(PluginJobServer s) { this.s = s; }

        /// <summary>
        /// Waits for reply 100 before returning, so later steps only talk to a plugin whose
        /// activation was answered.
        /// </summary>
        static void Activate(VoiceClient admin, string plugin, int serverId)
        {
            admin.Send("plugin_activate", plugin, serverId);
            admin.Expect("100");
        }

        /// <summary>The next line the whiteboard sent to this client, decoded.</summary>
        static string Board(VoiceClient c, string code)
        {
            string[] p = c.Expect("409 \"sv_wboard\" \"" + code + "+").Split(' ');
            return Quaravel.API.Tools.decode(p[2].Trim('"')).TrimEnd();
        }

        [Fact]
        public void QueryPluginAnswersHttpWithTheServerAsXml()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby), stranger = new VoiceClient(s.Main.pm))   // not logged in
            {
                Activate(admin, "sv_query", s.Main.pg);
                // An HTTP GET on QueryPort, with the server's pg as the path. The reply must name
                // the server, list the lobby with its id, and include the logged-in admin.
                string xml = new WebClient().DownloadString("http://127.0.0.1:" + s.QueryPort + "/" + s.Main.pg);
                Assert.Contains("<servername>voice test plugins</servername>", xml);
                Assert.Contains("<channel id=\"" + s.Lobby + "\" name=\"lobby\"", xml);
                Assert.Contains("name=\"admin\"", xml);
            }
        }

        [Fact]
        public void HlswPluginAnswersUdpQueriesWithDeflatedXml()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby))
            using (UdpClient udp = new UdpClient(0, AddressFamily.InterNetwork) { Client = { ReceiveTimeout = 10000 } })
            {
                Activate(admin, "sv_hlsw", s.Main.pg);
                // Sends one datagram and splits the reply at its first newline into a text header
                // and a gzip body. The last comma field of the header must equal the decompressed
                // length, so a header ending in ",512" needs a body that inflates to 512 bytes.
                // request.Length counts characters, which matches the byte count only for ASCII
                // requests like these.
                Func<string, string> ask = request =>
                {
                    udp.Send(Encoding.UTF8.GetBytes(request), request.Length, "127.0.0.1", s.HlswPort);
                    IPEndPoint from = null;
                    byte[] reply = udp.Receive(ref from);
                    // With no newline, nl is -1: the whole reply goes to decompression, and
                    // reading the header with a count of -1 throws.
                    int nl = Array.IndexOf(reply, (byte)'\n');
                    byte[] xml = Quaravel.API.Tools.gzipDecompress(reply.Skip(nl + 1).ToArray());
                    Assert.Equal(xml.Length.ToString(), Encoding.UTF8.GetString(reply, 0, nl).Split(',').Last());
                    return Encoding.UTF8.GetString(reply, 0, nl) + "\n" + Encoding.UTF8.GetString(xml);
                };
                string list = ask("quaravel-request-list");
                Assert.StartsWith("quaravel-response-list,", list);
                Assert.Contains("<server port=\"" + s.Main.pm + "\" name=\"voice test plugins\"", list);
                // A single-server request names the server by its pm, not by pg, and the reply
                // header repeats that value before the length field.
                string server = ask("quaravel-request-server," + s.Main.pm);
                Assert.StartsWith("quaravel-response-server," + s.Main.pm + ",", server);
                Assert.Contains("<channel id=\"" + s.Lobby + "\" name=\"lobby\"", server);
            }
        }

        [Fact]
        public void WhiteboardSharesAPageAndItsDrawingWithAnInvitedUser()
        {
            using (VoiceClient admin = LoggedIn(s.Main, "admin", "pw", s.Lobby), bob = LoggedIn(s.Main, "bob", "pw", s.Lobby))
            {
                Activate(admin, "sv_wboard", s.Main.pg);
                // admin's hi reaches bob as 110 with admin's id and quoted name. bob then answers
                // with his own hi before any page is made.
                admin.Send("plugin_data", "sv_wboard", "hi");
                Assert.Equal("110 " + s.Admin + " \"admin\"", Board(bob, "110"));
                bob.Send("plugin_data", "sv_wboard", "hi");
                admin.Send("plugin_data", "sv_wboard", "page_new");
                // The new page's id is the second word of the 101 reply that admin receives.
                string page = Board(admin, "101").Split(' ')[1];
                // The invite makes bob receive 103 with admin's id and the page. bob's page_open
                // is answered with 109, and admin's page_use with 100.
                admin.Send("plugin_data", "sv_wboard", "page_invite " + page + " " + s.Bob);
                Assert.Equal("103 " + s.Admin + " " + page, Board(bob, "103"));
                bob.Send("plugin_data", "sv_wboard", "page_open " + page);
                Assert.Equal("109 " + s.Admin + " " + page, Board(bob, "109"));
                admin.Send("plugin_data", "sv_wboard", "page_use " + page);
                Board(admin, "100");
                admin.Send("plugin_data", "sv_wboard", "pen 1 2 3 4 255");
                // Only the page, admin's id and the first pen value are checked; the rest of the
                // 300 line is not.
                Assert.StartsWith("300 " + page + " " + s.Admin + " 1", Board(bob, "300"));
                using (new VoiceClient(s.Main.pm))   // a connection not logged in is left out of the user list
                {
                    // Only the arrival of a 401 line is checked, not its content.
                    admin.Send("plugin_data", "sv_wboard", "userlist");
                    Board(admin, "401");
                }
            }
        }
    }
}
