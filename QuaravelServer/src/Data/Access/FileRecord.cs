namespace ServerCore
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
    public sealed partial class PluginFile : DbRecord
    {
        public int id;
        public string nb;
        public string nc;
        public int nd;
        public DateTime ne;
        public DateTime nf;
        public int ng;
        public int nh;

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        public PluginFile (DbConn conn) : base ("sv_file", conn)
        {
            // Strings start empty and dates at DateTime.MinValue, so packing and XML output never
            // see a null.
            nb = "";
            nc = "";
            ne = DateTime.MinValue;
            nf = DateTime.MinValue;
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Unique ID of the server upload</param>
        public PluginFile (DbConn conn, int id) : base ("sv_file", conn)
        {
            nb = "";
            nc = "";
            ne = DateTime.MinValue;
            nf = DateTime.MinValue;
            // The bool result of SelectById is thrown away, so a missing id leaves the defaults
            // set above without telling the caller.
            SelectById(id);
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="rs">Result</param>
        public PluginFile (DbConn conn, DbResult rs) : base ("sv_file", conn)
        {
            nb = "";
            nc = "";
            ne = DateTime.MinValue;
            nf = DateTime.MinValue;
            LoadFields (rs);
        }
        /// <summary>Store the field values as a packed string</summary>
        public override void BuildSql ()
        {
            StringBuilder sb = new StringBuilder ();
            // The order here fixes the layout of the packed string, and a reader must follow it
            // exactly.
            sb.Append (ke (id));
            sb.Append (kf (nb));
            sb.Append (kf (nc));
            sb.Append (ke (nd));
            sb.Append (kf (ne));
            sb.Append (kf (nf));
            sb.Append (ke (ng));
            sb.Append (ke (nh));
            kb = sb.ToString ();
            kc = false;
        }
        /// <summary>Reset the state flag</summary>
        public override void BuildXml ()
        {
            kc = false;
        }
        /// <summary>Read the data fields into class properties</summary>
        /// <param name="rs">Result</param>
        public void LoadFields (DbResult rs)
        {
            try
            {
                id = rs.fieldInt ("id");
                nb = rs.fieldString ("plugin");
                nc = rs.fieldString ("path");
                nd = rs.fieldInt ("user_id");
                // created and accessed are stored as strings and must round-trip through DbTools.
                ne = DbTools.stringToDate (rs.fieldString ("created"));
                nf = DbTools.stringToDate (rs.fieldString ("accessed"));
                ng = rs.fieldInt ("filelen");
                nh = rs.fieldInt ("server_id");
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::readFields() : " + e.Message);
            }
        }
        /// <summary>Find a row that matches certain criteria</summary>
        /// <param name="path">File path</param>
        /// <param name="plugin">Plugin that file is for</param>
        /// <param name="server_id">Server the file is to be uploaded to</param>
        /// <returns>True if the file exists</returns>
        public bool ni(string path, string plugin, int server_id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.FileSelectByPathPluginServer());
                jz.addParameter(command, "path", DbType.String, path);
                jz.addParameter(command, "plugin", DbType.String, plugin);
                jz.addParameter(command, "server_id", DbType.Int32, server_id);
                DbResult rs = jz.query(command);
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
                SvServer.aox(e);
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
                DbCommand command = jz.createCommand (SqlQueries.FileSelectById ());
                jz.addParameter (command, "id", DbType.Int32, id);
                DbResult rs = jz.query (command);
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
                SvServer.aox (e);
                throw new Exception ("Data_File::select() : " + e.Message);
            }
            return true;
        }
        /// <summary>Insert a new row into the database table</summary>
        /// <returns>Unique ID of the new upload entry</returns>
        public int nk ()
        {
            try
            {
                // id is not passed to the insert, so the new id is looked up afterwards.
                DbCommand command = jz.createCommand (SqlQueries.FileInsert ());
                jz.addParameter(command, "plugin", DbType.String, nb);
                jz.addParameter(command, "path", DbType.String, nc);
                jz.addParameter(command, "user_id", DbType.Int32, nd);
                jz.addParameter(command, "created", DbType.String, DbTools.dateToString(ne));
                jz.addParameter(command, "accessed", DbType.String, DbTools.dateToString(nf));
                jz.addParameter(command, "filelen", DbType.Int32, ng);
                jz.addParameter(command, "server_id", DbType.Int32, nh);
                jz.execute (command);
                // The flag is set before the id is read back, so it stays set even if that lookup
                // then throws.
                kc = true;

                // The new row is found again by plugin, path and server_id, so the result depends
                // on that combination being unique, and NameConflictExists checks the same three
                // values.
                command = jz.createCommand(SqlQueries.FileSelectMaxIdByPathPluginServer());
                jz.addParameter(command, "plugin", DbType.String, nb);
                jz.addParameter(command, "path", DbType.String, nc);
                jz.addParameter(command, "server_id", DbType.Int32, nh);
                // The id is only returned and not stored in the id field, so callers that need it
                // on this record must assign it themselves.
                return jz.queryValueInt(command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::insert() : " + e.Message);
            }
        }

        /// <summary>Update the current row in the database table</summary>
        public void Update()
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.FileUpdate());
                jz.addParameter(command, "plugin", DbType.String, nb);
                jz.addParameter(command, "path", DbType.String, nc);
                jz.addParameter(command, "user_id", DbType.Int32, nd);
                jz.addParameter(command, "created", DbType.String, DbTools.dateToString(ne));
                jz.addParameter(command, "accessed", DbType.String, DbTools.dateToString(nf));
                jz.addParameter(command, "filelen", DbType.Int32, ng);
                jz.addParameter(command, "server_id", DbType.Int32, nh);
                jz.addParameter(command, "id", DbType.Int32, id);
                jz.execute(command);
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_File::update() : " + e.Message);
            }
        }

        /// <summary>Updated the accessed date for the current upload</summary>
        public void k()
        {
            // Update the accessed date to now
            nf = DateTime.Now;
            // The stored time comes from its own DateTime.Now call in SetAccessed, so it can
            // differ a little from the value set on the field.
            SetAccessed(jz, id);
        }

        /// <summary>Updated the accessed date for an upload</summary>
        public static void SetAccessed(DbConn conn, int id)
        {
            try
            {
                DbCommand command = conn.createCommand(SqlQueries.FileUpdateAccessed());
                // The access time is always the moment of the call, not a value the caller passes
                // in.
                conn.addParameter(command, "accessed", DbType.String,DbTools.dateToString(DateTime.Now));
                conn.addParameter(command, "id", DbType.Int32, id);
                conn.execute(command);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_File::accessed() : " + e.Message);
            }
        }

        /// <summary>Delete the current row from the database table</summary>
        public void J ()
        {
            // The id currently held is used, so a record whose id was never loaded or set deletes
            // by the default id.
            DeleteById (jz, id);
        }
        /// <summary>Delete a row from the database table</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Unique ID of the server upload</param>
        public static void DeleteById (DbConn conn, int id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDeleteById ());
                conn.addParameter (command, "id", DbType.Int32, id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::delete() : " + e.Message);
            }
        }
        /// <summary>Delete all uploads for a particular user on a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static void ni (DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDeleteByUserAndServer ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::deleteForUserServer() : " + e.Message);
            }
        }
        /// <summary>Delete all uploads for a particular user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        public static void nn (DbConn conn, int user_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileDeleteByUser ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::deleteForUser() : " + e.Message);
            }
        }
        /// <summary>Check whether an upload with the same path already exists</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="path">File path</param>
        /// <param name="plugin">Plugin that file is for</param>
        /// <param name="server_id">Unique ID of the server that will upload the file</param>
        /// <returns>True if the name conflicts</returns>
        public static bool ni (DbConn conn, string path, string plugin, int server_id)
        {
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileCountByPathPluginServer ());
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
                SvServer.aox (e);
                throw new Exception ("Data_File::checkNameConflict() : " + e.Message);
            }
        }
        /// <summary>Select all uploads</summary>
        public static List<PluginFile> GetAll (DbConn conn)
        {
            try
            {
                // Unlike GetAllForUser, the list is built inside the try and returned from it, but
                // the result is the same: an empty list on no rows and an exception on failure.
                List<PluginFile> grp = new List<PluginFile>();
                DbCommand command = conn.createCommand (SqlQueries.FileSelectAllOrdered ());
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    PluginFile file = new PluginFile (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::getAll() : " + e.Message);
            }
        }
        /// <summary>Select all uploads for a user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        public static List<PluginFile> ni (DbConn conn, int user_id)
        {
            List<PluginFile> grp = new List<PluginFile> ();
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileSelectByUser ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    PluginFile file = new PluginFile (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_File::getAllForUser() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all uploads on a server for a user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of the user that uploaded a file</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static List<PluginFile> bdt (DbConn conn, int user_id, int server_id)
        {
            List<PluginFile> grp = new List<PluginFile> ();
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.FileSelectByUserAndServer ());
                conn.addParameter (command, "user_id", DbType.Int32, user_id);
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    PluginFile file = new PluginFile (conn, rs);
                    grp.Add (file);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                // This message names getAllForUser although the method is GetAllForUserServer.
                throw new Exception ("Data_File::getAllForUser() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all uploads on a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        public static List<PluginFile> bds(DbConn conn, int server_id)
        {
            try
            {
                List<PluginFile> grp = new List<PluginFile>();
                DbCommand command = conn.createCommand(SqlQueries.FileSelectByServer());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query(command);
                while (!rs.eof())
                {
                    PluginFile file = new PluginFile(conn, rs);
                    grp.Add(file);
                    rs.nextRow();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_File::getAllForServer() : " + e.Message);
            }
        }
        /// <summary>Select all uploads on a particular server for a plugin</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the upload is for</param>
        /// <param name="plugin">Name of the plugin the upload is for</param>
        public static List<PluginFile> GetAllForServerAndPlugin(DbConn conn, int server_id, string plugin)
        {
            try
            {
                List<PluginFile> grp = new List<PluginFile>();
                DbCommand command = conn.createCommand(SqlQueries.FileSelectByServerAndPlugin());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                // plugin is passed as a string parameter, so the values compared are the ones
                // stored, without the trimming SetField applies.
                conn.addParameter(command, "plugin", DbType.String, plugin);
                DbResult rs = conn.query(command);
                while (!rs.eof())
                {
                    PluginFile file = new PluginFile(conn, rs);
                    grp.Add(file);
                    rs.nextRow();
                }
                return grp;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_File::getAllForServerAndPlugin() : " + e.Message);
            }
        }
        /// <summary>Read data member variable values from a string</summary>
        /// <param name="name">Name of variable</param>
        /// <param name="value">Value of variable</param>
        public override void SetValue(string name, string value)
        {
            switch (name)
            {
                case "id":
                    id = bdi(value); break;
                case "plugin":
                    // plugin and path are trimmed when read from XML, and the database values are
                    // taken as they are, so an untrimmed stored path would not equal one loaded
                    // here.
                    nb = value.Trim(); break;
                case "path":
                    nc = value.Trim(); break;
                case "user_id":
                    nd = bdi(value); break;
                case "created":
                    ne = ke(value); break;
                case "accessed":
                    nf = ke(value); break;
                // In XML the element is file_len while the column and field are filelen, and this
                // case must match what WriteXml writes.
                case "file_len":
                    ng = bdi(value); break;
                case "server_id":
                    nh = bdi(value); break;
            }
        }
        /// <summary>Write data member variable values to an XML stream</summary>
        /// <param name="writer">XML Stream</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("id", id.ToString());
            writer.WriteElementString("plugin", nb);
            writer.WriteElementString("path", nc);
            writer.WriteElementString("user_id", nd.ToString());
            // Dates go through ConvertValue here and in SetField, so they round-trip through the
            // same format.
            writer.WriteElementString("created", ke(ne));
            writer.WriteElementString("accessed", ke(nf));
            writer.WriteElementString("file_len", ng.ToString());
            writer.WriteElementString("server_id", nh.ToString());
        }
    }
}
