namespace Data.Access
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Text;
    using System.Xml;
    using Quaravel.Database;
    using Quaravel.Server.Library;

    /// <summary>Quaravel Data Classes</summary>
    /// <remarks>A Server Upload</remarks>
    public sealed partial class FileRecord : DbRecord
    {
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        public FileRecord (DbConn conn) : base ("sv_file", conn)
        {
            // Strings start empty and dates at DateTime.MinValue, so packing and XML output never
            // see a null.
            plugin = "";
            path = "";
            created = DateTime.MinValue;
            accessed = DateTime.MinValue;
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Unique ID of the server upload</param>
        public FileRecord (DbConn conn, int id) : base ("sv_file", conn)
        {
            plugin = "";
            path = "";
            created = DateTime.MinValue;
            accessed = DateTime.MinValue;
            // The bool result of SelectById is thrown away, so a missing id leaves the defaults
            // set above without telling the caller.
            SelectById(id);
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="rs">Result</param>
        public FileRecord (DbConn conn, DbResult rs) : base ("sv_file", conn)
        {
            plugin = "";
            path = "";
            created = DateTime.MinValue;
            accessed = DateTime.MinValue;
            LoadFields (rs);
        }
        /// <summary>Store the field values as a packed string</summary>
        public override void SerializeFields ()
        {
            StringBuilder sb = new StringBuilder ();
            // The order here fixes the layout of the packed string, and a reader must follow it
            // exactly.
            sb.Append (ConvertValue (id));
            sb.Append (PackValue (plugin));
            sb.Append (PackValue (path));
            sb.Append (ConvertValue (user_id));
            sb.Append (PackValue (created));
            sb.Append (PackValue (accessed));
            sb.Append (ConvertValue (filelen));
            sb.Append (ConvertValue (server_id));
            _xml = sb.ToString ();
            _initialized = false;
        }
        /// <summary>Reset the state flag</summary>
        public override void ResetDirty ()
        {
            _initialized = false;
        }
        /// <summary>Read the data fields into class properties</summary>
        /// <param name="rs">Result</param>
        public void LoadFields (DbResult rs)
        {
            try
            {
                id = rs.fieldInt ("id");
                plugin = rs.fieldString ("plugin");
                path = rs.fieldString ("path");
                user_id = rs.fieldInt ("user_id");
                // created and accessed are stored as strings and must round-trip through DbTools.
                created = DbTools.stringToDate (rs.fieldString ("created"));
                accessed = DbTools.stringToDate (rs.fieldString ("accessed"));
                filelen = rs.fieldInt ("filelen");
                server_id = rs.fieldInt ("server_id");
                _initialized = true;
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::readFields() : " + e.Message);
            }
        }
        /// <summary>Find a row that matches certain criteria</summary>
        /// <param name="path">File path</param>
        /// <param name="plugin">Plugin that file is for</param>
        /// <param name="server_id">Server the file is to be uploaded to</param>
        /// <returns>True if the file exists</returns>
        public bool FindFile(string path, string plugin, int server_id)
        {
            try
            {
                DbCommand command = _conn.createCommand(SqlQueries.FileFind());
                _conn.addParameter(command, "path", DbType.String, path);
                _conn.addParameter(command, "plugin", DbType.String, plugin);
                _conn.addParameter(command, "server_id", DbType.Int32, server_id);
                DbResult rs = _conn.query(command);
                // When no row matches this returns false, leaves the fields as they were, and does
                // not throw.
                if (rs.eof())
                {
                    return false;
                }
                LoadFields(rs);
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_File::findFile() : " + e.Message);
            }
            // True is reached only after LoadFields has filled the fields from the first matching
            // row.
            return true;
        }
        /// <summary>Select a row from the database table</summary>
        /// <param name="id">Unique ID of the server upload</param>
        /// <returns>True if the row exists in the database, False if it does not</returns>
        public bool SelectById (int id)
        {
            try
            {
                DbCommand command = _conn.createCommand (SqlQueries.FileSelect ());
                _conn.addParameter (command, "id", DbType.Int32, id);
                DbResult rs = _conn.query (command);
                // A missing id returns false with the fields left as they were, rather than
                // throwing.
                if (rs.eof ())
                {
                    return false;
                }
                LoadFields (rs);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::select() : " + e.Message);
            }
            return true;
        }
        /// <summary>Insert a new row into the database table</summary>
        /// <returns>Unique ID of the new upload entry</returns>
        public int InsertAndGetId ()
        {
            try
            {
                // id is not passed to the insert, so the new id is looked up afterwards.
                DbCommand command = _conn.createCommand (SqlQueries.FileInsert ());
                _conn.addParameter(command, "plugin", DbType.String, plugin);
                _conn.addParameter(command, "path", DbType.String, path);
                _conn.addParameter(command, "user_id", DbType.Int32, user_id);
                _conn.addParameter(command, "created", DbType.String, DbTools.dateToString(created));
                _conn.addParameter(command, "accessed", DbType.String, DbTools.dateToString(accessed));
                _conn.addParameter(command, "filelen", DbType.Int32, filelen);
                _conn.addParameter(command, "server_id", DbType.Int32, server_id);
                _conn.execute (command);
                // The flag is set before the id is read back, so it stays set even if that lookup
                // then throws.
                _initialized = true;

                // The new row is found again by plugin, path and server_id, so the result depends
                // on that combination being unique, and NameConflictExists checks the same three
                // values.
                command = _conn.createCommand(SqlQueries.FileGetId());
                _conn.addParameter(command, "plugin", DbType.String, plugin);
                _conn.addParameter(command, "path", DbType.String, path);
                _conn.addParameter(command, "server_id", DbType.Int32, server_id);
                // The id is only returned and not stored in the id field, so callers that need it
                // on this record must assign it themselves.
                return _conn.queryValueInt(command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::insert() : " + e.Message);
            }
        }

        /// <summary>Update the current row in the database table</summary>
        public void Update()
        {
            try
            {
                // The statement here is FileInsert, the same one InsertAndGetId uses, and id is
                // added as an extra parameter.
                DbCommand command = _conn.createCommand(SqlQueries.FileInsert());
                _conn.addParameter(command, "plugin", DbType.String, plugin);
                _conn.addParameter(command, "path", DbType.String, path);
                _conn.addParameter(command, "user_id", DbType.Int32, user_id);
                _conn.addParameter(command, "created", DbType.String, DbTools.dateToString(created));
                _conn.addParameter(command, "accessed", DbType.String, DbTools.dateToString(accessed));
                _conn.addParameter(command, "filelen", DbType.Int32, filelen);
                _conn.addParameter(command, "server_id", DbType.Int32, server_id);
                _conn.addParameter(command, "id", DbType.Int32, id);
                _conn.execute(command);
                _initialized = true;
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_File::update() : " + e.Message);
            }
        }

        /// <summary>Updated the accessed date for the current upload</summary>
        public void TouchAccessed()
        {
            // Update the accessed date to now
            accessed = DateTime.Now;
            // The stored time comes from its own DateTime.Now call in SetAccessed, so it can
            // differ a little from the value set on the field.
            SetAccessed(_conn, id);
        }

        /// <summary>Updated the accessed date for an upload</summary>
        public static void SetAccessed(DbConn conn, int id)
        {
            try
            {
                DbCommand command = conn.createCommand(SqlQueries.FileSetAccessed());
                // The access time is always the moment of the call, not a value the caller passes
                // in.
                conn.addParameter(command, "accessed", DbType.String,DbTools.dateToString(DateTime.Now));
                conn.addParameter(command, "id", DbType.Int32, id);
                conn.execute(command);
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_File::accessed() : " + e.Message);
            }
        }

        /// <summary>Delete the current row from the database table</summary>
        public void Delete ()
        {
            // The id currently held is used, so a record whose id was never loaded or set deletes
            // by the default id.
            DeleteById (_conn, id);
        }
        /// <summary>Delete a row from the database table</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Unique ID of the server upload</param>
        public static void DeleteById (DbConn conn, int id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDelete ());
                conn.addParameter (command, "id", DbType.Int32, id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::delete() : " + e.Message);
            }
        }
        /// <summary>Delete all uploads for a particular user on a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static void DeleteForUserServer (DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDeleteForUserServer ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::deleteForUserServer() : " + e.Message);
            }
        }
        /// <summary>Delete all uploads for a particular user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        public static void DeleteForUser (DbConn conn, int user_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDeleteForUser ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::deleteForUser() : " + e.Message);
            }
        }
        /// <summary>Check whether an upload with the same path already exists</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="path">File path</param>
        /// <param name="plugin">Plugin that file is for</param>
        /// <param name="server_id">Unique ID of the server that will upload the file</param>
        /// <returns>True if the name conflicts</returns>
        public static bool NameConflictExists (DbConn conn, string path, string plugin, int server_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileCountConflicts ());
                conn.addParameter (command, "path", DbType.String, path);
                conn.addParameter (command, "plugin", DbType.String, plugin);
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                int count = conn.queryValueInt (command);
                // Any count above zero counts as a conflict, and InsertAndGetId relies on the same
                // three values finding a single row.
                return (count > 0);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::checkNameConflict() : " + e.Message);
            }
        }
        /// <summary>Select all uploads</summary>
        public static List<FileRecord> GetAll (DbConn conn)
        {
            try
            {
                // Unlike GetAllForUser, the list is built inside the try and returned from it, but
                // the result is the same: an empty list on no rows and an exception on failure.
                List<FileRecord> grp = new List<FileRecord>();
                DbCommand command = conn.createCommand (SqlQueries.FileGetAll ());
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    FileRecord file = new FileRecord (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::getAll() : " + e.Message);
            }
        }
        /// <summary>Select all uploads for a user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        public static List<FileRecord> GetAllForUser (DbConn conn, int user_id)
        {
            List<FileRecord> grp = new List<FileRecord> ();
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileGetAllForUser ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    FileRecord file = new FileRecord (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_File::getAllForUser() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all uploads on a server for a user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static List<FileRecord> GetAllForUserServer (DbConn conn, int user_id, int server_id)
        {
            List<FileRecord> grp = new List<FileRecord> ();
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileGetAllForUserServer ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    FileRecord file = new FileRecord (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                // This message names getAllForUser although the method is GetAllForUserServer.
                throw new Exception ("Data_File::getAllForUser() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all uploads on a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static List<FileRecord> GetAllForServer(DbConn conn, int server_id)
        {
            try
            {
                List<FileRecord> grp = new List<FileRecord>();
                DbCommand command = conn.createCommand(SqlQueries.FileGetAllForServer());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query(command);
                while (!rs.eof())
                {
                    FileRecord file = new FileRecord(conn, rs);
                    grp.Add(file);
                    rs.nextRow();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_File::getAllForServer() : " + e.Message);
            }
        }
        /// <summary>Select all uploads on a particular server for a plugin</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        /// <param name="plugin">Name of the plugin the upload is for</param>
        public static List<FileRecord> GetAllForServerAndPlugin(DbConn conn, int server_id, string plugin)
        {
            try
            {
                List<FileRecord> grp = new List<FileRecord>();
                DbCommand command = conn.createCommand(SqlQueries.FileGetAllForServerAndPlugin());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                // plugin is passed as a string parameter, so the values compared are the ones
                // stored, without the trimming SetField applies.
                conn.addParameter(command, "plugin", DbType.String, plugin);
                DbResult rs = conn.query(command);
                while (!rs.eof())
                {
                    FileRecord file = new FileRecord(conn, rs);
                    grp.Add(file);
                    rs.nextRow();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_File::getAllForServerAndPlugin() : " + e.Message);
            }
        }
        /// <summary>Read data member variable values from a string</summary>
        /// <param name="name">Name of variable</param>
        /// <param name="value">Value of variable</param>
        public override void SetField(string name, string value)
        {
            switch (name)
            {
                case "id":
                    id = ParseInt(value); break;
                case "plugin":
                    // plugin and path are trimmed when read from XML, and the database values are
                    // taken as they are, so an untrimmed stored path would not equal one loaded
                    // here.
                    plugin = value.Trim(); break;
                case "path":
                    path = value.Trim(); break;
                case "user_id":
                    user_id = ParseInt(value); break;
                case "created":
                    created = ConvertValue(value); break;
                case "accessed":
                    accessed = ConvertValue(value); break;
                // In XML the element is file_len while the column and field are filelen, and this
                // case must match what WriteXml writes.
                case "file_len":
                    filelen = ParseInt(value); break;
                case "server_id":
                    server_id = ParseInt(value); break;
            }
        }
        /// <summary>Write data member variable values to an XML stream</summary>
        /// <param name="writer">XML Stream</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("id", id.ToString());
            writer.WriteElementString("plugin", plugin);
            writer.WriteElementString("path", path);
            writer.WriteElementString("user_id", user_id.ToString());
            // Dates go through ConvertValue here and in SetField, so they round-trip through the
            // same format.
            writer.WriteElementString("created", ConvertValue(created));
            writer.WriteElementString("accessed", ConvertValue(accessed));
            writer.WriteElementString("file_len", filelen.ToString());
            writer.WriteElementString("server_id", server_id.ToString());
        }
    }
}
