/*
 * Connects to MySQL through the MySql.Data client and implements DbConn's provider hooks. open
 * turns its arguments into a connection string kept in constr, and connect opens a MySqlConnection
 * from it. Before each locked operation in DbConn, verifyConnection reuses constr to reopen a
 * closed or broken connection. Queries use '@name' placeholders like the other providers, and
 * these are rewritten to '?name' when a command is created. Errors are logged and rethrown with
 * the MySQL error number, when there is one, and the query text.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Quaravel.Database
{
    public class MyConnection : DbConn
    {
        private MySqlConnection conn;
        /// <summary>
        /// Kept after open so connect can rebuild the connection without the original arguments.
        /// </summary>
        private string constr = "";

        public MyConnection()
        {
            TYPE = eDBType.DB_MYSQL;
        }

        public override void open(string server, string database, string user, string password)
        {
            // A colon after the first character splits host and port, e.g. "db.local:3307" becomes
            // "db.local;Port=3307". Only the first two parts are used, and a leading colon skips
            // the split.
            if (server.IndexOf(':') > 0)
            {
                try {
                    string[] split = server.Split(new Char[] { ':' });
                    server = split[0] + ";Port=" + split[1];
                }
                catch {
                }
            }

            constr = "Server=" + server + ";" +
                     "Uid=" + user + ";" +
                     "Pwd=" + password + ";" +
                     "Database=" + database + ";";
            connect();
        }

        /// <summary>
        /// Public so it can be called again after close; each call makes a new MySqlConnection from
        /// constr.
        /// </summary>
        public void connect()
        {
            try
            {
                conn = new MySqlConnection(constr);
                conn.Open();
                // The plugins' INSERTs leave NOT NULL columns out and expect MySQL's implicit defaults (no strict mode).
                new MySqlCommand("SET SESSION sql_mode = ''", conn).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::open() : " + ex.Message);
            }
        }

        public override void close()
        {
            conn.Close();
            conn = null;
        }

        public override void verifyConnection()
        {
            // Only Closed or Broken trigger a reconnect, and other states such as Open or
            // Connecting are left as they are.
            if (conn.State == System.Data.ConnectionState.Closed || conn.State == System.Data.ConnectionState.Broken)
            {
                close();
                connect();
            }
        }
        
        protected override System.Data.Common.DbCommand do_createCommand(string query)
        {
            // Every '@' in the text becomes '?', not only those that start a parameter name,
            // matching the '?' prefix given to parameters in do_addParameter.
            return new MySqlCommand(query.Replace('@', '?'), conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            MySqlParameter param = new MySqlParameter();
            param.DbType = type;
            param.ParameterName = "?" + name;
            param.Value = value;

            command.Parameters.Add(param);
        }

        protected override void do_execute(System.Data.Common.DbCommand command)
        {
            try
            {
                command.ExecuteNonQuery();
            }
            catch(MySqlException ex)
            {
                // MySqlException is caught first so its server error number can go into the
                // message, and any other failure takes the second handler.
                DbTools.logError(ex);
                throw new Exception("MyConnection::execute() : " + ex.Message + "(" + ex.Number + ")\n" +
                    "Query: " + command.CommandText);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::execute() : " + ex.Message + "\n" +
                    "Query: " + command.CommandText);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlDataAdapter da = new MySqlDataAdapter((MySqlCommand)(object)command);
                da.Fill(dt);
            }
            catch (MySqlException ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::query() : " + ex.Message + "(" + ex.Number + ")\n" +
                    "Query: " + command.CommandText);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::query() : " + ex.Message + "\n" +
                    "Query: " + command.CommandText);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            Int32 i;
            try
            {
                object o = command.ExecuteScalar();
                // Convert takes any numeric type, so the 64-bit result MySQL gives for COUNT(*)
                // works. Null becomes 0, and a value outside the Int32 range throws
                // OverflowException, which is wrapped below.
                i = Convert.ToInt32(o);
            }
            catch (MySqlException ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::queryValueInt() : " + ex.Message + "(" + ex.Number + ")\n" +
                    "Query: " + command.CommandText);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::queryValueInt() : " + ex.Message + "\n" +
                    "Query: " + command.CommandText);
            }

            return i;
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            string str;
            try {
                object o = command.ExecuteScalar();
                // Null and DBNull both come back as an empty string, so callers cannot tell a
                // missing value from an empty one.
                str = Convert.ToString(o);
            }
            catch (MySqlException ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::queryValueString() : " + ex.Message + "(" + ex.Number + ")\n" +
                    "Query: " + command.CommandText);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MyConnection::queryValueString() : " + ex.Message + "\n" +
                    "Query: " + command.CommandText);
            }

            return str;
        }
    }
}
