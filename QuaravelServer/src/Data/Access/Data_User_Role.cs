/*
 * Reads and changes rows of the sv_user_role table, where an insert links a user id, a role id and
 * a channel id. The static helpers run parameterised commands on the caller's DbConn. Two lookups
 * return Role objects with the row's channel_id copied into os, one returns user ids, one returns
 * D records with ChannelId filled in, and one counts assignments; the rest insert or delete rows
 * at different scopes. Each helper passes exceptions to SvServer.aox and throws a new Exception
 * tagged with the operation name. Instances carry only UserId and RoleId, which WriteXml outputs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using Quaravel.Database;
using Quaravel.Server.Library;
using Quaravel.Tools;

namespace ServerCore {
    // TABLE CLASS
    public sealed class RoleAssignmentStore : DbRecord {
        // CONSTRUCTORS
        public RoleAssignmentStore(DbConn conn) : base("sv_user_role", conn) { }
        public RoleAssignmentStore(DbConn conn, DbResult result) : base("sv_user_role", conn) {
            this.ReadFields(result);
        }
        // FIELDS
        public int UserId;
        public int RoleId;

        public void ReadFields(DbResult result) {
        }

        override public void BuildXml() {
            UserRoleSerializer.ClearKeyState(this);
        }

        public override void BuildSql() {
            UserRoleSerializer.ClearFullState(this);
        }

        /// <summary>
        /// Builds one Role per row through its result constructor, then sets os from the same row's
        /// channel_id. Every returned row becomes its own entry, and an empty result gives an empty
        /// list.
        /// </summary>
        public static List<Role> rt(DbConn conn, int userId, int serverId) {
            try {
                List<Role> l = new List<Role>();
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleSelectByServerAndUser());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    Role r = new Role(conn, rs);
                    r.os = rs.fieldInt("channel_id");
                    l.Add(r);
                    rs.nextRow();
                }
                return l;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::getRolesForUserServer() : " + ex.Message);
            }
        }
        /// <summary>
        /// Same row handling as the lookup rt, without the server parameter. It shares its name
        /// with the void ru that deletes by user, role and channel.
        /// </summary>
        public static List<Role> ru(DbConn conn, int userId) {
            try {
                List<Role> l = new List<Role>();
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleSelectByUser());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    Role r = new Role(conn, rs);
                    r.os = rs.fieldInt("channel_id");
                    l.Add(r);
                    rs.nextRow();
                }
                return l;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::getRolesForUser() : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns only the user_id column of each row, in the order the query yields them, and
        /// does not remove repeated ids.
        /// </summary>
        public static List<int> GetUserIds(DbConn conn, int roleId, int serverId) {
            try {
                List<int> l = new List<int>();

                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleSelectByRoleAndServer());
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);
                DbResult rs = conn.query(cmd);

                while (!rs.eof()) {
                    l.Add(rs.fieldInt("user_id"));
                    rs.nextRow();
                }
                return l;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::getUsersForRoleServer() : " + ex.Message);
            }
        }

        /// <summary>
        /// Each row becomes a D through ReadFields and then takes ChannelId from channel_id.
        /// Because D.GetKey appends ChannelId, two rows for the same user with different channels
        /// give D objects with different keys.
        /// </summary>
        public static List<D> GetUsersForRoleServerWithChannels(DbConn conn, int roleId, int serverId) {
            try {
                List<D> l = new List<D>();

                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectByRoleAndServer());
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);
                DbResult rs = conn.query(cmd);

                while (!rs.eof()) {
                    D u = new D(conn, rs);
                    u.ChannelId = rs.fieldInt("channel_id");
                    l.Add(u);
                    rs.nextRow();
                }
                return l;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::getUsersForRoleServerWithChannels() : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the count for this user and role is above zero. No channel parameter
        /// is passed to the count.
        /// </summary>
        public static bool rv(DbConn conn, int userId, int roleId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleCountByUserAndRole());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::hasUserRole() : " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes by role id alone, with no user, server or channel parameter.
        /// </summary>
        public static void rw(DbConn conn, int roleId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleDeleteByRole());
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::deleteForRole() : " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes by user id alone; beb narrows the same delete to a single server.
        /// </summary>
        public static void rx(DbConn conn, int userId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleDeleteByUser());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::deleteForUser() : " + ex.Message);
            }
        }

        public static void beb(DbConn conn, int userId, int serv) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleDeleteByUserAndServer());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::deleteForUserServer() : " + ex.Message);
            }
        }

        /// <summary>
        /// Insert overload of rt, told apart from the lookup by its fourth int. It does not call rv
        /// first, so a caller that wants to avoid repeated rows checks before calling.
        /// </summary>
        public static void rt(DbConn conn, int userId, int roleId, int channelId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleInsert());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.addParameter(cmd, "channel_id", DbType.Int32, channelId);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::insert() : " + ex.Message);
            }
        }

        /// <summary>
        /// Removes assignments matching all three ids. This is the only delete here that takes a
        /// channel id.
        /// </summary>
        public static void ru(DbConn conn, int userId, int roleId, int channelId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleDeleteByUserRoleAndChannel());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.addParameter(cmd, "channel_id", DbType.Int32, channelId);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::deleteForChannel() : " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes by user and role without a channel parameter, unlike ru, which also matches on
        /// channel.
        /// </summary>
        public static void DeleteUserRole(DbConn conn, int userId, int roleId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserRoleDeleteByUserAndRole());
                conn.addParameter(cmd, "user_id", DbType.Int32, userId);
                conn.addParameter(cmd, "role_id", DbType.Int32, roleId);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User_Role::delete() : " + ex.Message);
            }
        }
        public override void SetValue(string name, string value) {
            UserRoleSerializer.ApplyNameValue(this, name, value);
        }

        public override void WriteXml(XmlWriter writer) {
            UserRoleSerializer.WriteXmlElements(this, writer);
        }

        internal class UserRoleSerializer {
            internal static void ClearKeyState(object record) {
            }
            internal static void ClearFullState(object record) {
            }
            internal static void ApplyNameValue(object record, string name, string value) {
            }
            internal static void WriteXmlElements(object record, XmlWriter writer) {
                // Writes both instance ids as text under user_id and role_id, the same names used
                // for the table's parameters.
                writer.WriteElementString("user_id", ((RoleAssignmentStore)record).UserId.ToString());
                writer.WriteElementString("role_id", ((RoleAssignmentStore)record).RoleId.ToString());
            }
        }
    }
}
