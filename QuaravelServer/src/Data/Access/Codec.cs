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

    /// <summary>Quaravel Auxilliary Data Classes</summary>
    /// <remarks>A Codec</remarks>
    public sealed partial class ChannelToken : DbRecord
    {
        public string mt;
        public string mu;
        public int mv;
        public int mw;

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        public ChannelToken (DbConn conn) : base ("sv_codec", conn)
        {
            // id and qualityname start empty so that PackValue and WriteXml never meet a null
            // string.
            mt = "";
            mu = "";
        }

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="rs">Result</param>
        public ChannelToken (DbConn conn, DbResult rs) : base ("sv_codec", conn)
        {
            mt = "";
            mu = "";
            LoadFields (rs);
        }
        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public ChannelToken (DbConn conn, string id, int quality, int server_id) : base ("sv_codec", conn)
        {
            this.mt = "";
            mu = "";
            // id, quality and server_id together form the key, and this constructor loads that row
            // at once.
            SelectByKey (id, quality, server_id);
        }
        /// <summary>Store the field values as a packed string</summary>
        public override void BuildSql ()
        {
            StringBuilder sb = new StringBuilder ();
            // The packed string holds only id, quality and qualityname, so server_id is not
            // carried in it.
            sb.Append (kf (mt));
            sb.Append (ke (mv));
            sb.Append (kf (mu));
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
                mt = rs.fieldString ("id");
                mv = rs.fieldInt ("quality");
                mu = rs.fieldString ("qualityname");
                // server_id is read from the row although SerializeFields leaves it out.
                mw = rs.fieldInt ("server_id");
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox (e);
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
                System.Data.Common.DbCommand command = jz.createCommand (SqlQueries.CodecSelectByIdQualityServer ());
                jz.addParameter (command, "id", System.Data.DbType.String, id);
                jz.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                jz.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                DbResult rs = jz.query (command);
                // No end-of-result check is made before reading, so a missing key fails in the
                // field read.
                LoadFields (rs);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::select() : " + e.Message);
            }
        }
        /// <summary>Insert a new row into the database table</summary>
        public void I ()
        {
            try
            {
                System.Data.Common.DbCommand command = jz.createCommand (SqlQueries.CodecInsert ());
                jz.addParameter (command, "id", System.Data.DbType.String,mt);
                jz.addParameter (command, "quality", System.Data.DbType.Int32, mv);
                jz.addParameter (command, "qualityname", System.Data.DbType.String, mu);
                jz.addParameter (command, "server_id", System.Data.DbType.Int32, mw);
                jz.execute (command);
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox (e);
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
                System.Data.Common.DbCommand command = jz.createCommand (SqlQueries.CodecUpdateName ());
                jz.addParameter (command, "id", System.Data.DbType.String, mt);
                jz.addParameter (command, "quality", System.Data.DbType.Int32, mv);
                jz.addParameter (command, "qualityname", System.Data.DbType.String, mu);
                jz.addParameter (command, "server_id", System.Data.DbType.Int32, mw);
                jz.execute (command);
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::update() : " + e.Message);
            }
        }
        /// <summary>Delete the current row from the database table</summary>
        public void Delete ()
        {
            // The current field values are the key, so they must still match the stored row.
            my (mt, mv, mw);
        }
        /// <summary>Delete a row from the database table</summary>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public void my (string id, int quality, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = jz.createCommand (SqlQueries.CodecDeleteByIdQualityServer ());
                jz.addParameter (command, "id", System.Data.DbType.String, id);
                jz.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                jz.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                jz.execute (command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::delete() : " + e.Message);
            }
        }
        /// <summary>Delete all codecs attached to a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static void mx (DbConn conn, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecDeleteByServer ());
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                conn.execute (command);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::deleteForServer() : " + e.Message);
            }
        }
        /// <summary>Check whether a codec exists on a server</summary>
        /// <param name="id">Codec Identifier</param>
        /// <param name="quality">Codec Quality ID</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        /// <returns>True if the codec exists</returns>
        public bool bdq (string id, int quality, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = jz.createCommand (SqlQueries.CodecCountByIdQualityServer ());
                jz.addParameter (command, "id", System.Data.DbType.String, id);
                jz.addParameter (command, "quality", System.Data.DbType.Int32, quality);
                jz.addParameter (command, "server_id", System.Data.DbType.Int32, server_id);
                int count = jz.queryValueInt (command);
                // Duplicate rows still give true, since any count above zero counts.
                return (count > 0);
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::exists() : " + e.Message);
            }
        }
        /// <summary>Install default codecs for a server, if it has no codecs installed</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static void mz(DbConn conn, int server_id)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.CodecCountByServer());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                int count = conn.queryValueInt(command);
                // Defaults are installed only when the server has no codecs, so calling this again
                // after setup changes nothing, and one custom codec stops the defaults for good.
                if (count == 0)
                {
                    // The command object is replaced, so the count parameters do not carry over
                    // into the install statement.
                    command = conn.createCommand(SqlQueries.CodecInsertDefaults());
                    conn.addParameter(command, "server_id", DbType.Int32, server_id);
                    conn.execute(command);
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Codec::installDefaultCodecs() : " + e.Message);
            }
        }
        /// <summary>Select all codecs</summary>
        /// <param name="conn">Database Connection</param>
        public static List<ChannelToken> GetAll (DbConn conn)
        {
            List<ChannelToken> grp = new List<ChannelToken> ();
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecSelectAllOrdered ());
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    // An empty table gives an empty list.
                    ChannelToken player = new ChannelToken (conn, rs);
                    grp.Add (player);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Codec::getAll() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Select all codecs for a server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of the server the codec is for</param>
        public static List<ChannelToken> bdr (DbConn conn, int server_id)
        {
            List<ChannelToken> grp = new List<ChannelToken> ();
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand (SqlQueries.CodecSelectByServerOrdered ());
                conn.addParameter (command, "server_id", DbType.Int32, server_id);
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    ChannelToken codec = new ChannelToken (conn, rs);
                    grp.Add (codec);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                // This message names getAll although the method is GetAllForServer.
                throw new Exception ("Data_Codec::getAll() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Read data member variable values from a string</summary>
        /// <param name="name">Name of variable</param>
        /// <param name="value">Value of variable</param>
        public override void SetValue(string name, string value)
        {
            switch (name)
            {
                case "id":
                    // The id is trimmed on the way in, so padded values read from XML still match
                    // stored ids.
                    mt = value.Trim(); break;
                // In XML the element is quality_name while the column and field are qualityname,
                // and this case must match what WriteXml writes.
                case "quality_name":
                    mu = value; break;
                case "quality":
                    mv = bdi(value); break;
                case "server_id":
                    mw = bdi(value); break;
            }
        }
        /// <summary>Write data member variable values to an XML stream</summary>
        /// <param name="writer">XML Stream</param>
        public override void WriteXml(XmlWriter writer)
        {
            // id.ToString() throws on a null id, which the constructors avoid by starting with an
            // empty string.
            writer.WriteElementString("id", mt.ToString());
            writer.WriteElementString("quality_name", mu);
            writer.WriteElementString("quality", mv.ToString());
            writer.WriteElementString("server_id", mw.ToString());
        }
    }
}
