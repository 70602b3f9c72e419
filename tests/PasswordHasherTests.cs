using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Quaravel.API;
using Quaravel.Database;
using Quaravel.ServerPlugin.Authentication.Forum;
using Xunit;
using static Quaravel.API.Types;

namespace Quaravel.Tests
{
    public class PasswordHasherTests
    {
        [Fact]
        public void PhpBB3LoginChecksPhpassHash()
        {
            // A new file name each run, so leftovers from another run cannot interfere.
            string file = Path.Combine(Path.GetTempPath(), "quaravel_phpbb_" + Guid.NewGuid().ToString("N") + ".db");
            DbConn db = DbConn.create("sqlite");
            db.open(file, "", "", "");
            try
            {
                // A hash made by PasswordHasher itself (as the forum would store it) and one made by phpass
                string made = (string)typeof(AuthForum).Assembly.GetType("PasswordHashing.PasswordHasher")
                    .GetMethod("ComputeCryptHash").Invoke(null, new object[] { "secret", "$H$9abcdefgh" });
                // phpass format: "$H$", one count character, the 8-character salt, then 22 hash
                // characters.
                Assert.Matches(@"^\$H\$9abcdefgh[./0-9A-Za-z]{22}$", made);
                db.execute("CREATE TABLE phpbb_users (user_id INTEGER, group_id INTEGER, username TEXT, user_password TEXT)");
                db.execute("CREATE TABLE phpbb_user_group (user_id INTEGER, group_id INTEGER)");
                foreach (var u in new[] { Tuple.Create(1, "alice", made), Tuple.Create(2, "bob", "$H$9Qv7ZkLm2Uvz5dZv/7ungXaV.RfK6t1"),
                    Tuple.Create(3, "carol", "$H$9u1mX0pQrA2WnxYjwPObTyl1rOdrQA0") })   // phpass of "grüße", hashed as UTF-8
                {
                    DbCommand cmd = db.createCommand("INSERT INTO phpbb_users (user_id, group_id, username, user_password) VALUES (@id, 5, @name, @pw)");
                    db.addParameter(cmd, "id", DbType.Int32, u.Item1);
                    db.addParameter(cmd, "name", DbType.String, u.Item2);
                    db.addParameter(cmd, "pw", DbType.String, u.Item3);
                    db.execute(cmd);
                }
            }
            finally { db.close(); }

            try
            {
                var config = new Dictionary<string, string> {
                    { "forumtype", "phpbb3" }, { "dbtype", "sqlite" }, { "dbserver", file }, { "tableprefix", "phpbb_" },
                    { "groupmapping", "5,3,2" } };
                AuthenticationPlugin auth = ((AuthenticationPlugin)new AuthForum()).init(null, config);
                var roles = new Dictionary<int, int>();
                bool exact = false;
                Assert.Equal(AuthResult.AUTHORIZED, auth.authenticate("alice", "secret", 1, ref roles, ref exact));
                Assert.Equal(new Dictionary<int, int> { { 3, 2 } }, roles);
                Assert.Equal(AuthResult.AUTHORIZED, auth.authenticate("bob", "forum pass", 1, ref roles, ref exact));
                // The password is hashed as UTF-8, so the non-ASCII characters must match the
                // stored phpass hash.
                Assert.Equal(AuthResult.AUTHORIZED, auth.authenticate("carol", "gr\u00fc\u00dfe", 1, ref roles, ref exact));
                // Passwords are compared case-sensitively.
                Assert.Equal(AuthResult.UNAUTHORIZED, auth.authenticate("alice", "Secret", 1, ref roles, ref exact));
            }
            finally { File.Delete(file); }
        }
    }
}
