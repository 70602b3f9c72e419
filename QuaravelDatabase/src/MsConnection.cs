/*
 * Connects to SQL Server through SqlClient and implements the provider hooks that DbConn calls.
 * open builds a connection string and opens the single SqlConnection held in conn, and every later
 * command is created on that connection. DbConn runs each execute or query under its lock after
 * calling verifyConnection, which makes no check here. Failures are logged through
 * DbTools.logError and rethrown as a plain Exception whose message starts with the method name.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Quaravel.Database
{
    public class MsConnection : DbConn
    {
        private SqlConnection conn;

        public MsConnection()
        {
            TYPE = eDBType.DB_MSSQL;
        }

        public override void open(string server, string database, string user, string password)
        {
            string cstr = "database=" + database + ";" +
                "server=" + server + ";";

            // An empty or whitespace-only user selects Windows authentication, and any other value
            // sends the given user and password.
            if (user.Trim().Length > 0)
            {
                // login using the given account
                cstr += "User ID=" + user + ";Password=" + password;
            }
            else
            {
                // login with current acc
                cstr += "Integrated Security=SSPI;";
            }

            try {
                conn = new SqlConnection(cstr);
                conn.Open();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MsConnection::open() : " + ex.Message);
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
            // The command is bound to conn, so open must have succeeded before any command is
            // created.
            return new SqlCommand(query, conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            SqlParameter param = new SqlParameter();
            param.DbType = type;
            // Callers pass bare names, and the '@' added here must match the '@name' placeholders
            // written in the query text.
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
                throw new Exception("MsConnection::execute() : " + ex.Message);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                // The cast works only for a command made by this class's do_createCommand; a
                // command from another provider fails and is reported as a query error.
                SqlDataAdapter da = new SqlDataAdapter((SqlCommand)(object)command);
                da.Fill(dt);
            }
            catch(Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MsConnection::query() : " + ex.Message);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            try
            {
                // Unboxing needs the scalar to be exactly Int32, so a null result (no rows),
                // DBNull or a 64-bit value throws and is rethrown as a queryValueInt error.
                return (Int32)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MsConnection::queryValueInt() : " + ex.Message);
            }
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            try
            {
                // No rows gives null, while DBNull or a non-string value throws
                // InvalidCastException, which is then wrapped.
                return (string)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("MsConnection::queryValueString() : " + ex.Message);
            }
        }
    }
}
