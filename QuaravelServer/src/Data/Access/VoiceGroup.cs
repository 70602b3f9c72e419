/*
 * Maps one row of sv_voicegroup onto a record holding an id, a channel id, a name, a password, a
 * role id, the creator, a creation date and four yes/no flags, and runs the queries that read and
 * write those rows. An instance is loaded by Select, or from a row a list helper has already
 * positioned, and both paths go through ReadFields. ReadFields turns the four stored flag integers
 * into bools and the stored date string into a DateTime. Insert and Update convert these back with
 * DbTools before binding, and Insert reports the new id through a follow-up lookup. Static helpers
 * delete, count and list rows by id, channel or server, sending failures to SvServer.aox before
 * rethrowing them with a method tag.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace ServerCore
{
    public sealed class VoiceGroup2 : DbRecord
    {

        // ------------------------------------------------------------------------
        public VoiceGroup2(DbConn conn)
            : base("sv_voicegroup", conn)
        {
            // Empty strings and the default DateTime give a record that is never loaded defined
            // values.
            sx = "";
            sy = "";
            date_created = new DateTime();
        }
        public VoiceGroup2(DbConn conn, int id) : base("sv_voicegroup", conn)
        {
            sx = "";
            sy = "";
            date_created = new DateTime();
            // Select's false result for a missing id is dropped here, so the defaults above stay
            // in place with sv at 0.
            Select(id);
        }
        // ------------------------------------------------------------------------
        public VoiceGroup2(DbConn conn, DbResult result)
            : base("sv_voicegroup", conn)
        {
            sx = "";
            sy = "";
            date_created = new DateTime();
            ReadFields(result);
        }
        // ------------------------------------------------------------------------
        public override void BuildSql()
        {
            StringBuilder s = new StringBuilder();
            // Appends the fields in column order, the same order ReadFields reads them.
            s.Append(ke(sv));
            s.Append(ke(sw));
            s.Append(kf(sx));
            // Only whether sy is non-empty enters kb, not its text, so two groups differing only
            // in password text give the same string, and an empty password gives false.
            s.Append(ke(sy.Length > 0));
            s.Append(ke(sz));
            s.Append(ke(created_by));
            s.Append(kf(date_created));
            s.Append(ke(moderated));
            s.Append(ke(hidden));
            s.Append(ke(no_anonymous));
            s.Append(ke(admin_only));

            kb = s.ToString();
            kc = false;
        }
        // ------------------------------------------------------------------------
        public override void BuildXml()
        {
            kc = false;
        }
        // ------------------------------------------------------------------------
        #region data
        public int sv;
        /// <summary>
        /// sv holds the id column, sw channel_id, sx name, sy password and sz role_id, as
        /// ReadFields assigns them.
        /// </summary>
        public int sw;
        public string sx;
        public string sy;
        public int sz;
        public int created_by;
        /// <summary>
        /// Held as a DateTime in memory but stored as text: ReadFields parses it with
        /// DbTools.stringToDate, and Insert and Update write it with DbTools.dateToString.
        /// </summary>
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
                sv = result.fieldInt("id");
                sw = result.fieldInt("channel_id");
                sx = result.fieldString("name");
                sy = result.fieldString("password");
                sz = result.fieldInt("role_id");
                created_by = result.fieldInt("created_by");
                date_created = DbTools.stringToDate(result.fieldString("date_created"));
                // Each flag is true for any nonzero stored value, so 1 and 2 both read as true and
                // only 0 reads false.
                moderated = result.fieldInt("moderated") != 0;
                hidden = result.fieldInt("hidden") != 0;
                no_anonymous = result.fieldInt("no_anonymous") != 0;
                admin_only = result.fieldInt("admin_only") != 0;

                // kc is set only after every column has been read; a failure part-way leaves
                // earlier fields changed and kc as it was.
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::readFields() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public bool Select(int _id)
        {
            try
            {
                DbCommand dbcom = jz.createCommand(SqlQueries.VoiceGroupSelectById());
                jz.addParameter(dbcom, "id", DbType.Int32, _id);
                DbResult dbr = jz.query(dbcom);
                if (dbr.eof())
                {
                    return false;
                }
                else
                {
                    // Only the first row is read; when no row matches, false is returned and the
                    // fields keep their prior values.
                    ReadFields(dbr);
                    return true;
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::select() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public int Insert()
        {
            try
            {
                DbCommand dbcom = jz.createCommand(SqlQueries.VoiceGroupInsert());
                // sv is not among the bound values, and this method does not change it.
                jz.addParameter(dbcom, "channel_id", DbType.Int32, sw);
                jz.addParameter(dbcom, "name", DbType.String, sx);
                jz.addParameter(dbcom, "password", DbType.String, sy);
                jz.addParameter(dbcom, "role_id", DbType.Int32, sz);
                jz.addParameter(dbcom, "created_by", DbType.Int32, created_by);
                jz.addParameter(dbcom, "date_created", DbType.String, DbTools.dateToString(date_created));
                jz.addParameter(dbcom, "moderated", DbType.Int32, DbTools.bool2s(moderated));
                jz.addParameter(dbcom, "hidden", DbType.Int32, DbTools.bool2s(hidden));
                jz.addParameter(dbcom, "no_anonymous", DbType.Int32, DbTools.bool2s(no_anonymous));
                jz.addParameter(dbcom, "admin_only", DbType.Int32, DbTools.bool2s(admin_only));
                jz.execute(dbcom);
                kc = true;

                // The new id is looked up by channel_id and name and returned, not written to sv;
                // if several groups in a channel share the name, which id is returned is up to the
                // query.
                dbcom = jz.createCommand(SqlQueries.VoiceGroupSelectIdByNameAndChannel());
                jz.addParameter(dbcom, "channel_id", DbType.Int32, sw);
                jz.addParameter(dbcom, "name", DbType.String, sx);
                return jz.queryValueInt(dbcom);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::insert() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public void Update()
        {
            try
            {
                DbCommand dbcom = jz.createCommand(SqlQueries.VoiceGroupUpdate());
                // Every column, including created_by and date_created, is rewritten from the
                // instance and keyed by sv, so a record with sv at 0 targets id 0.
                jz.addParameter(dbcom, "id", DbType.Int32, sv);
                jz.addParameter(dbcom, "channel_id", DbType.Int32, sw);
                jz.addParameter(dbcom, "name", DbType.String, sx);
                jz.addParameter(dbcom, "password", DbType.String, sy);
                jz.addParameter(dbcom, "role_id", DbType.Int32, sz);
                jz.addParameter(dbcom, "created_by", DbType.Int32, created_by);
                jz.addParameter(dbcom, "date_created", DbType.String, DbTools.dateToString(date_created));
                jz.addParameter(dbcom, "moderated", DbType.Int32, DbTools.bool2s(moderated));
                jz.addParameter(dbcom, "hidden", DbType.Int32, DbTools.bool2s(hidden));
                jz.addParameter(dbcom, "no_anonymous", DbType.Int32, DbTools.bool2s(no_anonymous));
                jz.addParameter(dbcom, "admin_only", DbType.Int32, DbTools.bool2s(admin_only));
                jz.execute(dbcom);
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::update() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public void Delete()
        {
            // Deletes the row named by sv through the static helper; the instance keeps its field
            // values afterwards.
            VoiceGroup2.Delete(jz, this.sv);
        }
        // ------------------------------------------------------------------------
        public static void Delete(DbConn conn, int id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupDeleteById());
                conn.addParameter(dbcom, "id", DbType.Int32, id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::delete() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public static void DeleteForChannel(DbConn conn, int channel_id)
        {
            try
            {
                // Removes every voice group in one channel with a single command.
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupDeleteByChannel());
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::deleteForChannel() : " + e.Message);
            }
        }

        /// <summary>
        /// tg removes every voice group of one server, keyed by server_id rather than by channel.
        /// </summary>
        public static void tg(DbConn conn, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupDeleteByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::deleteForServer() : " + e.Message);
            }
        }
        // ------------------------------------------------------------------------
        public bool Exists(int channel_id, string name)
        {
            // Forwards to the static check with this record's connection; the instance's own sx
            // and sw are not used unless they are passed in.
            return Exists(jz, channel_id, name);
        }
        // ------------------------------------------------------------------------
        public static bool Exists(DbConn conn, int channel_id, string name)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupCountByNameAndChannel());
                conn.addParameter(dbcom, "name", DbType.String, name);
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                int cnt = conn.queryValueInt(dbcom);
                // True when at least one group in the channel has this name; for example, channel
                // 4 holding a group called Staff gives true for (4, "Staff") and false for (5,
                // "Staff").
                return cnt > 0;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::exists() : " + e.Message);
            }
        }
		
		// ------------------------------------------------------------------------
        public static List<VoiceGroup2> GetAll(DbConn conn)
        {
            // The list is created before the try and returned after it; the catch always rethrows,
            // so the return runs only when every row was read.
            List<VoiceGroup2> vec = new List<VoiceGroup2>();
            try
            {
                // This query takes no parameters, so every voice group is loaded, in the order the
                // query defines.
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupSelectAllOrdered());
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup2 a = new VoiceGroup2(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::getAll() : " + e.Message);
            }
            return vec;
        }

        /// <summary>
        /// bek lists the voice groups of one server, each built from its row through the row
        /// constructor; when nothing matches, the list is empty.
        /// </summary>
        public static List<VoiceGroup2> bek(DbConn conn, int server_id)
        {
            List<VoiceGroup2> vec = new List<VoiceGroup2>();
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupSelectByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup2 a = new VoiceGroup2(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::getAllForServer() : " + e.Message);
            }
            return vec;
        }

        /// <summary>
        /// Lists a channel's groups the same way, one VoiceGroup2 per row, advancing with nextRow
        /// after each one is added.
        /// </summary>
        public static List<VoiceGroup2> GetAllForChannel(DbConn conn, int channel_id)
        {
            List<VoiceGroup2> vec = new List<VoiceGroup2>();
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VoiceGroupSelectByChannel());
                conn.addParameter(dbcom, "channel_id", DbType.Int32, channel_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VoiceGroup2 a = new VoiceGroup2(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VoiceGroup::getAllForChannel() : " + e.Message);
            }
            return vec;
        }

        // ------------------------------------------------------------------------
        public override void SetValue(string name, string value)
        {
        }
        // ------------------------------------------------------------------------
        public override void WriteXml(XmlWriter writer)
        {


            // Fields are written under their column names, so the XML element names match the
            // names ReadFields reads.
            writer.WriteElementString("id", this.sv.ToString());
            writer.WriteElementString("channel_id", this.sw.ToString());
            writer.WriteElementString("name", this.sx);
            writer.WriteElementString("password", this.sy);
            writer.WriteElementString("role_id", this.sz.ToString());
            writer.WriteElementString("created_by", this.created_by.ToString());
            // ke formats the date for output and may differ from the DbTools string form
            // used in storage.
            writer.WriteElementString("date_created", this.ke(this.date_created));
            // Flags are written with bool.ToString, giving True or False rather than the stored
            // integers.
            writer.WriteElementString("moderated", this.moderated.ToString());
            writer.WriteElementString("hidden", this.hidden.ToString());
            writer.WriteElementString("no_anonymous", this.no_anonymous.ToString());
            writer.WriteElementString("admin_only", this.admin_only.ToString());

        }

    }

}
