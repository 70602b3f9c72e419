using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.API;

using Quaravel.Server.Library;

namespace Data.Access
{
    public sealed partial class VoiceGroupKeys : DbRecord
    {
        public VoiceGroupKeys(DbConn conn)
            : base("sv_voicegroupkeys", conn)
        {
            tq = "";
        }

        public VoiceGroupKeys(DbConn conn, int userId, int voiceGroupId)
            : base("sv_voicegroupkeys", conn)
        {
            tq = "";

            this.SelectByKey(userId, voiceGroupId);
        }

        public VoiceGroupKeys(DbConn conn, DbResult result)
            : base("sv_voicegroupkeys", conn)
        {
            tq = "";

            this.ReadFields(result);
        }


        public override void SaveFields()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(this.ke(this.to));
            builder.Append(this.ke(this.tp));
            builder.Append(this.kf(this.tq));


            this.kb = builder.ToString();

            this.kc = false; // all set to old

        }

        public override void ClearDirtyFlag()
        {
            this.kc = false; // all set to old

        }

        public void ReadFields(DbResult result)
        {
            try
            {
                this.to = result.fieldInt("user_id");
                this.tp = result.fieldInt("voicegroup_id");
                this.tq = result.fieldString("shortcuts");
                this.kc = true;
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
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
                System.Data.Common.DbCommand command = this.jz.createCommand(SqlQueries.avl());
                this.jz.addParameter(command, "user_id", DbType.Int32, this.to);
                this.jz.addParameter(command, "voicegroup_id", DbType.Int32, this.tp);
                this.jz.addParameter(command, "shortcuts", DbType.String, this.tq);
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
                System.Data.Common.DbCommand command = this.jz.createCommand(SqlQueries.avm());
                this.jz.addParameter(command, "user_id", DbType.Int32, this.to);
                this.jz.addParameter(command, "voicegroup_id", DbType.Int32, this.tp);
                this.jz.addParameter(command, "shortcuts", DbType.String, this.tq);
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

        public static void DeleteForVoiceGroup(DbConn conn, int voiceGroupId)
        {
            try
            {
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

        public static void DeleteAllForUser(DbConn conn, int userId)
        {
            try
            {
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

        public static void DeleteAllForUserServer(DbConn conn, int userId, int serverId)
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

        public static List<VoiceGroupKeys> GetAllForUser(DbConn conn, int serverId, int userId)
        {
            try
            {
                List<VoiceGroupKeys> list = new List<VoiceGroupKeys>();

                System.Data.Common.DbCommand command = conn.createCommand(SqlQueries.avj());
                conn.addParameter(command, "user_id", DbType.Int32, userId);
                conn.addParameter(command, "server_id", DbType.Int32, serverId);
                DbResult result = conn.query(command);

                while (!result.eof())
                {
                    VoiceGroupKeys keys = new VoiceGroupKeys(conn, result);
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

        public override void SetValues(string name, string value)
        {

        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("user_id", this.to.ToString());
            writer.WriteElementString("voicegroup_id", this.tp.ToString());


            writer.WriteElementString("shortcuts", this.tq);

        }

        #endregion


    }
}
