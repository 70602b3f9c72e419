using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using Quaravel.Database;
using Quaravel.Server.Library;
using Quaravel.Tools;

namespace Data.Access {
    // TABLE CLASS
    public sealed class UserAccount : DbRecord {
        // CONSTRUCTORS
        public UserAccount(DbConn conn) : base("sv_user", conn) { }

        public UserAccount(DbConn conn, int id) : base("sv_user", conn) { 
            this.SelectById(id);
        }

        public UserAccount(DbConn conn, DbResult result) : base("sv_user", conn) {
            this.ReadFields(result);
        }
        // FIELDS
        public int Id;
        public string Name = "";
        public string Password = "";
        public DateTime DateCreated;
        public DateTime DateLastOnline;
        public bool IsAdmin;
        public bool IsAnonymous;
        public string Nickname = "";
        public string IpAddress = "";
        public int ServerId;
        public bool ExtAuth;
        public bool Active = true;
        public bool Expires;
        public DateTime DateExpires;
        public string ExtSource = "";
        public string Email = "";
        public string Info = "";
        public int SessionId;
        public int Status;
        public string StatusText = "";
        public string ClientVersion = "";
        public bool IsMuted;
        public int ChannelId;

        public override void RebuildKeyState() {
            UserAccountSerializer.WriteKeyState(this);
        }

        override public void RebuildFullState() {
            UserAccountSerializer.WriteFullState(this);
        }

        public string GetKey() {
            if (IsDirty) {
                this.RebuildKeyState();
                this.RebuildFullState();
            }
            return KeyState + this.Encode(ChannelId);
        }
        // METHODS

        public void ReadFields(DbResult result) {
            try {
                this.Id = result.fieldInt("id");
                this.Name = result.fieldString("name");
                this.Password = result.fieldString("password");
                this.DateCreated = DbTools.stringToDate(result.fieldString("date_created"));
                this.DateLastOnline = DbTools.stringToDate(result.fieldString("date_last_online"));
                this.IsAdmin = result.fieldInt("is_admin") == 0 ? false : true;
                this.IsAnonymous = result.fieldInt("is_anonymous") == 0 ? false : true;
                this.Nickname = result.fieldString("nickname");
                this.IpAddress = result.fieldString("ip_address");
                this.ServerId = result.fieldInt("server_id");
                this.Active = result.fieldBool("active");
                this.Expires = result.fieldBool("expires");
                this.DateExpires = DbTools.stringToDate(result.fieldString("date_expires"));
                this.ExtAuth = result.fieldBool("extauth");
                this.ExtSource = result.fieldString("extsource");
                this.Email = result.fieldString("email");
                this.Info = result.fieldString("info");
                IsDirty = true;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::readFields() : " + ex.Message);
            }
        }

        public bool SelectById(int id) {
            try {
                DbCommand cmd = this.Connection.createCommand(SqlQueries.UserSelect());
                this.Connection.addParameter(cmd, "id", DbType.Int32, id);

                DbResult rs = this.Connection.query(cmd);
                if (rs.eof()) {
                    return false;
                }
                this.ReadFields(rs);
                return true;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::select() : " + ex.Message);
            }
        }

        public bool SelectByNameAndServer(string name, int serverId) {
            try {
                DbCommand cmd = this.Connection.createCommand(SqlQueries.UserSelectByNameAndServer());
                this.Connection.addParameter(cmd, "name", DbType.String, name);
                this.Connection.addParameter(cmd, "server_id", DbType.Int32, serverId);

                DbResult rs = this.Connection.query(cmd);
                if (rs.eof()) {
                    return false;
                }
                this.ReadFields(rs);
                return true;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::selectByNameAndServer() : " + ex.Message);
            }
        }

        public int Insert() {
            try {
                DbCommand cmd = this.Connection.createCommand(SqlQueries.UserInsert());
                this.Connection.addParameter(cmd, "name", DbType.String, this.Name);
                this.Connection.addParameter(cmd, "password", DbType.String, this.Password);
                this.Connection.addParameter(cmd, "date_created", DbType.String, DbTools.dateToString(this.DateCreated));
                this.Connection.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(this.DateLastOnline));
                this.Connection.addParameter(cmd, "is_admin", DbType.String, DbTools.bool2s(this.IsAdmin));
                this.Connection.addParameter(cmd, "is_anonymous", DbType.String, DbTools.bool2s(this.IsAnonymous));
                this.Connection.addParameter(cmd, "nickname", DbType.String, this.Nickname);
                this.Connection.addParameter(cmd, "ip_address", DbType.String, this.IpAddress);
                this.Connection.addParameter(cmd, "server_id", DbType.Int32, this.ServerId);
                this.Connection.addParameter(cmd, "active", DbType.String, DbTools.bool2s(this.Active));
                this.Connection.addParameter(cmd, "expires", DbType.String, DbTools.bool2s(this.Expires));
                this.Connection.addParameter(cmd, "date_expires", DbType.String, DbTools.dateToString(this.DateExpires));
                this.Connection.addParameter(cmd, "extauth", DbType.String, DbTools.bool2s(this.ExtAuth));
                this.Connection.addParameter(cmd, "extsource", DbType.String, this.ExtSource);
                this.Connection.addParameter(cmd, "email", DbType.String, this.Email);
                this.Connection.addParameter(cmd, "info", DbType.String, this.Info);
                this.Connection.execute(cmd);
                IsDirty = true;
                cmd = this.Connection.createCommand(SqlQueries.UserGetIdByName());
                this.Connection.addParameter(cmd, "name", DbType.String, this.Name);
                return this.Connection.queryValueInt(cmd);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::insert() : " + ex.Message);
            }
        }

        public void Update() {
            try {
                DbCommand cmd = this.Connection.createCommand(SqlQueries.UserUpdate());
                this.Connection.addParameter(cmd, "name", DbType.String, this.Name);
                this.Connection.addParameter(cmd, "password", DbType.String, this.Password);
                this.Connection.addParameter(cmd, "date_created", DbType.String, DbTools.dateToString(this.DateCreated));
                this.Connection.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(this.DateLastOnline));
                this.Connection.addParameter(cmd, "is_admin", DbType.String, DbTools.bool2s(this.IsAdmin));
                this.Connection.addParameter(cmd, "is_anonymous", DbType.String, DbTools.bool2s(this.IsAnonymous));
                this.Connection.addParameter(cmd, "nickname", DbType.String, this.Nickname);
                this.Connection.addParameter(cmd, "ip_address", DbType.String, this.IpAddress);
                this.Connection.addParameter(cmd, "server_id", DbType.Int32, this.ServerId);
                this.Connection.addParameter(cmd, "active", DbType.String, DbTools.bool2s(this.Active));
                this.Connection.addParameter(cmd, "expires", DbType.String, DbTools.bool2s(this.Expires));
                this.Connection.addParameter(cmd, "date_expires", DbType.String, DbTools.dateToString(this.DateExpires));
                this.Connection.addParameter(cmd, "extauth", DbType.String, DbTools.bool2s(this.ExtAuth));
                this.Connection.addParameter(cmd, "extsource", DbType.String, this.ExtSource);
                this.Connection.addParameter(cmd, "email", DbType.String, this.Email);
                this.Connection.addParameter(cmd, "info", DbType.String, this.Info);
                this.Connection.addParameter(cmd, "id", DbType.Int32, this.Id);
                this.Connection.execute(cmd);
                IsDirty = true;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::update() : " + ex.Message);
            }
        }

        public void DeleteById(int id) {
            try {
                DbCommand cmd = this.Connection.createCommand(SqlQueries.UserDelete());
                this.Connection.addParameter(cmd, "id", DbType.Int32, id);
                this.Connection.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::delete() : " + ex.Message);
            }
        }

        public static void DeleteOldAnonymous(DbConn conn, int days) {
            try {
                DateTime d = DateTime.Now.AddDays(-days);
                String s2 = DbTools.dateToString(d);
                List<UserAccount> ul = GetAllByDateCreated(conn, s2);
                foreach (UserAccount u in ul) {
                    try {
                        List<VChannel> fl = VChannel.GetAllForUser(conn, u.Id);
                        foreach (VChannel vc in fl) {
                            VChannelMember.DeleteAllForVChannel(conn, vc.Id);
                        }
                        VChannel.DeleteForUser(conn, u.Id);
                        VoiceGroupKeys.DeleteAllForUser(conn, u.Id);
                    } catch {
                        SvServer.LogError(null);
                    }
                }
                DbCommand cmd = conn.createCommand(SqlQueries.UserDeleteOldAnonymous());
                conn.addParameter(cmd, "date_created", DbType.String, s2);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::deleteOldAnonymous() : " + ex.Message);
            }
        }

        public static bool ExistsByName(DbConn conn, string name, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserExistsByName());
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::exists() : " + ex.Message);
            }
        }

        public static bool ExistsOnServerById(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserExistsById());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::exists() : " + ex.Message);
            }
        }

        public static bool ExistsRegistered(DbConn conn, int id) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserExistsRegistered());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::existsRegged() : " + ex.Message);
            }
        }

        public static bool ExistsOnServer(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserExistsOnServer());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::existsOnServer() : " + ex.Message);
            }
        }

        public static bool ExistsRegisteredOnServer(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserExistsRegisteredOnServer());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::existsReggedOnServer() : " + ex.Message);
            }
        }

        public static bool IsSingleServerAccount(DbConn conn, int id, int expected) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserServerCount());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i == expected);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::isSingleServerAcount() : " + ex.Message);
            }
        }

        public static bool IsSuperAdmin(DbConn conn, int id) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserIsSuperAdmin());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::isSuperAdmin() : " + ex.Message);
            }
        }

        public static bool CheckNameConflict(DbConn conn, string name, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCheckNameConflict());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::checkNameConflict() : " + ex.Message);
            }
        }

        public static int Login(DbConn conn, string name, string password, string n, string ip, int s) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserLogin());
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, s);
                conn.addParameter(cmd, "now", DbType.String, DbTools.dateToString(DateTime.Now));

                DbResult rs = conn.query(cmd);
                Int32 i = 0;
                if (rs.eof()) {
                    return -1;
                }
                String realHash = rs.fieldString("password");
                password = Crypt.md5(password);
                if (realHash.CompareTo(password) != 0) {
                    return -1;
                }
                i = rs.fieldInt("id");

                cmd = conn.createCommand(SqlQueries.UserUpdateLogin());
                conn.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(DateTime.Now));
                conn.addParameter(cmd, "ip_address", DbType.String, ip);
                conn.addParameter(cmd, "nickname", DbType.String, n);
                conn.addParameter(cmd, "id", DbType.Int32, i);
                conn.execute(cmd);

                return i;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::login() : " + ex.Message);
            }
        }

        public static int LoginWithHash(DbConn conn, string name, string hash, string salt, out string expected) {
            try {
                expected = "";
                DbCommand cmd = conn.createCommand(SqlQueries.UserLoginHash());
                conn.addParameter(cmd, "name", DbType.String, name);

                DbResult rs = conn.query(cmd);
                Int32 i = 0;
                if (rs.eof()) {
                    return -1;
                }

                String sp = rs.fieldString("password");
                String realHash = Crypt.md5(sp + salt);
                if (realHash.CompareTo(hash) != 0) {
                    expected = realHash;
                    return -1;
                }
                i = rs.fieldInt("id");
                return i;
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::loginHif() : " + ex.Message);
            }
        }

        public static int CreateAnonymous(DbConn conn, string ip, string n, int ss) {
            UserAccount u = new UserAccount(conn);
            u.IpAddress = ip;
            u.DateCreated = System.DateTime.Now;
            u.DateLastOnline = System.DateTime.Now;
            u.Name = "anonymous";
            u.IsAnonymous = true;
            u.Nickname = n;
            u.ServerId = ss;
            u.Id = u.Insert();
            return u.Id;
        }

        public static void ClearAll(DbConn conn) {
            DbCommand cmd = conn.createCommand(SqlQueries.UserClearAll());
            conn.execute(cmd);
        }

        public static List<UserAccount> GetAll(DbConn conn) {
            List<UserAccount> l = new List<UserAccount>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserGetAll());
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    UserAccount u = new UserAccount(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::getAll() : " + ex.Message);
            }
            return l;
        }

        public static List<UserAccount> GetAllByDateCreated(DbConn conn, string ds) {
            List<UserAccount> l = new List<UserAccount>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserGetAllByDateCreated());
                conn.addParameter(cmd, "date_created", DbType.String, ds);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    UserAccount u = new UserAccount(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::getAll() : " + ex.Message);
            }
            return l;
        }

        public static void DeleteForServer(DbConn conn, int serv) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserDeleteForServer());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::deleteForServer() : " + ex.Message);
            }
        }

        public static List<UserAccount> GetAllForServer(DbConn conn, int serv) {
            List<UserAccount> l = new List<UserAccount>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserGetAllForServer());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    UserAccount u = new UserAccount(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::getAllForServer() : " + ex.Message);
            }
            return l;
        }

        public static List<UserAccount> GetAllOnServer(DbConn conn, int serv) {
            List<UserAccount> l = new List<UserAccount>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserGetAllOnServer());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    UserAccount u = new UserAccount(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.LogError(ex);
                throw new Exception("Data_User::getAllForServer() : " + ex.Message);
            }
            return l;
        }

        public override void SetPair(string name, string value) {
            UserAccountSerializer.ApplyNameValue(this, name, value);
        }

        public override void WriteXml(XmlWriter writer) {
            UserAccountSerializer.WriteXmlElements(this, writer);
        }

        internal class UserAccountSerializer {
            internal static void WriteKeyState(object record) {
                StringBuilder sb = new StringBuilder();
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Id));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).Name));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsAdmin));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsAnonymous));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).Nickname));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).SessionId));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Status));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).StatusText));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).ClientVersion));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsMuted));
                ((DbRecord)record).KeyState = sb.ToString();
                ((DbRecord)record).IsDirty = false;
            }
            internal static void WriteFullState(object record) {
                StringBuilder sb = new StringBuilder();
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Id));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).Name));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsAdmin));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).DateCreated));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).DateLastOnline));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsAnonymous));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).Nickname));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).IpAddress));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).ServerId));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).SessionId));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Status));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).StatusText));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).ClientVersion));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).IsMuted));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Active));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).Expires));
                sb.Append(((DbRecord)record).EncodeText(((UserAccount)record).DateExpires));
                sb.Append(((DbRecord)record).Encode(((UserAccount)record).ExtAuth));
                ((DbRecord)record).FullState = sb.ToString();
                ((DbRecord)record).IsDirty = false;
            }
            internal static void ApplyNameValue(object record, string name, string value) {
            }
            internal static void WriteXmlElements(object record, XmlWriter writer) {
                writer.WriteElementString("id", ((UserAccount)record).Id.ToString());
                writer.WriteElementString("name", ((UserAccount)record).Name);
                writer.WriteElementString("password", ((UserAccount)record).Password);
                writer.WriteElementString("date_created", ((DbRecord)record).Encode(((UserAccount)record).DateCreated));
                writer.WriteElementString("last_online", ((DbRecord)record).Encode(((UserAccount)record).DateLastOnline));
                writer.WriteElementString("is_admin", ((UserAccount)record).IsAdmin.ToString());
                writer.WriteElementString("is_anonymous", ((UserAccount)record).IsAnonymous.ToString());
                writer.WriteElementString("nickname", ((UserAccount)record).Nickname);
                writer.WriteElementString("ipaddress", ((UserAccount)record).IpAddress);
                writer.WriteElementString("server_id", ((UserAccount)record).ServerId.ToString());
                writer.WriteElementString("ext_auth", ((UserAccount)record).ExtAuth.ToString());
                writer.WriteElementString("active", ((UserAccount)record).Active.ToString());
                writer.WriteElementString("expires", ((UserAccount)record).Expires.ToString());
                writer.WriteElementString("date_expires", ((DbRecord)record).Encode(((UserAccount)record).DateExpires));
                writer.WriteElementString("ext_source", ((UserAccount)record).ExtSource);
                writer.WriteElementString("email", ((UserAccount)record).Email);
                writer.WriteElementString("info", ((UserAccount)record).Info);
            }
        }
    }
}
