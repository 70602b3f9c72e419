namespace ServerCore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Xml;
    using System.Text;
    using Quaravel.Database;
    using Quaravel.Server.Library;

    /// <summary>Quaravel Data Classes</summary>
    /// <remarks>A Channel Ban</remarks>
    public sealed partial class ChannelBan : DbRecord
    {
        public int channel_id;
        public int user_id;
        public DateTime date;
        public int banned_by;
        public string reason;
        public DateTime endtime;

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        public ChannelBan(DbConn conn) : base("sv_channel_ban", conn)
        {
            // A new ban starts with no date or end time, shown as DateTime.MinValue, and an empty
            // reason, so that packing and XML output never see a null string.
            date = DateTime.MinValue;
            reason = "";
            endtime = DateTime.MinValue;
        }

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="rs">Result</param>
        public ChannelBan(DbConn conn, DbResult rs) : base("sv_channel_ban", conn)
        {
            date = DateTime.MinValue;
            reason = "";
            endtime = DateTime.MinValue;
            // The defaults above are overwritten by the current row of rs, and the cursor is not
            // advanced here, so the caller moves it on.
            LoadFields(rs);
        }

        /// <summary>Class Constructor</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        public ChannelBan(DbConn conn, int channel_id, int user_id) : base("sv_channel_ban", conn)
        {
            date = DateTime.MinValue;
            reason = "";
            endtime = DateTime.MinValue;
            // The row is read from the database at once, so this constructor fails with an
            // exception if the select or the field read throws.
            SelectByKey(channel_id, user_id);
        }

        /// <summary>Store the field values as a packed string</summary>
        public override void BuildSql()
        {
            StringBuilder sb = new StringBuilder();
            // The fields are appended in a fixed order with no separator added here, so whatever
            // reads the packed string must take them back in this same order.
            sb.Append(ke(channel_id));
            sb.Append(ke(user_id));
            sb.Append(kf(date));
            sb.Append(ke(banned_by));
            sb.Append(kf(reason));
            sb.Append(kf(endtime));
            kb = sb.ToString();
            // Packing clears the loaded flag, the same as ResetDirty does.
            kc = false;
        }

        /// <summary>Reset the state flag</summary>
        public override void BuildXml()
        {
            kc = false;
        }

        /// <summary>Read the data fields into class properties</summary>
        /// <param name="rs">Result</param>
        public void LoadFields(DbResult rs)
        {
            try
            {
                // Both dates are stored as strings and converted through DbTools, so they must
                // round-trip through dateToString and stringToDate.
                channel_id = rs.fieldInt("channel_id");
                user_id = rs.fieldInt("user_id");
                date = DbTools.stringToDate(rs.fieldString("date"));
                banned_by = rs.fieldInt("banned_by");
                reason		    = rs.fieldString("reason");
                endtime = DbTools.stringToDate(rs.fieldString("endtime"));
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                // The error is logged and then rethrown as a plain Exception carrying only the
                // message, so the original exception type and stack are lost to callers.
                throw new Exception("Data_Channel_Ban::readFields() : " + e.Message);
            }
        }

        /// <summary>Select a row from the database table</summary>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        public void SelectByKey(int channel_id, int user_id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.ChannelBanSelectByChannelAndUser());
                jz.addParameter(command, "channel_id", DbType.Int32, channel_id);
                jz.addParameter(command, "user_id", DbType.Int32, user_id);
                DbResult rs = jz.query(command);
                // LoadFields runs without an end-of-result check, unlike SelectById in FileRecord,
                // so a missing key shows up as whatever the field read does on an empty result.
                LoadFields(rs);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::select() : " + e.Message);
            }
        }

        /// <summary>Insert a new row into the database table</summary>
        public void Insert()
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.ChannelBanInsert());
                jz.addParameter(command, "channel_id", DbType.Int32, channel_id);
                jz.addParameter(command, "user_id", DbType.Int32, user_id);
                jz.addParameter(command, "date", DbType.String, DbTools.dateToString(date));
                jz.addParameter(command, "banned_by", DbType.Int32, banned_by);
                jz.addParameter(command, "reason", DbType.String, reason);
                jz.addParameter(command, "endtime", DbType.String, DbTools.dateToString(endtime));
                jz.execute(command);
                // The flag is set only after execute returns, so a failed insert leaves it
                // unchanged.
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::insert() : " + e.Message);
            }
        }

        /// <summary>Update the current row in the database table</summary>
        public void Update()
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.ChannelBanUpdate());
                // channel_id and user_id act as the row key, and banned_by is not passed, so an
                // update keeps the stored value of banned_by.
                jz.addParameter(command, "channel_id", DbType.Int32, this.channel_id);
                jz.addParameter(command, "user_id", DbType.Int32, this.user_id);
                jz.addParameter(command, "date", DbType.String, DbTools.dateToString(date));
                jz.addParameter(command, "reason", DbType.String, reason);
                jz.addParameter(command, "endtime", DbType.String, DbTools.dateToString(endtime));
                jz.execute(command);
                kc = true;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::update() : " + e.Message);
            }
        }

        /// <summary>Delete the current row from the database table</summary>
        public void deleteBan()
        {
            // The key comes from the fields currently held, so changing channel_id or user_id
            // first deletes a different row.
            DeleteByKey(channel_id, user_id);
        }

        /// <summary>Delete a row from the database table</summary>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        public void DeleteByKey(int channel_id, int user_id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.ChannelBanDeleteByChannelAndUser());
                jz.addParameter(command, "channel_id", DbType.Int32, channel_id);
                jz.addParameter(command, "user_id", DbType.Int32, user_id);
                jz.execute(command);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::delete() : " + e.Message);
            }
        }

        /// <summary>Check whether a ban exists</summary>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        /// <returns>True if the ban exists</returns>
        public bool Exists(int channel_id, int user_id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.ChannelBanCountByChannelAndUser());
                jz.addParameter(command, "channel_id", DbType.Int32, channel_id);
                jz.addParameter(command, "user_id", DbType.Int32, user_id);
                int count = jz.queryValueInt(command);
                // Any count above zero counts as a ban, so duplicate rows still give true.
                return (count > 0);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::exists() : " + e.Message);
            }
        }

        /// <summary>Delete all bans for a particular channel</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        public static void mr(DbConn conn, int channel_id)
        {
            try
            {
                DbCommand command = conn.createCommand(SqlQueries.ChannelBanDeleteByChannel());
                conn.addParameter(command, "channel_id", DbType.Int32, channel_id);
                conn.execute(command);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::deleteForChannel() : " + e.Message);
            }
        }

        /// <summary>Delete all bans for a particular user</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        public static void ms(DbConn conn, int user_id)
        {
            try
            {
                DbCommand command = conn.createCommand(SqlQueries.ChannelBanDeleteByUser());
                conn.addParameter(command, "user_id", DbType.Int32, user_id);
                conn.execute(command);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::deleteForUser() : " + e.Message);
            }
        }

        /// <summary>Delete all bans for a particular user on a particular server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="user_id">Unique ID of user that is banned</param>
        /// <param name="server_id">Unique ID of server that the ban is for</param>
        public static void mp(DbConn conn, int user_id, int server_id)
        {
            try
            {
                // The statement gets the user and the server, and the channel side of the match is
                // left to the SQL.
                DbCommand command = conn.createCommand(SqlQueries.ChannelBanDeleteByUserAndServer());
                conn.addParameter(command, "user_id", DbType.Int32, user_id);
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                conn.execute(command);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::deleteForUserServer() : " + e.Message);
            }
        }

        /// <summary>Select all bans for a particular channel</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="channel_id">Unique ID of channel that has ban</param>
        public static List<ChannelBan> get(DbConn conn, int channel_id)
        {
            List<ChannelBan> grp = new List<ChannelBan>();
            try
            {
                DbCommand command = conn.createCommand(SqlQueries.ChannelBanSelectByChannelOrdered());
                conn.addParameter(command, "channel_id", DbType.Int32, channel_id);
                DbResult rs = conn.query(command);
                // Each row becomes its own record that shares conn, and an empty result gives an
                // empty list, never null.
                while (!rs.eof())
                {
                    ChannelBan ban = new ChannelBan(conn, rs);
                    grp.Add(ban);
                    rs.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_Channel_Ban::getAllForChannel() : " + e.Message);
            }
            return grp;
        }

        /// <summary>Select all current bans on a server</summary>
        /// <param name="conn">Database Connection</param>
        /// <param name="server_id">Unique ID of server</param>
        public static List<ChannelBan> getRestricted(DbConn conn, int server_id)
        {
            List<ChannelBan> grp = new List<ChannelBan>();
            try
            {
                // The current local time is formatted the same way as stored end times, so the
                // query can compare it with them as a string.
                String dt = DbTools.dateToString(DateTime.Now);
                DbCommand command = conn.createCommand(SqlQueries.ChannelBanSelectExpiredByServer());
                conn.addParameter(command, "server_id", DbType.Int32, server_id);
                conn.addParameter(command, "endtime", DbType.String, dt);
                DbResult rs = conn.query(command);
                while (!rs.eof())
                {
                    ChannelBan ban = new ChannelBan(conn, rs);
                    grp.Add(ban);
                    rs.nextRow();
                }
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                // This message names getAllForChannel, so logs from this method look like they
                // came from that one.
                throw new Exception("Data_Channel_Ban::getAllForChannel() : " + e.Message);
            }
            return grp;
        }

        /// <summary>Select all bans</summary>
        /// <param name="conn">Database Connection</param>
        public static List<ChannelBan> GetAll (DbConn conn)
        {
            List<ChannelBan> grp = new List<ChannelBan> ();
            try
            {
                DbCommand command = conn.createCommand (SqlQueries.ChannelBanSelectAllOrdered ());
                DbResult rs = conn.query (command);
                while (!rs.eof ())
                {
                    ChannelBan ban = new ChannelBan (conn, rs);
                    grp.Add (ban);
                    rs.nextRow ();
                }
            }
            catch (Exception e)
            {
                SvServer.aox (e);
                throw new Exception ("Data_Channel_Ban::getAll() : " + e.Message);
            }
            return grp;
        }
        /// <summary>Read data member variable values from a string</summary>
        /// <param name="name">Name of variable</param>
        /// <param name="value">Value of variable</param>
        public override void SetValue(string name, string value)
        {
            // Names not listed here are ignored without error, and the names match the element
            // names that WriteXml writes.
            switch (name)
            {
                case "channel_id":
                    channel_id = bdi(value); break;
                case "user_id":
                    user_id = bdi(value); break;
                case "date":
                    date = ke(value); break;
                case "banned_by":
                    banned_by = bdi(value); break;
                case "reason":
                    reason = value; break;
                case "endtime":
                    endtime = ke(value); break;
            }
        }

        /// <summary>Write data member variable values to an XML stream</summary>
        /// <param name="writer">XML Stream</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The element names match the SetField cases, so XML written here reads back into the
            // same fields.
            writer.WriteElementString("channel_id", channel_id.ToString());
            writer.WriteElementString("user_id", user_id.ToString());
            writer.WriteElementString("date", ke(date));
            writer.WriteElementString("banned_by", banned_by.ToString());
            writer.WriteElementString("reason", reason);
            writer.WriteElementString("endtime", ke(endtime));
        }
    }
}
