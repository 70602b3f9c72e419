/*
 * Reads and changes the user-to-server link rows of table sv_user_server through static helpers
 * that each take a DbConn. Each helper binds integer ids as named parameters to a query from
 * SqlQueries and runs it. The two list helpers walk a DbResult row by row until eof and build one
 * object per row, while the delete, insert and count helpers run a single command. Every helper
 * hands any exception to SvServer.aox and throws a new Exception made of a fixed tag plus the
 * original message, so the original exception object is not carried along. ReadFields, BuildSql,
 * BuildXml and SetValue do nothing, and WriteXml emits the two id fields.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace ServerCore
{
	public sealed class Authenticator : DbRecord
	{
		// ------------------------------------------------------------------------
		public Authenticator(DbConn conn) : base("sv_user_server",conn)
		{
		}
		// ------------------------------------------------------------------------
		public Authenticator(DbConn conn, DbResult result) : base("sv_user_server",conn)
		{
			// ReadFields has an empty body, so a record built from a result does not read the
			// current row and keeps user_id and server_id at 0.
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

		public override void BuildSql()
		{
			
		}
		// ------------------------------------------------------------------------
		public override void BuildXml()
		{
			
		}

        /// <summary>
        /// Returns one D per row for the given server, each constructed from the connection and the
        /// current row before nextRow advances; when no row matches, the list is empty rather than
        /// null.
        /// </summary>
        public static List<D> sb(DbConn conn, int serverId)
        {
            try
            {
                List<D> vec = new List<D>();

                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerSelectUsersByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, serverId);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    D serv = new D(conn, dbr);
                    vec.Add(serv);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                // The new exception's text names the call, so a failed query surfaces as
                // "Data_User_Server::getUsersForServer() : " followed by the original message.
                SvServer.aox(e);
                throw new Exception("Data_User_Server::getUsersForServer() : " + e.Message);
            }
        }

        /// <summary>
        /// This overload of sa takes only a user id and lists that user's LoginInfo entries, one
        /// per row in the order the query returns them; the three-argument sa is the existence
        /// check.
        /// </summary>
        public static List<LoginInfo> sa(DbConn conn, int userId)
        {
            try
            {
                List<LoginInfo> vec = new List<LoginInfo>();

                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerSelectServersByUser());
                conn.addParameter(dbcom, "user_id", DbType.Int32, userId);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    LoginInfo serv = new LoginInfo(conn, dbr);
                    vec.Add(serv);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::getServersForUser() : " + e.Message);
            }
        }
		
		/// <summary>
		/// Removes all link rows for one server with a single command and returns no affected-row
		/// count.
		/// </summary>
		public static void bec(DbConn conn, int server_id)
		{
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerDeleteByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::deleteForServer() : " + e.Message);
            }			
		}

        /// <summary>
        /// Same as bec but keyed by user_id, removing all of one user's links.
        /// </summary>
        public static void sc(DbConn conn, int user_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerDeleteByUser());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::deleteForUser() : " + e.Message);
            }
        }

        /// <summary>
        /// Turns the count for the exact user and server pair into a bool, so 0 gives false and 1
        /// or more gives true; duplicated rows still read as a single true.
        /// </summary>
        public static bool sa(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerCountByUserAndServer());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                int cnt = conn.queryValueInt(dbcom);

                return cnt != 0;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::exists() : " + e.Message);
            }
        }

        /// <summary>
        /// Adds one link row without calling the existence check first, so whether a repeated pair
        /// is refused is left to the table.
        /// </summary>
        public static void Insert(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerInsert());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
                
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::insert() : " + e.Message);
            }
        }


        /// <summary>
        /// Deletes only the row naming both ids, leaving the user's other servers and the server's
        /// other users in place.
        /// </summary>
        public static void sd(DbConn conn, int user_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.UserServerDeleteByUserAndServer());
                conn.addParameter(dbcom, "user_id", DbType.Int32, user_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_User_Server::delete() : " + e.Message);
            }
        }
		
		// ------------------------------------------------------------------------
		public override void SetValue(string name, string value)
		{
		}
		// ------------------------------------------------------------------------
        public override void WriteXml(XmlWriter writer)
        {


            // Writes the fields as they stand on this instance; since ReadFields assigns neither,
            // they hold whatever was set directly, 0 by default.
            writer.WriteElementString("user_id", this.user_id.ToString());
            writer.WriteElementString("server_id", this.server_id.ToString());



        }
		
	}
	
}
