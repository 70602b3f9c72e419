/*
 * Opens a file database through the Jet 4.0 OLE DB provider and implements DbConn's provider hooks
 * on one OleDbConnection. The source argument becomes the Data Source, which is the file the
 * provider opens. DbConn serializes calls to these hooks under its lock and calls verifyConnection
 * first, which makes no check here. Errors are logged and rethrown with the method name in front.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace Quaravel.Database
{
    public class OlConnection : DbConn
    {
        private OleDbConnection conn;

        public OlConnection()
        {
            TYPE = eDBType.DB_OLE;
        }

        public override void open(string source, string database, string user, string password)
        {
            string cstr = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + source;

            try {
                conn = new OleDbConnection(cstr);
                conn.Open();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OlConnection::open() : " + ex.Message);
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
            return new OleDbCommand(query, conn);
        }

        protected override void do_addParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            OleDbParameter param = new OleDbParameter();
            param.DbType = type;
            // OleDbCommand matches parameters by position, so they must be added in the order
            // their placeholders appear in the query.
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
                throw new Exception("OlConnection::execute() : " + ex.Message);
            }
        }

        protected override DbResult do_query(System.Data.Common.DbCommand command)
        {
            DataTable dt = new DataTable();

            try
            {
                // The cast needs a command built by this class's do_createCommand, and any other
                // command is reported as a query error.
                OleDbDataAdapter da = new OleDbDataAdapter((OleDbCommand)(object)command);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OlConnection::query() : " + ex.Message);
            }

            return new DbResult(dt);
        }

        protected override Int32 do_queryValueInt(System.Data.Common.DbCommand command)
        {
            try
            {
                // The unboxing cast needs an exact Int32 result, so null, DBNull or any other
                // numeric type throws and is wrapped as a queryValueInt error.
                return (Int32)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OlConnection::queryValueInt() : " + ex.Message);
            }
        }

        protected override string do_queryValueString(System.Data.Common.DbCommand command)
        {
            try
            {
                // Null for no rows, while DBNull or a non-string value throws
                // InvalidCastException.
                return (string)command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("OlConnection::queryValueString() : " + ex.Message);
            }
        }
    }
}
