/*
 * Opens a SQLite database file through Mono.Data.Sqlite and implements DbConn's provider hooks on
 * one SqliteConnection. open expands an {APP} token in the path before connecting. Commands are
 * then created on that connection and run by DbConn under its lock. Failures are logged, and query
 * and scalar errors also carry the SQL text in their message.
 */
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Quaravel.Database
{
    public class SlConnection : DbConn
    {
        private SqliteConnection conn;

        public SlConnection()
        {
            TYPE = eDBType.DB_SQLITE;
        }

        public override void open(string source, string database, string user, string password)
        {
            try
            {
                string appdir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                // {APP} becomes the application base directory plus a separator, e.g.
                // "{APP}data.db" with base "/srv/q" gives "/srv/q/data.db". A path without the
                // token is used unchanged.
                source = source.Replace("{APP}", appdir + Path.DirectorySeparatorChar);

                // URI=file: followed by the path is the connection string form Mono.Data.Sqlite
                // reads.
                string cstr = "URI=file:" + source;
                conn = new SqliteConnection(cstr);
                conn.Open();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("SlConnection::open() : " + ex.Message);
            }
        }

        public override void close()
        {
            conn.Close();
            conn = null;
        }

        public override void verifyConnection()
        {
        }

        protected override System.Data.Common.DbCommand do_createCommand(string query)
        {
            return new SqliteCommand(query, conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            SqliteParameter param = new SqliteParameter();
            param.DbType = type;
            // SQLite accepts '@name' parameters, so this prefix matches the placeholders in the
            // query text as written.
            param.ParameterName = "@" + name;
            param.Value = value;

            command.Parameters.Add(param);
        }

        protected override void do_execute(System.Data.Common.DbCommand command)
        {
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("SlConnection::execute() : " + ex.Message);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                // The cast needs a command built by this class's do_createCommand, and any other
                // command fails as a query error.
                SqliteDataAdapter da = new SqliteDataAdapter((SqliteCommand)(object)command);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("SlConnection::query() : " + ex.Message + "\nQuery: " + command.CommandText);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            Int32 i;
            try
            {
                object o = command.ExecuteScalar();
                // Convert handles SQLite's 64-bit integers, such as a COUNT(*) result, as long as
                // they fit Int32. Null becomes 0.
                i = Convert.ToInt32(o);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("SlConnection::queryValueInt() : " + ex.Message + "\nQuery: " + command.CommandText);
            }

            return i;
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            string str;
            try {
                object o = command.ExecuteScalar();
                // Null and DBNull both turn into an empty string rather than null.
                str = Convert.ToString(o);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("SlConnection::queryValueString() : " + ex.Message + "\nQuery: " + command.CommandText);
            }

            return str;
        }
    }
}
