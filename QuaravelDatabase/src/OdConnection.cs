/*
 * Works with a database reached through an ODBC data source name and implements DbConn's provider
 * hooks on one OdbcConnection held in conn. Commands come from do_createCommand bound to that
 * connection. DbConn runs them under its lock after calling verifyConnection, which makes no check
 * here. Failures are logged through DbTools.logError and rethrown with the method name as a
 * prefix.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace Quaravel.Database
{
    public class OdConnection : DbConn
    {
        private OdbcConnection conn;

        public OdConnection()
        {
            TYPE = eDBType.DB_ODBC;
        }

        public override void open(string source, string database, string user, string password)
        {
            // The source argument is the DSN name, and the data source it names supplies the
            // server and database settings.
            string cstr = "DSN=" + source + ";" +
                "UID=" + user + ";" +
                "PWD=" + password;
            try {
                conn = new OdbcConnection(cstr);
                conn.Open();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OdConnection::open() : " + ex.Message);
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
            // Commands share conn, so open must have succeeded before any command is created.
            return new OdbcCommand(query, conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            OdbcParameter param = new OdbcParameter();
            param.DbType = type;
            // OdbcCommand binds parameters by their position in the collection, so they must be
            // added in the same order as their placeholders appear in the query.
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
                throw new Exception("OdConnection::execute() : " + ex.Message);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                // The cast fails for a command not built by this class's do_createCommand, and
                // that failure is reported as a query error.
                OdbcDataAdapter da = new OdbcDataAdapter((OdbcCommand)(object)command);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OdConnection::query() : " + ex.Message);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            try
            {
                // Convert accepts any numeric result, such as the 64-bit COUNT some drivers
                // return; a null result becomes 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OdConnection::queryValueInt() : " + ex.Message);
            }
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            try
            {
                // Returns null when the query yields no rows, while DBNull or a non-string value
                // throws and is wrapped.
                return (string)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OdConnection::queryValueString() : " + ex.Message);
            }
        }
    }
}
