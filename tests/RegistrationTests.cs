using System;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Threading;
using Quaravel.Database;
using Quaravel.Stubs;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>
    /// The "server" collection keeps these tests from running in parallel with the other tests that
    /// start a server process.
    /// </summary>
    [Collection("server")]
    public class RegistrationTests
    {
        static string List(int port)
        {
            using (WebClient web = new WebClient()) return web.DownloadString("http://127.0.0.1:" + port + "/list");
        }

        /// <summary>
        /// Polls up to 300 times at 100 ms, about 30 seconds, then asks once more so the result
        /// reflects the final state.
        /// </summary>
        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void ListedServerRegistersWithTheDirectoryAndUnregistersWhenStopped()
        {
            int directoryPort = TestServer.FreePort(), port = TestServer.FreePort();
            DbConn db = TestServer.Database();
            // Leftover rows from an interrupted run are removed first, so the insert below does
            // not duplicate the name.
            db.execute(db.createCommand("DELETE FROM sv_server WHERE name = 'RegTest'"));
            db.execute(db.createCommand("DELETE FROM sv_user WHERE name = 'reg admin'"));
            db.execute(db.createCommand("INSERT INTO sv_user (name, password, date_created, is_admin, is_anonymous, server_id, active) VALUES ('reg admin', MD5('secret'), '20260101000000', 1, 0, 0, 1)"));
            // register = announce at the directory, list_on_svnetwork = listed there; anonymous logins allowed
            DbCommand insert = db.createCommand("INSERT INTO sv_server (max_users, name, description, date_created, port, active, no_anonymous, register, list_on_svnetwork, maintenance_message) "
                + "VALUES (10, 'RegTest', '', '20260101000000', @port, 1, 0, 1, 1, '')");
            db.addParameter(insert, "port", DbType.Int32, port);
            db.execute(insert);
            int id = db.queryValueInt("SELECT id FROM sv_server WHERE name = 'RegTest'");
            using (WebServices directory = new WebServices(directoryPort))
            using (TestServer server = new TestServer("svnetworkhost", "127.0.0.1:" + directoryPort))
            {
                try
                {
                    server.WaitStarted();
                    // The "&" on both sides keeps a port from matching inside a longer one, such
                    // as 8011 inside 80110.
                    Assert.True(WaitFor(() => List(directoryPort).Contains("&port=" + port + "&")), server.Log);
                    string entry = List(directoryPort);
                    Assert.Contains("name=RegTest&", entry);
                    Assert.Contains("&anon=1&", entry);
                    Assert.Contains("&list=1&", entry);
                    Assert.Contains("&serverid=" + id + "&", entry);

                    // Stopping the server through svctl should withdraw it from the directory as
                    // well.
                    server.Svctl("reg admin", "secret", "server_stop", id.ToString());
                    Assert.True(WaitFor(() => !List(directoryPort).Contains("&port=" + port + "&")), server.Log);
                    // The process is expected to exit with code 0 after the announcement is gone.
                    Assert.Equal(0, server.Stop());
                }
                finally
                {
                    db.execute(db.createCommand("DELETE FROM sv_server WHERE name = 'RegTest'"));
                    db.execute(db.createCommand("DELETE FROM sv_user WHERE name = 'reg admin'"));
                }
            }
        }
    }
}
