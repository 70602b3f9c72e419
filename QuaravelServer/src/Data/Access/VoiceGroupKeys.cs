/*
 * Maps one row of the sv_voicegroupkey table, keyed by user and voice group, onto tl, tm and tn
 * (the user_id, voicegroup_id and shortcuts columns). Instances are built empty, loaded by key, or
 * read from the current row of a query result. Insert and Update write the three fields back with
 * parameterized commands. Static methods check existence, delete by pair, by voice group, by user
 * or by user and server, and list a user's rows for one server. Every database method logs
 * failures through SvServer.aox and rethrows a plain Exception whose message names the operation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.API;

using Quaravel.Server.Library;

namespace ServerCore
{
    public sealed partial class Subscription : DbRecord
    {
        public int tl;
        public int tm;
        /// <summary>
        /// Every constructor sets this to an empty string before any load, so a fresh instance
        /// writes "" for shortcuts.
        /// </summary>
        public string tn;

        public Subscription(DbConn conn)
            : base("sv_voicegroupkey", conn)
        {
            tn = "";
        }

        public Subscription(DbConn conn, int userId, int voiceGroupId)
            : base("sv_voicegroupkey", conn)
        {
            tn = "";

            // The bool result is ignored. When no row matches, tl and tm stay 0 and tn stays
            // empty; they do not take the passed keys.
            this.SelectByKey(userId, voiceGroupId);
        }

        public Subscription(DbConn conn, DbResult result)
            : base("sv_voicegroupkey", conn)
        {
            tn = "";

            // Reads whatever row the result currently points at; advancing the result is left to
            // the caller, as bel does.
            this.ReadFields(result);
        }


        public override void BuildSql()
        {
            StringBuilder builder = new StringBuilder();

            // Joins ke of both ids and kf of tn into kb, in the column order user_id,
            // voicegroup_id, shortcuts.
            builder.Append(this.ke(this.tl));
            builder.Append(this.ke(this.tm));
            builder.Append(this.kf(this.tn));


            this.kb = builder.ToString();

            this.kc = false; // all set to old

        }

        public override void BuildXml()
        {
            this.kc = false; // all set to old

        }

        public void ReadFields(DbResult result)
        {
            try
            {
                // If a read fails, fields already read keep their new values and kc is not set to
                // true.
                this.tl = result.fieldInt("user_id");
                this.tm = result.fieldInt("voicegroup_id");
                this.tn = result.fieldString("shortcuts");
                this.kc = true;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                // The new exception carries only the message; the original is not attached as its
                // inner exception.
                throw new Exception("Data_VoiceGroupKeys::readFields() : " + ex.Message);
            }

        }

        public bool SelectByKey(int userId, int voiceGroupId)
        {
            try
            {
                System.Data.Common.DbCommand command = this.jz.createCommand(SqlQueries.avi());
                this.jz.addParameter(command, "user_id", DbType.Int32, userId);
                this.jz.addParameter(command, "voicegroup_id", DbType.Int32, voiceGroupId);
                DbResult result = this.jz.query(command);

                // With no matching row this returns false and leaves every field as it was.
                // Otherwise only the first row is read.
                if (result.eof())
                {
                    return false;
                }

                this.ReadFields(result);

                return true;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::select() : " + ex.Message);
            }
        }

        public static bool Exists(DbConn conn, int userId, int voiceGroupId)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avk());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.addParameter(command, "voicegroup_id", DbType.Int32, voiceGroupId);
                int count = conn.queryValueInt(command);

                // Any count above zero counts as present, so two matching rows also give true.
                return (count>0);
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::exists() : " + ex.Message);

            }
        }

        public void Insert()
        {
            try
            {
                // Writes the current field values. After success kc is true, the same state a load
                // leaves.
                System.Data.Common.DbCommand command = this.jz.createCommand(SqlQueries.avl());
                this.jz.addParameter(command, "user_id", DbType.Int32, this.tl);
                this.jz.addParameter(command, "voicegroup_id", DbType.Int32, this.tm);
                this.jz.addParameter(command, "shortcuts", DbType.String, this.tn);
                this.jz.execute(command);
                this.kc = true;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::insert() : " + ex.Message);

            }
        }

        public void Update()
        {
            try
            {
                // Binds the same three parameters as Insert; which row changes depends on the text
                // from SqlQueries.avm.
                System.Data.Common.DbCommand command = this.jz.createCommand(SqlQueries.avm());
                this.jz.addParameter(command, "user_id", DbType.Int32, this.tl);
                this.jz.addParameter(command, "voicegroup_id", DbType.Int32, this.tm);
                this.jz.addParameter(command, "shortcuts", DbType.String, this.tn);
                this.jz.execute(command);
                this.kc = true;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::update() : " + ex.Message);

            }
        }

        public static void Delete(DbConn conn, int userId, int voiceGroupId)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avn());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.addParameter(command, "voicegroup_id", DbType.Int32, voiceGroupId);
                conn.execute(command);
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::delete() : " + ex.Message);

            }
        }

        public static void tp(DbConn conn, int voiceGroupId)
        {
            try
            {
                // Binds only voicegroup_id, so rows are removed regardless of user.
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avo());
                conn.addParameter(command, "voicegroup_id", DbType.Int32, voiceGroupId);
                conn.execute(command);
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::delete() : " + ex.Message);
            }
        }

        public static void a(DbConn conn, int userId)
        {
            try
            {
                // Binds only user_id, so rows are removed regardless of voice group.
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avq());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.execute(command);
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::deleteAllForUser() : " + ex.Message);
            }
        }

        /// <summary>
        /// The argument order is user then server, the reverse of bel.
        /// </summary>
        public static void tq(DbConn conn, int userId, int serverId)
        {
            try
            {
                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avp());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.addParameter(command, "server_id", DbType.Int32, serverId);
                conn.execute(command);
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::deleteAllForUserServer() : " + ex.Message);
            }

        }

        /// <summary>
        /// Takes the server id before the user id. It builds one Subscription per row, each reading
        /// the current row and sharing conn, then advances. An empty result gives an empty list,
        /// not null.
        /// </summary>
        public static List<Subscription> bel(DbConn conn, int serverId, int userId)
        {
            try
            {
                List<Subscription> list = new List<Subscription>();

                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avj());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.addParameter(command, "server_id", DbType.Int32, serverId);
                DbResult result = conn.query(command);

                while (!result.eof())
                {
                    Subscription keys = new Subscription(conn, result);
                    list.Add(keys);

                    result.nextRow();
                }
                return list;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                throw new Exception("Data_VoiceGroupKeys::getAllForUser() : " + ex.Message);
            }
        }

        #region other stuff

        /// <summary>
        /// Ignores every name and value, so no field changes through this path.
        /// </summary>
        public override void SetValue(string name, string value)
        {

        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes the ids with ToString and tn unchanged, as elements in the order user_id,
            // voicegroup_id, shortcuts.
            writer.WriteElementString("user_id", this.tl.ToString());
            writer.WriteElementString("voicegroup_id", this.tm.ToString());


            writer.WriteElementString("shortcuts", this.tn);

        }

        #endregion


    }
}
