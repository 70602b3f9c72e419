/*
 * Logs in to the running server through the LDAP and the phpBB3 forum authentication plugins. The
 * test registers two test servers in the database and attaches one plugin to each. It then adds a
 * person to LDAP and a user row to a phpbb_users table, and starts a TestServer whose config holds
 * each plugin's section. Right passwords must log in through LoggedIn; wrong ones and unknown
 * names must get code 205 and then a closed connection. The finally block removes the LDAP entry,
 * the forum tables, the plugin rows and the test servers, so a rerun starts from the same state.
 */
using System;
using System.IO;
using Quaravel.Database;
using ServerCore;
using Xunit;
using static Quaravel.Tests.VoiceClientTests;

namespace Quaravel.Tests
{
    /// <summary>Logins to the running server through its authentication plugin: LDAP (slapd of .ci/services) and a
    /// phpBB3 forum database on MariaDB.</summary>
    [Collection("server")]
    public class AuthPluginLoginTests
    {
        // the slapd of .ci/services
        static readonly string Ldap = Environment.GetEnvironmentVariable("QV_LDAP") ?? "LDAP://127.0.0.1/dc=quaravel,dc=local";
        const string LdapUser = "cn=svtest,dc=quaravel,dc=local";

        static void LdapModify(string tool, string ldif)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, ldif);
            // GetLeftPart keeps only the scheme and host of the LDAP setting and drops the base DN
            // path; -c lets the tool go on past errors, so deleting an entry that is not there
            // does not stop the setup.
            TestServer.Run(tool, new[] { "-x", "-c", "-H", new Uri(Ldap).GetLeftPart(UriPartial.Authority).Replace("LDAP:", "ldap:"),
                "-D", "cn=admin,dc=quaravel,dc=local", "-w", "quaravel", "-f", file });
            File.Delete(file);
        }

        /// <summary>
        /// Shared check for every refused login: the server must answer with code 205 and then
        /// close the connection.
        /// </summary>
        static void Expect205(int port, string login, string password)
        {
            using (VoiceClient c = new VoiceClient(port))
            {
                c.Send("login", login, password, "nick", VoiceClientTests.Version, false);
                c.Expect("205");
                Assert.True(c.WaitClosed());
            }
        }

        [Fact]
        public void LdapAndForumUsersLogInAndWrongPasswordsAreRefused()
        {
            DbConn db = TestServer.Database();
            var mysql = TestServer.MySql();
            RemoveTestServers(db);
            LoginInfo ldap = AddServer(db, "ldap", true), forum = AddServer(db, "forum", true);
            new PluginEntry(db) { oh = "sv_auth_ldap", oi = ldap.pg }.I();
            new PluginEntry(db) { oh = "sv_auth_forum", oi = forum.pg }.I();
            // Deleting first removes a leftover entry of the same name, so the add that follows
            // does not fail.
            LdapModify("ldapdelete", LdapUser + "\n");
            LdapModify("ldapadd", "dn: " + LdapUser + "\nobjectClass: person\ncn: svtest\nsn: test\nuserPassword: ldap pass\n");
            // phpbb_users is dropped and rebuilt on every run, while phpbb_user_group is only
            // created when it does not exist yet.
            db.execute(db.createCommand("DROP TABLE IF EXISTS phpbb_users"));
            db.execute(db.createCommand("CREATE TABLE phpbb_users (user_id INT, group_id INT, username VARCHAR(255), user_password VARCHAR(40))"));
            db.execute(db.createCommand("CREATE TABLE IF NOT EXISTS phpbb_user_group (user_id INT, group_id INT)"));
            // phpass hash of "forum pass", as phpBB3 stores it
            db.execute(db.createCommand("INSERT INTO phpbb_users VALUES (2, 5, 'bob', '$H$9Qv7ZkLm2Uvz5dZv/7ungXaV.RfK6t1')"));
            try
            {
                using (TestServer server = new TestServer(
                    "plugin name=\"sv_auth_ldap\"", "<ldap_server>" + Ldap + "</ldap_server><method>simple</method>",
                    "plugin name=\"sv_auth_forum\"", "<forumtype>phpbb3</forumtype><dbtype>mysql</dbtype><dbserver>" + mysql["host"]
                        + "</dbserver><dbname>" + mysql["db"] + "</dbname><dbuser>" + mysql["user"] + "</dbuser><dbpassword>"
                        + mysql["password"] + "</dbpassword><tableprefix>phpbb_</tableprefix>"))
                {
                    server.WaitStarted();
                    using (LoggedIn(ldap, LdapUser, "ldap pass")) { }
                    // The LDAP user that just logged in is refused once the password is wrong.
                    Expect205(ldap.pm, LdapUser, "wrong");
                    using (LoggedIn(forum, "bob", "forum pass")) { }
                    Expect205(forum.pm, "bob", "wrong");
                    // a name the forum does not know
                    Expect205(forum.pm, "nobody", "forum pass");
                }
            }
            finally
            {
                LdapModify("ldapdelete", LdapUser + "\n");
                db.execute(db.createCommand("DROP TABLE IF EXISTS phpbb_users, phpbb_user_group"));
                PluginEntry.ol(db, "sv_auth_ldap", ldap.pg);
                PluginEntry.ol(db, "sv_auth_forum", forum.pg);
                RemoveTestServers(db);
            }
        }
    }
}
