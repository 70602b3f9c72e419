/*
 * Connects to PostgreSQL through Npgsql and implements DbConn's provider hooks on one
 * NpgsqlConnection. open builds a key=value connection string from its four arguments, and
 * do_createCommand binds commands to the open connection. DbConn calls the remaining hooks under
 * its lock. Unlike the other providers in this library, errors here are rethrown with a
 * method-name prefix without going through DbTools.logError.
 */
using System;
using System.Data;
using Npgsql;

namespace Quaravel.Database
{
    public class PgConnection : DbConn
    {
        private NpgsqlConnection conn;

        public PgConnection()
        {
            TYPE = eDBType.DB_POSTGRES;
        }

        public override void open(string server, string database, string user, string password)
        {
            string cstr = "Server=" + server + ";" +
                "Database=" + database + ";" +
                "User ID=" + user + ";" +
                "Password=" + password + ";";

            try {
                conn = new NpgsqlConnection(cstr);
                conn.Open();
            }
            catch (Exception ex)
            {
                throw new Exception("PgConnection::open() : " + ex.Message);
            }
        }

        public override void close()
        {
            // Needs a prior successful open, and afterwards conn stays null until open runs again.
            conn.Close();
            conn = null;
        }

        public override void verifyConnection()
        {
        }

        protected override System.Data.Common.DbCommand do_createCommand(string query)
        {
            return new NpgsqlCommand(query, conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            NpgsqlParameter param = new NpgsqlParameter();
            param.DbType = type;
            // Npgsql accepts '@name' placeholders, so the query text needs no rewriting, unlike in
            // MyConnection.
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
                throw new Exception("PgConnection::execute() : " + ex.Message);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                // The cast works only for a command made by this class's do_createCommand, and
                // other commands are reported as a query error.
                NpgsqlDataAdapter da = new NpgsqlDataAdapter((NpgsqlCommand)(object)command);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw new Exception("PgConnection::query() : " + ex.Message);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            try
            {
                // Convert accepts the 64-bit value PostgreSQL returns for COUNT(*), as long as it
                // fits Int32. Null becomes 0, while DBNull throws and is wrapped.
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (Exception ex)
            {
                throw new Exception("PgConnection::queryValueInt() : " + ex.Message);
            }
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            try
            {
                // No rows gives null, and a non-text result throws InvalidCastException.
                return (string)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new Exception("PgConnection::queryValueString() : " + ex.Message);
            }
        }
    }
}
