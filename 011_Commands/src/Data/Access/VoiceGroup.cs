using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace Data.Access
{
    /// <summary>
    /// A voice group inside a channel, with access flags and a password.
    /// </summary>
    public sealed class VoiceGroup : DbRecord
    {

        // ------------------------------------------------------------------------
        public VoiceGroup(DbConn conn)
            : base("sv_voicegroup", conn)
        {
            name = "";
            password = "";
            // new DateTime() is DateTime.MinValue until a row is read or the caller sets a date.
            date_created = new DateTime();
        }
        public VoiceGroup(DbConn conn, int id) : base("sv_voicegroup", conn)
        {
            name = "";
            password = "";
            date_created = new DateTime();
            // As with VChannel, an unmatched id leaves defaults in place and the Select result is
            // dropped.
            Select(id);
        }
        // ------------------------------------------------------------------------
        public VoiceGroup(DbConn conn, DbResult result)
            : base("sv_voicegroup", conn)
        {
            name = "";
            password = "";
            date_created = new DateTime();
            ReadFields(result);
        }
        // ------------------------------------------------------------------------
        public override void PackFields()
        {
            // The field order defines dataString's layout; keep it in step with whatever parses
            // it.
            StringBuilder s = new StringBuilder();
            s.Append(v(id));
            s.Append(v(channel_id));
            s.Append(v(name));
            // Only whether a password is set goes into the packed string, never its text.
            s.Append(v(password.Length > 0));
            s.Append(v(role_id));
            s.Append(v(created_by));
            s.Append(v(date_created));
            s.Append(v(moderated));
            s.Append(v(hidden));
            s.Append(v(no_anonymous));
            s.Append(v(admin_only));

            dataString = s.ToString();
            isDirty = false;
        }
        // ------------------------------------------------------------------------
        public override void ClearDirty()
        {
            isDirty = false;
        }
        // ------------------------------------------------------------------------
        #region data
        public int id;
        public int channel_id;
        public string name;
        public string password;
        public int role_id;
        public int created_by;
        public DateTime date_created;
        public bool moderated;
        public bool hidden;
        public bool no_anonymous;
        public bool admin_only;
        #endregion
        // ------------------------------------------------------------------------
        public void ReadFields(DbResult result)
        {
            try
            {
                id = result.fieldInt("id");
                channel_id = result.fieldInt("channel_id");
                name = result.fieldString("name");
                password = result.fieldString("password");
                role_id = result.fieldInt("role_id");
                created_by = result.fieldInt("created_by");
                // The date is stored as a string and parsed back with DbTools, so both directions
                // must use the matching DbTools pair.
                date_created = DbTools.stringToDate(result.fieldString("date_created"));
                // Flags are stored as integers; any nonzero value reads as true.
                moderated = result.fieldInt("moderated") != 0;
                hidden = result.fieldInt("hidden") != 0;
                no_anonymous = result.fieldInt("no_anonymous") != 0;
                admin_only = result.fieldInt("admin_only") != 0;

                isDirty = true;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::readFields() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public bool Select(int _id)
        {
            try
            {
                DbCommand dbcom = dbconn.createCommand(SqlQueries.Sel_VG_By_ID());
                dbconn.addParameter(dbcom, "id", DbType.Int32, _id);
                DbResult dbr = dbconn.query(dbcom);
                if (dbr.eof())
                {
                    return false;
                }
                else
                {
                    ReadFields(dbr);
                    return true;
                }
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::select() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public int Insert()
        {
            try
            {
                DbCommand dbcom = dbconn.createCommand(SqlQueries.Ins_VG());
                dbconn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                dbconn.addParameter(dbcom, "name", DbType.String, name);
                dbconn.addParameter(dbcom, "password", DbType.String, password);
                dbconn.addParameter(dbcom, "role_id", DbType.Int32, role_id);
                dbconn.addParameter(dbcom, "created_by", DbType.Int32, created_by);
                dbconn.addParameter(dbcom, "date_created", DbType.String, DbTools.dateToString(date_created));
                // Booleans go out through DbTools.bool2s and are bound as Int32, matching the
                // nonzero test in ReadFields.
                dbconn.addParameter(dbcom, "moderated", DbType.Int32, DbTools.bool2s(moderated));
                dbconn.addParameter(dbcom, "hidden", DbType.Int32, DbTools.bool2s(hidden));
                dbconn.addParameter(dbcom, "no_anonymous", DbType.Int32, DbTools.bool2s(no_anonymous));
                dbconn.addParameter(dbcom, "admin_only", DbType.Int32, DbTools.bool2s(admin_only));
                dbconn.execute(dbcom);
                isDirty = true;

                dbcom = dbconn.createCommand(SqlQueries.Sel_VG_Last_Id_By_Channel_Name());
                dbconn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                dbconn.addParameter(dbcom, "name", DbType.String, name);
                return dbconn.queryValueInt(dbcom);
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::insert() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public void Update()
        {
            try
            {
                DbCommand dbcom = dbconn.createCommand(SqlQueries.Upd_VG());
                // The row to change is chosen by id; every other column is overwritten with this
                // object's current values.
                dbconn.addParameter(dbcom, "id", DbType.Int32, id);
                dbconn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                dbconn.addParameter(dbcom, "name", DbType.String, name);
                dbconn.addParameter(dbcom, "password", DbType.String, password);
                dbconn.addParameter(dbcom, "role_id", DbType.Int32, role_id);
                dbconn.addParameter(dbcom, "created_by", DbType.Int32, created_by);
                dbconn.addParameter(dbcom, "date_created", DbType.String, DbTools.dateToString(date_created));
                dbconn.addParameter(dbcom, "moderated", DbType.Int32, DbTools.bool2s(moderated));
                dbconn.addParameter(dbcom, "hidden", DbType.Int32, DbTools.bool2s(hidden));
                dbconn.addParameter(dbcom, "no_anonymous", DbType.Int32, DbTools.bool2s(no_anonymous));
                dbconn.addParameter(dbcom, "admin_only", DbType.Int32, DbTools.bool2s(admin_only));
                dbconn.execute(dbcom);
                isDirty = true;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::update() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public void Delete()
        {
            // Deletes only the group row by id.
            VoiceGroup.DeleteById(dbconn, this.id);
        }
        // ------------------------------------------------------------------------
        public static void DeleteById(DbConn conn, int id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VG_By_ID());
                conn.addParameter(dbcom, "id", DbType.Int32, id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::delete() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public static void DeleteForChannel(DbConn conn, int channel_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VG_For_Channel());
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::deleteForChannel() : " + e.Message);
            }
        }

        public static void DeleteForServer(DbConn conn, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VG_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::deleteForServer() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public bool Exists(int channel_id, string name)
        {
            return Exists(dbconn, channel_id, name);
        }
        // ------------------------------------------------------------------------
        public static bool Exists(DbConn conn, int channel_id, string name)
        {
            // A positive count for the name within the channel means it is taken.
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_Voicegroup_Exists());
                conn.addParameter(dbcom, "name", DbType.String, name);
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                int cnt = conn.queryValueInt(dbcom);
                return cnt > 0;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::exists() : " + e.Message);
            }
        }
		
		// ------------------------------------------------------------------------
        public static List<VoiceGroup> GetAll(DbConn conn)
        {
            // The list is created before the try, so rows are only returned when the whole read
            // succeeds; a failure throws rather than returning a partial list.
            List<VoiceGroup> vec = new List<VoiceGroup>();
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VG_All());
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup a = new VoiceGroup(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::getAll() : " + e.Message);
            }
            return vec;
        }

        public static List<VoiceGroup> GetAllForServer(DbConn conn, int server_id)
        {
            List<VoiceGroup> vec = new List<VoiceGroup>();
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VG_All_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup a = new VoiceGroup(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::getAllForServer() : " + e.Message);
            }
            return vec;
        }

        public static List<VoiceGroup> GetAllForChannel(DbConn conn, int channel_id)
        {
            List<VoiceGroup> vec = new List<VoiceGroup>();
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VG_All_For_Channel());
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup a = new VoiceGroup(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VoiceGroup::getAllForChannel() : " + e.Message);
            }
            return vec;
        }

        // ------------------------------------------------------------------------
        public override void SetAttribute(string name, string value)
        {
        }
        // ------------------------------------------------------------------------
        public override void WriteXml(XmlWriter writer)
        {


            writer.WriteElementString("id", this.id.ToString());
            writer.WriteElementString("channel_id", this.channel_id.ToString());
            writer.WriteElementString("name", this.name);
            // Unlike PackFields, this writes the password text itself into the XML.
            writer.WriteElementString("password", this.password);
            writer.WriteElementString("role_id", this.role_id.ToString());
            writer.WriteElementString("created_by", this.created_by.ToString());
            // calcDate2 formats the date for output and may differ from the DbTools string form
            // used in storage.
            writer.WriteElementString("date_created", this.calcDate2(this.date_created));
            // Flags are written with bool.ToString, giving True or False rather than the 1 or 0
            // stored in the database.
            writer.WriteElementString("moderated", this.moderated.ToString());
            writer.WriteElementString("hidden", this.hidden.ToString());
            writer.WriteElementString("no_anonymous", this.no_anonymous.ToString());
            writer.WriteElementString("admin_only", this.admin_only.ToString());

        }

    }

}
