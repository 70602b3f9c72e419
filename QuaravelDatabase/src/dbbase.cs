/*
 * Provides the provider-independent database layer. DbConn is the base for the MySQL, PostgreSQL,
 * SQL Server, SQLite, ODBC and OLE DB connection classes, and create picks one of them by name or
 * by enum value. Its public execute and query methods take an instance lock, call verifyConnection
 * and then the subclass's do_ hook. The string overloads build a command with do_createCommand
 * first. installTable uses TYPE to write CREATE TABLE in each dialect, DbResult gives a
 * forward-only cursor over a filled DataTable, and DbTools holds quoting, parsing, date and
 * logging helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using static Quaravel.API.Types;

namespace Quaravel.Database
{
    #region DbConn

    public abstract class DbConn
    {
        public enum eDBType
        {
            DB_MYSQL,
            DB_POSTGRES,
            DB_MSSQL,
            DB_SQLITE,
            DB_ODBC,
            DB_OLE,
        }

        /// <summary>
        /// Set in each subclass constructor and read by installTable to pick the auto-increment
        /// syntax.
        /// </summary>
        protected eDBType TYPE;

        /// <summary>
        /// Matching ignores case, so "MySQL" or "SQLITE" are accepted, and any other name throws.
        /// </summary>
        public static DbConn create(string type)
        {
            if (type.ToLower().CompareTo("mssql") == 0) return create(eDBType.DB_MSSQL);
            else if (type.ToLower().CompareTo("mysql") == 0) return create(eDBType.DB_MYSQL);
            else if (type.ToLower().CompareTo("odbc") == 0) return create(eDBType.DB_ODBC);
            else if (type.ToLower().CompareTo("ole") == 0) return create(eDBType.DB_OLE);
            else if (type.ToLower().CompareTo("postgres") == 0) return create(eDBType.DB_POSTGRES);
            else if (type.ToLower().CompareTo("sqlite") == 0) return create(eDBType.DB_SQLITE);
            else throw new Exception("DbConn::create() : Unknown DB type '" + type + "'");
        }

        public static DbConn create(eDBType type)
        {
            switch (type)
            {
                case eDBType.DB_MYSQL: return new MyConnection();
                case eDBType.DB_POSTGRES: return new PgConnection();
                case eDBType.DB_MSSQL: return new MsConnection();
                case eDBType.DB_SQLITE: return new SlConnection();
                case eDBType.DB_ODBC: return new OdConnection();
                case eDBType.DB_OLE: return new OlConnection();
                default: return null;
            }
        }

        public abstract void open(string server, string database, string user, string password);
        public abstract void close();
        public abstract void verifyConnection();

        public void Dispose()
        {
            close();
        }

        protected abstract DbCommand do_createCommand(string query);
        protected abstract void do_addParameter(DbCommand command, string name, DbType type, object value);
        protected abstract void do_execute(DbCommand command);
        protected abstract DbResult do_query(DbCommand command);
        protected abstract int do_queryValueInt(DbCommand command);
        protected abstract string do_queryValueString(DbCommand command);

        /// <summary>
        /// One lock per connection object keeps verifyConnection and the provider call together, so
        /// execute, query and the scalar queries never use the same connection from two threads at
        /// once.
        /// </summary>
        private object threadlock = new object();

        /// <summary>
        /// Not locked, because building a command only binds it to the connection and nothing is
        /// sent until it goes through execute or query.
        /// </summary>
        public DbCommand createCommand(string query)
        {
            return do_createCommand(query);
        }

        /// <summary>
        /// The name is given without a prefix, and each provider adds its own, either '@' or '?'.
        /// </summary>
        public void addParameter(DbCommand command, string name, DbType type, object value)
        {
            do_addParameter(command, name, type, value);
        }

        public void execute(DbCommand command)
        {
            // verifyConnection runs inside the lock so that a reconnect, as MyConnection does,
            // cannot replace the connection while another thread's command is running.
            lock (threadlock) {
                verifyConnection();
                do_execute(command);
            }
        }

        public void execute(string query)
        {
            // The command has no parameters, so any values must already be in the query text.
            DbCommand cmd = do_createCommand(query);
            execute(cmd);
        }

        public DbResult query(DbCommand command)
        {
            DbResult result;

            lock (threadlock) {
                verifyConnection();
                result = do_query(command);
            }

            return result;
        }

        public DbResult query(string querystr)
        {
            DbCommand cmd = do_createCommand(querystr);
            return query(cmd);
        }

        public int queryValueInt(DbCommand command)
        {
            int result;

            lock (threadlock) {
                verifyConnection();
                result = do_queryValueInt(command);
            }

            return result;
        }

        public int queryValueInt(string query)
        {
            DbCommand cmd = do_createCommand(query);
            return queryValueInt(cmd);
        }

        public string queryValueString(DbCommand command)
        {
            string result;

            lock (threadlock) {
                verifyConnection();
                result = do_queryValueString(command);
            }

            return result;
        }

        public string queryValueString(string query)
        {
            DbCommand cmd = do_createCommand(query);
            return queryValueString(cmd);
        }

        public bool existsTable(string tablename)
        {
            try
            {
                // The table counts as present if counting its rows succeeds, and checkString only
                // doubles single quotes in the name.
                queryValueInt("SELECT COUNT(*) FROM " + DbTools.checkString(tablename));
                return true;
            }
            catch
            {
                // Any failure, including a lost connection, reports the table as missing. Most
                // providers have already logged their exception, and logError(null) adds the
                // current stack trace.
                DbTools.logError(null);
                return false;
            }
        }

        /// <summary>
        /// Builds and runs CREATE TABLE for the prefixed name unless that table exists. For
        /// example, with prefix "p_", table name "items", id (int, auto_increment, primary_key) and
        /// title (string, size 40), MySQL gets "CREATE TABLE p_items (id int not null
        /// auto_increment ,title varchar(40) not null ,primary key(id));" while SQLite gets "CREATE
        /// TABLE p_items (id integer not null primary key autoincrement ,title varchar(40) not null
        /// );".
        /// </summary>
        public void installTable(DbTable table, string prefix)
        {
            string query = "";
            bool foundpk = false;
            bool inlinepk = false;
            string tblname = prefix + table.name;

            // An existing table is left as it is, so a changed field list is not applied to it.
            if (existsTable(tblname)) return;

            query += "CREATE TABLE " + DbTools.checkString(tblname) + " (";

            foreach (DbField f in table.fields) {

                if (f.primary_key) foundpk = true;

                query += f.name + " ";

                // Each field adds "name type ,", and a DbDataType other than INT or STRING adds no
                // type text.
                switch (f.type) {
                    case DbDataType.DBDT_INT:
                        if (f.auto_increment)
                        {
                            switch (TYPE)
                            {
                                case eDBType.DB_MSSQL:
                                    // identity(1,1) starts at 1 and steps by 1, and the OLE DB
                                    // branch uses the same form.
                                    query += "int identity(1,1) not null ";
                                    break;

                                case eDBType.DB_MYSQL:
                                    query += "int not null auto_increment ";
                                    break;

                                case eDBType.DB_ODBC:
                                    query += "int not null ";
                                    break;

                                case eDBType.DB_OLE:
                                    query += "int identity(1,1) not null  ";
                                    break;

                                case eDBType.DB_POSTGRES:
                                    query += "serial not null ";
                                    break;

                                case eDBType.DB_SQLITE:
                                    // SQLite declares the key on the column itself, which is why
                                    // the table-level primary key clause is skipped below when
                                    // such a column exists.
                                    query += "integer not null primary key autoincrement ";
                                    inlinepk = true;
                                    break;
                            }
                        }
                        else
                        {
                            query += "int not null ";
                        }
                        break;

                    case DbDataType.DBDT_STRING:
                        query += "varchar(" + f.size + ") not null ";
                        break;
                }

                query += ",";
            }

            // With no key field, or with a key already declared on a SQLite column, only the
            // trailing comma is stripped. An empty field list strips the opening parenthesis
            // instead, giving broken SQL.
            if (!foundpk || inlinepk) query = query.Substring(0, query.Length-1); // remove last ','
            else
            {
                // The table-level key lists every field marked primary_key in declaration order,
                // so fields a and b give primary key(a, b).
                query += "primary key(";

                // set a primary key using all fields with .primary_key set to true
                foreach (DbField f in table.fields) {
                    if (f.primary_key) query += f.name + ", ";
                }

                query = query.Substring(0, query.Length - 2); // remove last ", "

                query += ")";
            }

            query += ");";

            execute(query);
        }

        public void removeTable(string tablename)
        {
            // The drop goes through execute, so a missing table surfaces as that provider's
            // execute error.
            execute("DROP TABLE " + DbTools.checkString(tablename));
        }
    }

    #endregion

    #region DbResult

    /// <summary>
    /// The constructor positions on the first row, and callers then read fields and call nextRow
    /// until eof returns true.
    /// </summary>
    public class DbResult
    {
        private DataTable table;
        private DataRow row;
        private int rows, curRow = -1;
        /// <summary>
        /// Maps upper-cased column captions to their index so that lookups ignore case.
        /// </summary>
        private Dictionary<string, int> columns = new Dictionary<string, int>();

        public DbResult(DataTable dt)
        {
            table = dt;
            rows = table.Rows.Count;

            int cols = table.Columns.Count;
            for (int c = 0; c < cols; c++)
            {
                // Two captions differing only in case make Add throw ArgumentException, and then
                // the result cannot be wrapped.
                columns.Add(table.Columns[c].Caption.ToUpper(), c);
            }

            // For an empty table this already reaches eof.
            nextRow(); // goto first row!
        }

        public DataTable getTable()
        {
            return table;
        }

        public void nextRow()
        {
            curRow++;
            // Past the end, curRow stays at Count and row is null. With 2 rows, the constructor
            // sets 0, the next calls give 1 and then 2, and later calls stay at 2.
            if (curRow >= table.Rows.Count)
            {
                curRow = table.Rows.Count;
                row = null;
                return;
            }

            row = table.Rows[curRow];
        }

        public bool eof()
        {
            return (curRow == rows);
        }

        public int getFieldIndex(string name)
        {
            name = name.ToUpper();
            if (columns.ContainsKey(name))
            {
                return columns[name.ToUpper()];
            }
            else
            {
                throw new Exception("DbResult::getFieldIndex() : Field '" + name + "' not found!");
            }
        }

        public object field(string name)
        {
            try
            {
                // Checked first because row is null past the last row.
                if (eof()) throw new Exception("End of file!");

                int index = getFieldIndex(name);
                // Returns the raw value, which is DBNull for a SQL NULL.
                return row.ItemArray[index];
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("DbResult::fieldInt() : " + ex.Message);
            }
        }

        public int fieldInt(string name)
        {
            try
            {
                // Numeric strings and other numeric types convert, e.g. "42" gives 42, while
                // DBNull throws. Errors are logged both here and in field, and the message nests
                // both prefixes.
                return Convert.ToInt32(field(name));
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("DbResult::fieldInt() : " + ex.Message);
            }
        }

        public bool fieldBool(string name)
        {
            // Any non-zero value is true, such as 2 or "-1", which matches what DbTools.bool2s
            // writes.
            return (fieldInt(name) == 0 ? false : true);
        }

        public string fieldString(string name)
        {
            try
            {
                object o = field(name);
                // DBNull gives an empty string.
                return o.ToString();
            }
            catch (Exception ex)
            {
                DbTools.logError(ex);
                throw new Exception("DbResult::fieldInt() : " + ex.Message);
            }
        }
    }

    #endregion

    #region Tools

    public class DbTools
    {
        public static string checkString(string str)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s,
            // and leaves all other characters as they are.
            return str.Replace("'", "''");
        }

        public static int parseInt(string str)
        {
            int i = 0;

            // Unparseable text, including null, gives 0, so 0 and bad input look the same; "08"
            // gives 8.
            if (!int.TryParse(str, out i)) return 0;

            return i;
        }

        public static DateTime stringToDate(string date)
        {
            // return new date if the date is invalid
            if (date.Length != 14) return new DateTime();

            // Only the length is checked. The digits are read as YYYYMMDDHHMMSS, a non-numeric
            // part becomes 0, and a month or day of 0, or any other out-of-range part, makes the
            // DateTime constructor throw ArgumentOutOfRangeException.
            int year = parseInt(date.Substring(0, 4));
            int month = parseInt(date.Substring(4, 2));
            int day = parseInt(date.Substring(6, 2));
            int hour = parseInt(date.Substring(8, 2));
            int min = parseInt(date.Substring(10, 2));
            int sec = parseInt(date.Substring(12, 2));

            return new DateTime(year, month, day, hour, min, sec);
        }

        /* @desc Format of the return value:
         *       YYYYMMDDHHMMSS
         */
        public static string dateToString(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss"); // for description of the format, see:
            // http://msdn2.microsoft.com/en-us/library/8kb3ddd4.aspx
        }

        public static string bool2s(bool b)
        {
            // Written as "1" or "0" so that fieldBool reads it back with its non-zero check.
            return (b ? "1" : "0");
        }

        // error logging
        internal static void logError(Exception ex)
        {
            // Everything sits inside one try with an empty catch, so logging never throws into the
            // caller.
            try
            {
                string msg = "";
                msg += DateTime.Now.ToString() + " ---------------------------------------\r\n";
                
                if (System.Threading.Thread.CurrentThread.Name != null)
                    msg += "Thread: " + System.Threading.Thread.CurrentThread.Name + "\r\n";

                // A null exception, as existsTable passes, logs the current call stack with file
                // and line details where available.
                if (ex != null)
                {
                    msg += ex.ToString() + "\r\n";
                }
                else
                {
                    System.Diagnostics.StackTrace s = new System.Diagnostics.StackTrace(true);
                    msg += s.ToString();
                }

                msg += "\r\n";

                // Output goes only to standard error.
                Console.Error.Write(msg);
            }
            catch { }
        }

    }
    #endregion
}
