using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace Data.Access
{
	/// <summary>
	/// One row of the user/server link table; the static methods carry the work, the instance
	/// fields are only written out as XML.
	/// </summary>
	public sealed class UserServer : DbRecord
	{
		// ------------------------------------------------------------------------
		public UserServer(DbConn conn) : base("sv_user_server",conn)
		{
		}
		// ------------------------------------------------------------------------
		public UserServer(DbConn conn, DbResult result) : base("sv_user_server",conn)
		{
			// ReadFields is empty, so a record built from a result row keeps user_id and server_id
			// at zero.
			ReadFields(result);
		}
		// ------------------------------------------------------------------------
		public void ReadFields(DbResult result)
		{
			
		}
		// ------------------------------------------------------------------------
		#region data
		public int user_id;
		public int server_id;
		#endregion
		// ------------------------------------------------------------------------

		public override void PackFields()
		{
			
		}
		// ------------------------------------------------------------------------
		public override void ClearDirty()
		{
			
		}

        /// <summary>
        /// Returns an empty list when the server has no linked users; any failure is reported and
        /// rethrown with the method name prefixed.
        /// </summary>
        public static List<UserAccount> GetUsersForServer(DbConn conn, int serverId)
        {
            try
            {
                List<UserAccount> vec = new List<UserAccount>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_Users_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, serverId);
                DbResult dbr = conn.query(dbcom);
                // Each row is handed to the UserAccount constructor before advancing, so the row
                // must carry the columns that constructor reads.
                while (!dbr.eof())
                {
                    UserAccount serv = new UserAccount(conn, dbr);
                    vec.Add(serv);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                // The rethrow keeps only the message, so the original exception type and stack
                // trace do not reach the caller.
                throw new Exception("Data_User_Server::getUsersForServer() : " + e.Message);
            }
        }

        /// <summary>
        /// Mirror of GetUsersForServer: returns an empty list when the user is linked to no server.
        /// </summary>
        public static List<ServerRecord> GetServersForUser(DbConn conn, int userId)
        {
            try
            {
                List<ServerRecord> vec = new List<ServerRecord>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_Servers_For_User());
                conn.addParameter(dbcom, "user_id", DbType.Int32, userId);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    ServerRecord serv = new ServerRecord(conn, dbr);
                    vec.Add(serv);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::getServersForUser() : " + e.Message);
            }
        }
		
		/// <summary>
		/// Removes every link for the server in one statement; zero matching rows is not an error.
		/// </summary>
		public static void DeleteForServer(DbConn conn, int server_id)
		{
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_Users_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::deleteForServer() : " + e.Message);
            }			
		}

        public static void DeleteForUser(DbConn conn, int user_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_Servers_For_User());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::deleteForUser() : " + e.Message);
            }
        }

        /// <summary>
        /// Any nonzero count counts as linked, so duplicate link rows still report true.
        /// </summary>
        public static bool Exists(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_User_Server_Exists());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                int cnt = conn.queryValueInt(dbcom);

                return cnt != 0;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::exists() : " + e.Message);
            }
        }

        /// <summary>
        /// Nothing here checks Exists first, so calling it twice for the same pair leaves any
        /// duplicate handling to the database.
        /// </summary>
        public static void Insert(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Ins_User_Server());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
                
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::insert() : " + e.Message);
            }
        }


        /// <summary>
        /// Removes the pair's link; no error when the pair was never linked.
        /// </summary>
        public static void Delete(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_User_Server());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_User_Server::delete() : " + e.Message);
            }
        }
		
		// ------------------------------------------------------------------------
		public override void SetAttribute(string name, string value)
		{
		}
		// ------------------------------------------------------------------------
        public override void WriteXml(XmlWriter writer)
        {


            writer.WriteElementString("user_id", this.user_id.ToString());
            writer.WriteElementString("server_id", this.server_id.ToString());



        }
		
	}
	
}
