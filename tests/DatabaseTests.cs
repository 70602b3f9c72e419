/*
 * Runs one table lifecycle through the MySQL, PostgreSQL, SQLite and ODBC back ends of DbConn:
 * install a table from a DbTable description, insert rows with parameters, read them back, query
 * single values and remove the table. Settings takes the connection values from an environment
 * variable or falls back to the defaults of .ci/services; SQLite gets a fresh temporary file that
 * is deleted afterwards. Two further tests expect a wrong password and an unknown engine name to
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Quaravel.Database;
using Xunit;
using static Quaravel.API.Types;

namespace Quaravel.Tests
{
    public class DatabaseTests
    {
        // Settings as "host=...;user=...;password=...;db=..." (ODBC: host is the DSN); defaults match .ci/services.
        static string[] Settings(string type)
        {
            if (type == "sqlite") return new[] { Path.Combine(Path.GetTempPath(), "quaravel_test_" + Guid.NewGuid().ToString("N") + ".db"), "", "", "" };
            string env = type == "mysql" ? "QV_MYSQL" : type == "postgres" ? "QV_PGSQL" : "QV_ODBC";
            string def = type == "odbc" ? "host=quaravel_odbc;user=quaravel;password=quaravel"
                : "host=127.0.0.1;user=quaravel;password=quaravel;db=quaravel_test";
            // Example: the default string gives the keys host, user, password and db; a part
            // without '=' is skipped, and only the first '=' splits, so a value may itself contain
            // '='. A missing host, user or password makes the lookup below throw.
            Dictionary<string, string> d = (Environment.GetEnvironmentVariable(env) ?? def).Split(';')
                .Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            // The order host, db, user, password matches the arguments of open; the ODBC default
            // has no db and gets an empty one.
            return new[] { d["host"], d.TryGetValue("db", out string db) ? db : "", d["user"], d["password"] };
        }

        static readonly DbTable Items = new DbTable("items", new[] {
            new DbField("id", DbDataType.DBDT_INT, true, true),
            new DbField("name", DbDataType.DBDT_STRING, 40) });

        [Theory]
        [InlineData("mysql")]
        [InlineData("postgres")]
        [InlineData("sqlite")]
        [InlineData("odbc")]
        public void TableLifecycleThroughEachEngine(string type)
        {
            string[] s = Settings(type);
            DbConn db = DbConn.create(type);
            db.open(s[0], s[1], s[2], s[3]);
            // The per-engine prefix keeps the runs from touching each other's tables when engines
            // share a database.
            string prefix = "qvt_" + type + "_", table = prefix + "items";
            // ODBC binds by position with '?'; the other engines by @name
            Func<string, string> p = name => type == "odbc" ? "?" : "@" + name;
            try
            {
                // A table left behind by a run that stopped part way is removed first, so
                // installTable starts from nothing.
                if (db.existsTable(table)) db.removeTable(table);
                db.installTable(Items, prefix);
                Assert.True(db.existsTable(table));
                db.installTable(Items, prefix); // present already: left as it is

                // "O'Brien" checks that a quote in a parameter value arrives intact; the rows go
                // in out of order so that ORDER BY id shows in the result.
                foreach (var row in new[] { Tuple.Create(7, "O'Brien"), Tuple.Create(3, "first") })
                {
                    DbCommand cmd = db.createCommand("INSERT INTO " + table + " (id, name) VALUES (" + p("id") + ", " + p("name") + ")");
                    db.addParameter(cmd, "id", DbType.Int32, row.Item1);
                    db.addParameter(cmd, "name", DbType.String, row.Item2);
                    db.execute(cmd);
                }

                DbResult r = db.query("SELECT id, name FROM " + table + " ORDER BY id");
                var rows = new List<string>();
                // The field names are asked for as "ID" and "Name", so lookups are expected to
                // ignore case.
                for (; !r.eof(); r.nextRow()) rows.Add(r.fieldInt("ID") + ":" + r.fieldString("Name"));
                Assert.Equal(new[] { "3:first", "7:O'Brien" }, rows);
                // After the loop the result is at eof, and reading a field there must throw.
                Assert.Throws<Exception>(() => r.field("id"));

                Assert.Equal(2, db.queryValueInt("SELECT COUNT(*) FROM " + table));
                DbCommand q = db.createCommand("SELECT name FROM " + table + " WHERE id = " + p("id"));
                db.addParameter(q, "id", DbType.Int32, 7);
                Assert.Equal("O'Brien", db.queryValueString(q));

                db.removeTable(table);
                Assert.False(db.existsTable(table));
            }
            finally
            {
                db.close();
                if (type == "sqlite") File.Delete(s[0]);
            }
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("postgres")]
        [InlineData("odbc")]
        public void OpenWithWrongPasswordThrows(string type)
        {
            string[] s = Settings(type);
            Assert.Throws<Exception>(() => DbConn.create(type).open(s[0], s[1], s[2], "wrong-" + s[3]));
        }

        [Fact]
        public void CreateWithUnknownTypeThrows()
        {
            Assert.Throws<Exception>(() => DbConn.create("oracle"));
            // The engine name is matched ignoring case: "MySQL" yields a MyConnection.
            Assert.IsType<MyConnection>(DbConn.create("MySQL"));
        }
    }
}
