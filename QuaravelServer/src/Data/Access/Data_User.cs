/*
 * Maps rows of the sv_user table onto a D record and back. ReadFields copies one result row into
 * the fields, SelectById and rm load a single row, rn inserts and j updates, and static helpers
 * run counts, deletes, login checks and list queries straight on a DbConn. Most database methods
 * pass any exception to SvServer.aox and then throw a new Exception whose message names the
 * operation; ClearAll and CreateAnonymous have no handler of their own. ReadFields, rn and j set
 * kc. While kc is set, GetKey rebuilds ka and kb through the nested UserAccountSerializer, which
 * clears kc again, and then appends ChannelId.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using Quaravel.Database;
using Quaravel.Server.Library;
using Quaravel.Tools;

namespace ServerCore {
    // TABLE CLASS
    public sealed class D : DbRecord {
        // CONSTRUCTORS
        public D(DbConn conn) : base("sv_user", conn) { }

        /// <summary>
        /// Loads the row with this id through SelectById but drops its boolean result. When no row
        /// matches, ReadFields does not run and every field keeps its initial value.
        /// </summary>
        public D(DbConn conn, int id) : base("sv_user", conn) { 
            this.SelectById(id);
        }

        /// <summary>
        /// Builds a record from the row the result currently points at. The list helpers call this
        /// once per row and then advance the result themselves.
        /// </summary>
        public D(DbConn conn, DbResult result) : base("sv_user", conn) {
            this.ReadFields(result);
        }
        // FIELDS
        public int qm;
        public string qn = "";
        public string qo = "";
        /// <summary>
        /// qp and qq hold date_created and date_last_online. They are written out through
        /// DbTools.dateToString and read back through DbTools.stringToDate.
        /// </summary>
        public DateTime qp;
        public DateTime qq;
        public bool qr;
        public bool qs;
        public string qt = "";
        public string qu = "";
        public int qv;
        public bool qw;
        /// <summary>
        /// Defaults to true, so a new record, such as the one CreateAnonymous builds, is inserted
        /// with active set unless a caller clears it first.
        /// </summary>
        public bool qx = true;
        public bool qy;
        public DateTime qz;
        public string ExtSource = "";
        public string Email = "";
        public string Info = "";
        /// <summary>
        /// SessionId through ChannelId are never read from or written to the table by this class.
        /// WriteKeyState and WriteFullState include SessionId, Status, StatusText, ClientVersion
        /// and IsMuted, and GetKey appends ChannelId.
        /// </summary>
        public int SessionId;
        public int Status;
        public string StatusText = "";
        public string ClientVersion = "";
        public bool IsMuted;
        public int ChannelId;
        public string flags = "";
        public bool encrypted;
        public bool recording;

        /// <summary>
        /// Delegates to WriteKeyState, which stores the shorter concatenated string in ka and
        /// clears kc.
        /// </summary>
        public override void BuildXml() {
            UserAccountSerializer.WriteKeyState(this);
        }

        /// <summary>
        /// Delegates to WriteFullState, which stores the longer string in kb and clears kc. That
        /// string adds dates, address, server id and account flags to the key set.
        /// </summary>
        override public void BuildSql() {
            UserAccountSerializer.WriteFullState(this);
        }

        /// <summary>
        /// Rebuilds both strings only while kc is set, and both builders clear it, so repeated
        /// calls reuse ka until ReadFields, rn or j sets kc again. Assigning a field such as Status
        /// directly does not set kc here, so ka keeps the earlier values until then. ChannelId is
        /// appended on every call and is not part of ka, so two records that differ only in
        /// ChannelId give different keys.
        /// </summary>
        public string GetKey() {
            if (kc) {
                this.BuildXml();
                this.BuildSql();
            }
            return ka + this.ke(ChannelId);
        }
        // METHODS

        public void ReadFields(DbResult result) {
            // Reads the row the result currently points at and does not advance the result.
            try {
                this.qm = result.fieldInt("id");
                this.qn = result.fieldString("name");
                this.qo = result.fieldString("password");
                this.qp = DbTools.stringToDate(result.fieldString("date_created"));
                this.qq = DbTools.stringToDate(result.fieldString("date_last_online"));
                // is_admin and is_anonymous are read as integers, and any nonzero value, for
                // example 2, gives true. By contrast, active, expires and extauth go through
                // fieldBool.
                this.qr = result.fieldInt("is_admin") == 0 ? false : true;
                this.qs = result.fieldInt("is_anonymous") == 0 ? false : true;
                this.qt = result.fieldString("nickname");
                this.qu = result.fieldString("ip_address");
                this.qv = result.fieldInt("server_id");
                this.qx = result.fieldBool("active");
                this.qy = result.fieldBool("expires");
                this.qz = DbTools.stringToDate(result.fieldString("date_expires"));
                this.qw = result.fieldBool("extauth");
                this.ExtSource = result.fieldString("extsource");
                this.Email = result.fieldString("email");
                this.Info = result.fieldString("info");
                // Setting kc makes the next GetKey call rebuild ka and kb from the values just
                // read.
                kc = true;
            }
            catch (Exception ex) {
                // Passes the original exception to SvServer.aox, then throws a new Exception that
                // carries only its message, prefixed with the operation name. The other methods
                // follow the same pattern.
                SvServer.aox(ex);
                throw new Exception("Data_User::readFields() : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false and leaves the fields untouched when no row matches. Otherwise it copies
        /// the first returned row through ReadFields and returns true.
        /// </summary>
        public bool SelectById(int id) {
            try {
                DbCommand cmd = this.jz.createCommand(SqlQueries.UserSelectById());
                this.jz.addParameter(cmd, "id", DbType.Int32, id);

                DbResult rs = this.jz.query(cmd);
                if (rs.eof()) {
                    return false;
                }
                this.ReadFields(rs);
                return true;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::select() : " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as SelectById, keyed on name and server id. Only the first returned row is
        /// read into the fields.
        /// </summary>
        public bool rm(string name, int serverId) {
            try {
                DbCommand cmd = this.jz.createCommand(SqlQueries.UserSelectByNameAndServer());
                this.jz.addParameter(cmd, "name", DbType.String, name);
                this.jz.addParameter(cmd, "server_id", DbType.Int32, serverId);

                DbResult rs = this.jz.query(cmd);
                if (rs.eof()) {
                    return false;
                }
                this.ReadFields(rs);
                return true;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::selectByNameAndServer() : " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts every persisted field except qm, then reads an id back with a second query keyed
        /// only on qn. That id is returned without being stored in qm; CreateAnonymous makes that
        /// assignment. Booleans are sent as strings through DbTools.bool2s and dates through
        /// DbTools.dateToString, all typed DbType.String.
        /// </summary>
        public int rn() {
            try {
                DbCommand cmd = this.jz.createCommand(SqlQueries.UserInsert());
                this.jz.addParameter(cmd, "name", DbType.String, this.qn);
                this.jz.addParameter(cmd, "password", DbType.String, this.qo);
                this.jz.addParameter(cmd, "date_created", DbType.String, DbTools.dateToString(this.qp));
                this.jz.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(this.qq));
                this.jz.addParameter(cmd, "is_admin", DbType.String, DbTools.bool2s(this.qr));
                this.jz.addParameter(cmd, "is_anonymous", DbType.String, DbTools.bool2s(this.qs));
                this.jz.addParameter(cmd, "nickname", DbType.String, this.qt);
                this.jz.addParameter(cmd, "ip_address", DbType.String, this.qu);
                this.jz.addParameter(cmd, "server_id", DbType.Int32, this.qv);
                this.jz.addParameter(cmd, "active", DbType.String, DbTools.bool2s(this.qx));
                this.jz.addParameter(cmd, "expires", DbType.String, DbTools.bool2s(this.qy));
                this.jz.addParameter(cmd, "date_expires", DbType.String, DbTools.dateToString(this.qz));
                this.jz.addParameter(cmd, "extauth", DbType.String, DbTools.bool2s(this.qw));
                this.jz.addParameter(cmd, "extsource", DbType.String, this.ExtSource);
                this.jz.addParameter(cmd, "email", DbType.String, this.Email);
                this.jz.addParameter(cmd, "info", DbType.String, this.Info);
                // kc is set only after the insert has executed, so a failing insert leaves kc as
                // it was.
                this.jz.execute(cmd);
                kc = true;
                cmd = this.jz.createCommand(SqlQueries.UserSelectMaxIdByName());
                this.jz.addParameter(cmd, "name", DbType.String, this.qn);
                return this.jz.queryValueInt(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::insert() : " + ex.Message);
            }
        }

        /// <summary>
        /// Writes all persisted fields to the row whose id is qm. It uses the same column order as
        /// rn, with id added as the last parameter.
        /// </summary>
        public void j() {
            try {
                DbCommand cmd = this.jz.createCommand(SqlQueries.UserUpdate());
                this.jz.addParameter(cmd, "name", DbType.String, this.qn);
                this.jz.addParameter(cmd, "password", DbType.String, this.qo);
                this.jz.addParameter(cmd, "date_created", DbType.String, DbTools.dateToString(this.qp));
                this.jz.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(this.qq));
                this.jz.addParameter(cmd, "is_admin", DbType.String, DbTools.bool2s(this.qr));
                this.jz.addParameter(cmd, "is_anonymous", DbType.String, DbTools.bool2s(this.qs));
                this.jz.addParameter(cmd, "nickname", DbType.String, this.qt);
                this.jz.addParameter(cmd, "ip_address", DbType.String, this.qu);
                this.jz.addParameter(cmd, "server_id", DbType.Int32, this.qv);
                this.jz.addParameter(cmd, "active", DbType.String, DbTools.bool2s(this.qx));
                this.jz.addParameter(cmd, "expires", DbType.String, DbTools.bool2s(this.qy));
                this.jz.addParameter(cmd, "date_expires", DbType.String, DbTools.dateToString(this.qz));
                this.jz.addParameter(cmd, "extauth", DbType.String, DbTools.bool2s(this.qw));
                this.jz.addParameter(cmd, "extsource", DbType.String, this.ExtSource);
                this.jz.addParameter(cmd, "email", DbType.String, this.Email);
                this.jz.addParameter(cmd, "info", DbType.String, this.Info);
                this.jz.addParameter(cmd, "id", DbType.Int32, this.qm);
                this.jz.execute(cmd);
                kc = true;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::update() : " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the row with the given id rather than qm. This overload shares its name with the
        /// insert method and is told apart only by its int parameter.
        /// </summary>
        public void rn(int id) {
            try {
                DbCommand cmd = this.jz.createCommand(SqlQueries.UserDeleteById());
                this.jz.addParameter(cmd, "id", DbType.Int32, id);
                this.jz.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::delete() : " + ex.Message);
            }
        }

        /// <summary>
        /// Computes one cutoff string and uses it for both the select and the final delete, so both
        /// see the same boundary. For example, days = 30 gives a cutoff 30 days before
        /// DateTime.Now, and days = 0 gives the current moment.
        /// </summary>
        public static void RemoveExpiredAnonymous(DbConn conn, int days) {
            try {
                DateTime d = DateTime.Now.AddDays(-days);
                String s2 = DbTools.dateToString(d);
                List<D> ul = GetAllByDateCreated(conn, s2);
                // Each user's dependent data is handled before any user rows are deleted. If that
                // fails for one user, SvServer.aox is called with null and the loop moves on to
                // the next user.
                foreach (D u in ul) {
                    try {
                        // FileStore.su is called with the se value of every channel returned for
                        // the user. After that, VirtualChannel.so and Subscription.a run with the
                        // user id.
                        List<VirtualChannel> fl = VirtualChannel.bed(conn, u.qm);
                        foreach (VirtualChannel vc in fl) {
                            FileStore.su(conn, vc.se);
                        }
                        VirtualChannel.so(conn, u.qm);
                        Subscription.a(conn, u.qm);
                    } catch {
                        SvServer.aox(null);
                    }
                }
                // The delete runs even if some of the per-user steps above failed.
                DbCommand cmd = conn.createCommand(SqlQueries.UserDeleteAnonymousCreatedBefore());
                conn.addParameter(cmd, "date_created", DbType.String, s2);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::deleteOldAnonymous() : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the count for this name and server id is above zero.
        /// </summary>
        public static bool rk(DbConn conn, string name, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountByNameAndServer());
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::exists() : " + ex.Message);
            }
        }

        /// <summary>
        /// Same check as the three-argument rk, keyed on id instead of name.
        /// </summary>
        public static bool ExistsOnServerById(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountByIdAndServer());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::exists() : " + ex.Message);
            }
        }

        public static bool ExistsRegistered(DbConn conn, int id) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountRegisteredById());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::existsRegged() : " + ex.Message);
            }
        }

        /// <summary>
        /// Differs from ExistsOnServerById only in the query it runs. Both treat any count above
        /// zero as true.
        /// </summary>
        public static bool rp(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountByIdAndServerJoin());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::existsOnServer() : " + ex.Message);
            }
        }

        public static bool IsUserRegistered(DbConn conn, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountRegisteredByIdAndServer());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::existsReggedOnServer() : " + ex.Message);
            }
        }

        /// <summary>
        /// Compares the stored server id with expected for exact equality. A user on server 3
        /// checked against 3 gives true; checked against 0 it gives false.
        /// </summary>
        public static bool rq(DbConn conn, int id, int expected) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectServerId());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i == expected);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::isSingleServerAcount() : " + ex.Message);
            }
        }

        /// <summary>
        /// One-int overload of rp. Any value above zero from UserSelectIsAdmin counts as true, the
        /// same rule ReadFields applies to is_admin.
        /// </summary>
        public static bool rp(DbConn conn, int id) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectIsAdmin());
                conn.addParameter(cmd, "id", DbType.Int32, id);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::isSuperAdmin() : " + ex.Message);
            }
        }

        /// <summary>
        /// Takes an id before serverId, which separates this overload from the three-argument rk.
        /// Any count above zero is reported as a conflict.
        /// </summary>
        public static bool rk(DbConn conn, string name, int id, int serverId) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserCountByNameExcludingId());
                conn.addParameter(cmd, "id", DbType.Int32, id);
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, serverId);

                int i = conn.queryValueInt(cmd);
                return (i > 0);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::checkNameConflict() : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns -1 both when no row comes back and when the password does not match, so callers
        /// cannot tell the two cases apart. The plain password goes through Crypt.md5 and is
        /// compared with the stored value using String.CompareTo, where any nonzero result counts
        /// as a mismatch. On success, date_last_online, ip_address and nickname are overwritten
        /// with now, ip and n, and then the id is returned. Only the first returned row is checked.
        /// </summary>
        public static int rk(DbConn conn, string name, string password, string n, string ip, int s) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectLoginCredentials());
                conn.addParameter(cmd, "name", DbType.String, name);
                conn.addParameter(cmd, "server_id", DbType.Int32, s);
                // The query receives the current time as the now parameter, formatted the same way
                // as the stored dates.
                conn.addParameter(cmd, "now", DbType.String, DbTools.dateToString(DateTime.Now));

                DbResult rs = conn.query(cmd);
                Int32 i = 0;
                if (rs.eof()) {
                    return -1;
                }
                String realHash = rs.fieldString("password");
                // Reassigns the parameter; the plain value is not used after this line.
                password = Crypt.md5(password);
                if (realHash.CompareTo(password) != 0) {
                    return -1;
                }
                i = rs.fieldInt("id");

                cmd = conn.createCommand(SqlQueries.UserUpdateLastOnline());
                conn.addParameter(cmd, "date_last_online", DbType.String, DbTools.dateToString(DateTime.Now));
                conn.addParameter(cmd, "ip_address", DbType.String, ip);
                conn.addParameter(cmd, "nickname", DbType.String, n);
                conn.addParameter(cmd, "id", DbType.Int32, i);
                conn.execute(cmd);

                return i;
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::login() : " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the login overload, this one hashes the stored password value with salt appended
        /// and compares the result with the hash the caller supplies. It updates no last-online
        /// data. expected is set to empty first so that every return path assigns it, and only a
        /// hash mismatch fills it with the computed value.
        /// </summary>
        public static int rk(DbConn conn, string name, string hash, string salt, out string expected) {
            try {
                expected = "";
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectPasswordByName());
                conn.addParameter(cmd, "name", DbType.String, name);

                DbResult rs = conn.query(cmd);
                Int32 i = 0;
                // If no row exists for the name, the method returns -1 with expected still empty.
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
                SvServer.aox(ex);
                throw new Exception("Data_User::loginHif() : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a fresh record with name anonymous, qs set, and both dates set to now, and relies
        /// on the default of true for qx. rn inserts it, and the returned id is stored in qm and
        /// returned. With no try/catch here, an insert failure reaches the caller as the wrapped
        /// exception rn throws.
        /// </summary>
        public static int CreateAnonymous(DbConn conn, string ip, string n, int ss) {
            D u = new D(conn);
            u.qu = ip;
            u.qp = System.DateTime.Now;
            u.qq = System.DateTime.Now;
            u.qn = "anonymous";
            u.qs = true;
            u.qt = n;
            u.qv = ss;
            u.qm = u.rn();
            return u.qm;
        }

        /// <summary>
        /// Has no try/catch, so a database exception reaches the caller without passing through
        /// SvServer.aox.
        /// </summary>
        public static void ClearAll(DbConn conn) {
            DbCommand cmd = conn.createCommand(SqlQueries.UserDeleteAnonymous());
            conn.execute(cmd);
        }

        /// <summary>
        /// Reads rows until eof, building one D per row through the result constructor and then
        /// advancing. An empty result gives an empty list, and a failure partway through throws
        /// rather than returning a partial list.
        /// </summary>
        public static List<D> GetAll(DbConn conn) {
            List<D> l = new List<D>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectAllOrdered());
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    D u = new D(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::getAll() : " + ex.Message);
            }
            return l;
        }

        /// <summary>
        /// The cutoff arrives as a ready-formatted string in the same form DbTools.dateToString
        /// produces, as RemoveExpiredAnonymous supplies it.
        /// </summary>
        public static List<D> GetAllByDateCreated(DbConn conn, string ds) {
            List<D> l = new List<D>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectAnonymousCreatedBefore());
                conn.addParameter(cmd, "date_created", DbType.String, ds);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    D u = new D(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::getAll() : " + ex.Message);
            }
            return l;
        }

        /// <summary>
        /// Deletes by server id. This void overload differs from the boolean rk overloads by taking
        /// only an int.
        /// </summary>
        public static void rk(DbConn conn, int serv) {
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserDeleteByServer());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                conn.execute(cmd);
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::deleteForServer() : " + ex.Message);
            }
        }

        /// <summary>
        /// Static overload of rm that returns a list of every user with this server id instead of
        /// loading one user into an instance.
        /// </summary>
        public static List<D> rm(DbConn conn, int serv) {
            List<D> l = new List<D>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectByServer());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    D u = new D(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::getAllForServer() : " + ex.Message);
            }
            return l;
        }

        /// <summary>
        /// Same row loop as the static rm; only the query it runs, UserSelectByServerOrJoined,
        /// differs.
        /// </summary>
        public static List<D> bdy(DbConn conn, int serv) {
            List<D> l = new List<D>();
            try {
                DbCommand cmd = conn.createCommand(SqlQueries.UserSelectByServerOrJoined());
                conn.addParameter(cmd, "server_id", DbType.Int32, serv);
                DbResult rs = conn.query(cmd);
                while (!rs.eof()) {
                    D u = new D(conn, rs);
                    l.Add(u);
                    rs.nextRow();
                }
            }
            catch (Exception ex) {
                SvServer.aox(ex);
                throw new Exception("Data_User::getAllForServer() : " + ex.Message);
            }
            return l;
        }

        public override void SetValue(string name, string value) {
            UserAccountSerializer.ApplyNameValue(this, name, value);
        }

        public override void WriteXml(XmlWriter writer) {
            UserAccountSerializer.WriteXmlElements(this, writer);
        }

        internal class UserAccountSerializer {
            /// <summary>
            /// Concatenates identity and presence fields into ka in a fixed order, passing integers
            /// and booleans to ke and strings to kf. Reordering these lines changes the resulting
            /// string. qo, qu, both dates and ChannelId are left out.
            /// </summary>
            internal static void WriteKeyState(object record) {
                StringBuilder sb = new StringBuilder();
                sb.Append(((DbRecord)record).ke(((D)record).qm));
                sb.Append(((DbRecord)record).kf(((D)record).qn));
                sb.Append(((DbRecord)record).ke(((D)record).qr));
                sb.Append(((DbRecord)record).ke(((D)record).qs));
                sb.Append(((DbRecord)record).kf(((D)record).qt));
                sb.Append(((DbRecord)record).ke(((D)record).SessionId));
                sb.Append(((DbRecord)record).ke(((D)record).Status));
                sb.Append(((DbRecord)record).kf(((D)record).StatusText));
                sb.Append(((DbRecord)record).kf(((D)record).ClientVersion));
                sb.Append(((DbRecord)record).ke(((D)record).IsMuted));
                ((DbRecord)record).ka = sb.ToString();
                ((DbRecord)record).kc = false;
            }
            /// <summary>
            /// Extends the key set with both dates, qu, qv, qx, qy, qz and qw, with dates passed to
            /// kf, and stores the result in kb. qo, ExtSource, Email, Info and ChannelId are not
            /// included.
            /// </summary>
            internal static void WriteFullState(object record) {
                StringBuilder sb = new StringBuilder();
                sb.Append(((DbRecord)record).ke(((D)record).qm));
                sb.Append(((DbRecord)record).kf(((D)record).qn));
                sb.Append(((DbRecord)record).ke(((D)record).qr));
                sb.Append(((DbRecord)record).kf(((D)record).qp));
                sb.Append(((DbRecord)record).kf(((D)record).qq));
                sb.Append(((DbRecord)record).ke(((D)record).qs));
                sb.Append(((DbRecord)record).kf(((D)record).qt));
                sb.Append(((DbRecord)record).kf(((D)record).qu));
                sb.Append(((DbRecord)record).ke(((D)record).qv));
                sb.Append(((DbRecord)record).ke(((D)record).SessionId));
                sb.Append(((DbRecord)record).ke(((D)record).Status));
                sb.Append(((DbRecord)record).kf(((D)record).StatusText));
                sb.Append(((DbRecord)record).kf(((D)record).ClientVersion));
                sb.Append(((DbRecord)record).ke(((D)record).IsMuted));
                sb.Append(((DbRecord)record).ke(((D)record).qx));
                sb.Append(((DbRecord)record).ke(((D)record).qy));
                sb.Append(((DbRecord)record).kf(((D)record).qz));
                sb.Append(((DbRecord)record).ke(((D)record).qw));
                ((DbRecord)record).kb = sb.ToString();
                ((DbRecord)record).kc = false;
            }
            internal static void ApplyNameValue(object record, string name, string value) {
            }
            internal static void WriteXmlElements(object record, XmlWriter writer) {
                // Some element names differ from column names: date_last_online becomes
                // last_online, ip_address becomes ipaddress, extauth becomes ext_auth, and
                // extsource becomes ext_source. Booleans use bool.ToString, so true is written as
                // True.
                writer.WriteElementString("id", ((D)record).qm.ToString());
                writer.WriteElementString("name", ((D)record).qn);
                writer.WriteElementString("password", ((D)record).qo);
                // Dates go through ke here, whereas WriteFullState passes the same dates to kf.
                writer.WriteElementString("date_created", ((DbRecord)record).ke(((D)record).qp));
                writer.WriteElementString("last_online", ((DbRecord)record).ke(((D)record).qq));
                writer.WriteElementString("is_admin", ((D)record).qr.ToString());
                writer.WriteElementString("is_anonymous", ((D)record).qs.ToString());
                writer.WriteElementString("nickname", ((D)record).qt);
                writer.WriteElementString("ipaddress", ((D)record).qu);
                writer.WriteElementString("server_id", ((D)record).qv.ToString());
                writer.WriteElementString("ext_auth", ((D)record).qw.ToString());
                writer.WriteElementString("active", ((D)record).qx.ToString());
                writer.WriteElementString("expires", ((D)record).qy.ToString());
                writer.WriteElementString("date_expires", ((DbRecord)record).ke(((D)record).qz));
                writer.WriteElementString("ext_source", ((D)record).ExtSource);
                writer.WriteElementString("email", ((D)record).Email);
                writer.WriteElementString("info", ((D)record).Info);
            }
        }
    }
}
