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

    /// <summary>Quaravel Auxilliary Data Classes</summary>
    /// <remarks>A Codec</remarks>
    public sealed partial class Codec : DbRecord
    {
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        public Codec (DbConn conn) : base ("sv_codec", conn)
        {
            // id and qualityname start empty so that PackValue and WriteXml never meet a null
            // string.
            id = "";
            qualityname = "";
        }

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="rs">Result</param>
        public Codec (DbConn conn, DbResult rs) : base ("sv_codec", conn)
        {
            id = "";
            qualityname = "";
            LoadFields (rs);
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public Codec (DbConn conn, string id, int quality, int server_id) : base ("sv_codec", conn)
        {
            this.id = "";
            qualityname = "";
            // id, quality and server_id together form the key, and this constructor loads that row
            // at once.
            SelectByKey (id, quality, server_id);
        }
        /// <summary>Store the field values as a packed string</summary>
        public override void SerializeFields ()
        {
            StringBuilder sb = new StringBuilder ();
            // The packed string holds only id, quality and qualityname, so server_id is not
            // carried in it.
            sb.Append (PackValue (id));
            sb.Append (ConvertValue (quality));
            sb.Append (PackValue (qualityname));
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
                id = rs.fieldString ("id");
                quality = rs.fieldInt ("quality");
                qualityname = rs.fieldString ("qualityname");
                // server_id is read from the row although SerializeFields leaves it out.
                server_id = rs.fieldInt ("server_id");
                _initialized = true;
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::readFields() : " + e.Message);
            }
        }
        /// <summary>Select a row from the database table</summary>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public void SelectByKey (string id, int quality, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = _conn.createCommand (SqlQueries.CodecSelect ());
                _conn.addParameter (command, "id", System.Data.DbType.String, id);
                _conn.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                _conn.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                DbResult rs = _conn.query (command);
                // No end-of-result check is made before reading, so a missing key fails in the
                // field read.
                LoadFields (rs);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::select() : " + e.Message);
            }
        }
        /// <summary>Insert a new row into the database table</summary>
        public void Insert ()
        {
            try
            {
                System.Data.Common.DbCommand command = _conn.createCommand (SqlQueries.CodecInsert ());
                _conn.addParameter (command, "id", System.Data.DbType.String,id);
                _conn.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                _conn.addParameter (command, "qualityname", System.Data.DbType.String, qualityname);
                _conn.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                _conn.execute (command);
                _initialized = true;
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::insert() : " + e.Message);
            }
        }
        /// <summary>Update the current row in the database table</summary>
        public void Update ()
        {
            try
            {
                // Every key column is passed as well as qualityname, so the SQL decides which
                // values pick the row and which are written.
                System.Data.Common.DbCommand command = _conn.createCommand (SqlQueries.CodecUpdate ());
                _conn.addParameter (command, "id", System.Data.DbType.String, id);
                _conn.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                _conn.addParameter (command, "qualityname", System.Data.DbType.String, qualityname);
                _conn.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                _conn.execute (command);
                _initialized = true;
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::update() : " + e.Message);
            }
        }
        /// <summary>Delete the current row from the database table</summary>
        public void Delete ()
        {
            // The current field values are the key, so they must still match the stored row.
            DeleteByKey (id, quality, server_id);
        }
        /// <summary>Delete a row from the database table</summary>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public void DeleteByKey (string id, int quality, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = _conn.createCommand (SqlQueries.CodecDelete ());
                _conn.addParameter (command, "id", System.Data.DbType.String, id);
                _conn.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                _conn.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                _conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::delete() : " + e.Message);
            }
        }
        /// <summary>Delete all codecs attached to a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static void DeleteForServer (DbConn conn, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecDeleteForServer ());
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::deleteForServer() : " + e.Message);
            }
        }
        /// <summary>Check whether a codec exists on a server</summary>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        /// <returns>True if the codec exists</returns>
        public bool Exists (string id, int quality, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = _conn.createCommand (SqlQueries.CodecExists ());
                _conn.addParameter (command, "id", System.Data.DbType.String, id);
                _conn.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                _conn.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                int count = _conn.queryValueInt (command);
                // Duplicate rows still give true, since any count above zero counts.
                return (count > 0);
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::exists() : " + e.Message);
            }
        }
        /// <summary>Install default codecs for a server, if it has no codecs installed</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static void InstallDefaultCodecs(DbConn conn, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.CodecCountForServer());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                int count = conn.queryValueInt(command);
                // Defaults are installed only when the server has no codecs, so calling this again
                // after setup changes nothing, and one custom codec stops the defaults for good.
                if (count == 0)
                {
                    // The command object is replaced, so the count parameters do not carry over
                    // into the install statement.
                    command = conn.createCommand(SqlQueries.CodecInstallDefaults());
                    conn.addParameter(command, "server_id", DbType.Int32, server_id);
                    conn.execute(command);
                }
            }
            catch (Exception e)
            {
                SvServer.excpLog(e);
                throw new Exception("Data_Codec::installDefaultCodecs() : " + e.Message);
            }
        }
        /// <summary>Select all codecs</summary>
        /// <param name="conn">Database Connection</param>
        public static List<Codec> GetAll (DbConn conn)
        {
            List<Codec> grp = new List<Codec> ();
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecGetAll ());
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    // An empty table gives an empty list.
                    Codec player = new Codec (conn, rs);
                    grp.Add (player);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                throw new Exception ("Data_Codec::getAll() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all codecs for a server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static List<Codec> GetAllForServer (DbConn conn, int server_id)
        {
            List<Codec> grp = new List<Codec> ();
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecGetAllForServer ());
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    Codec codec = new Codec (conn, rs);
                    grp.Add (codec);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.excpLog (e);
                // This message names getAll although the method is GetAllForServer.
                throw new Exception ("Data_Codec::getAll() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Read data member variable values from a string</summary>
        /// <param name="name">Name of variable</param>
        /// <param name="value">Value of variable</param>
        public override void SetField(string name, string value)
        {
            switch (name)
            {
                case "id":
                    // The id is trimmed on the way in, so padded values read from XML still match
                    // stored ids.
                    id = value.Trim(); break;
                // In XML the element is quality_name while the column and field are qualityname,
                // and this case must match what WriteXml writes.
                case "quality_name":
                    qualityname = value; break;
                case "quality":
                    quality = ParseInt(value); break;
                case "server_id":
                    server_id = ParseInt(value); break;
            }
        }
        /// <summary>Write data member variable values to an XML stream</summary>
        /// <param name="writer">XML Stream</param>
        public override void WriteXml(XmlWriter writer)
        {
            // id.ToString() throws on a null id, which the constructors avoid by starting with an
            // empty string.
            writer.WriteElementString("id", id.ToString());
            writer.WriteElementString("quality_name", qualityname);
            writer.WriteElementString("quality", quality.ToString());
            writer.WriteElementString("server_id", server_id.ToString());
        }
    }
}
