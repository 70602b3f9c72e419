/*
 * Maps one row of sv_vchannel onto a record holding an id (se), a name, an owner id, a server id
 * and a shortcuts string, and runs that table's select, insert, update, delete, count and list
 * queries. An instance is filled either by Select, which queries by id, or by ReadFields on a row
 * already positioned by a list helper, and each time a row is read kc ends up true. Insert and
 * Update send the field values as named parameters, while the static helpers take a DbConn and ids
 * so rows can be changed without loading them. Each query method passes failures to SvServer.aox
 * and rethrows a new Exception carrying a method tag and the original message.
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
	public sealed class VirtualChannel : DbRecord
	{
		// ------------------------------------------------------------------------
		public VirtualChannel(DbConn conn) : base("sv_vchannel",conn)
		{
            // Strings start empty rather than null, so a record that is never loaded still has
            // defined text for name and shortcuts.
            name = "";
            shortcuts = "";

		}
		// ------------------------------------------------------------------------
		public VirtualChannel(DbConn conn, int id) : base("sv_vchannel",conn)
		{
            name = "";
            shortcuts = "";
			// Select's return value is dropped, so when no row has this id the constructor cannot
			// report it; se stays 0 and the strings stay empty.
			Select(id);
		}
		// ------------------------------------------------------------------------
		public VirtualChannel(DbConn conn, DbResult result) : base("sv_vchannel",conn)
		{
            name = "";
            shortcuts = "";
			ReadFields(result);
		}
		// ------------------------------------------------------------------------
		public override void BuildSql()
		{
			StringBuilder s = new StringBuilder();
			// Appends the five fields in the same order ReadFields reads them, then stores the
			// joined text in kb and clears kc; BuildXml only clears kc.
			s.Append(ke(se));
			s.Append(kf(name));
			s.Append(ke(owner_id));
			s.Append(ke(server_id));
			s.Append(kf(shortcuts));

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
		public int se;
		public string name;
		public int owner_id;
		public int server_id;
		public string shortcuts;
		#endregion
		// ------------------------------------------------------------------------
		public void ReadFields(DbResult result)
		{
			try
			{
				// se takes the id column and is the key that Update and Delete later send back.
				se = result.fieldInt("id");
				name = result.fieldString("name");
				owner_id = result.fieldInt("owner_id");
				server_id = result.fieldInt("server_id");
				shortcuts = result.fieldString("shortcuts");

				// kc is set only after all five reads succeed; a failure part-way leaves kc
				// unchanged while earlier fields may already hold new values.
				kc = true;
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::readFields() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public bool Select(int _id)
		{
			try
			{
				DbCommand dbcom = jz.createCommand(SqlQueries.VChannelSelectById());
				jz.addParameter(dbcom,"id",DbType.Int32,_id);
				DbResult dbr = jz.query(dbcom);
				// Only the first returned row is read; when no row matches, the method returns
				// false and leaves every field untouched.
				if(dbr.eof())
				{
					return false;
				}
				else
				{
					ReadFields(dbr);
					return true;
				}
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::select() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public int Insert()
		{
			try
			{
				// No id is bound on insert, and se on this instance is not changed by this method.
				DbCommand dbcom = jz.createCommand(SqlQueries.VChannelInsert());
				jz.addParameter(dbcom,"name",DbType.String,name);
				jz.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				jz.addParameter(dbcom,"server_id",DbType.Int32,server_id);
				jz.addParameter(dbcom,"shortcuts",DbType.String,shortcuts);
				jz.execute(dbcom);
				kc = true;

				// The new id comes from a second query on name and owner_id and is returned, not
				// stored in se; if more than one row shares that name and owner, which id comes
				// back is up to the query.
				dbcom = jz.createCommand(SqlQueries.VChannelSelectIdByNameAndOwner());
				jz.addParameter(dbcom,"name",DbType.String,name);
				jz.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				return jz.queryValueInt(dbcom);
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::insert() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public void Update()
		{
			try
			{
				DbCommand dbcom = jz.createCommand(SqlQueries.VChannelUpdate());
				jz.addParameter(dbcom,"name",DbType.String,name);
				jz.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				jz.addParameter(dbcom,"server_id",DbType.Int32,server_id);
				jz.addParameter(dbcom,"shortcuts",DbType.String,shortcuts);
				// id is bound from se, so the update targets the row whose id this instance holds,
				// and on a record whose se was never set it targets id 0.
				jz.addParameter(dbcom,"id",DbType.Int32,se);
				jz.execute(dbcom);
				kc = true;
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::update() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public void Delete()
		{
			// Deletes by se through the static helper; the instance fields keep their values after
			// the row is gone.
			VirtualChannel.DeleteById(jz, this.se);
		}
		// ------------------------------------------------------------------------
		public static void DeleteById(DbConn conn, int id)
		{
			try
			{
				DbCommand dbcom = conn.createCommand(SqlQueries.VChannelDeleteById());
				conn.addParameter(dbcom,"id",DbType.Int32,id);
				conn.execute(dbcom);
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::delete() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public bool Exists(int category_id, int id, string code)
		{
			// Forwards to the static overload with this record's connection; none of the instance
			// fields are used.
			return Exists(jz, category_id, id, code);
		}
		// ------------------------------------------------------------------------
		public static bool Exists(DbConn conn, int category_id, int id, string name)
		{
			try
			{
				// Counts rows matching name, owner and server together, with category_id bound as
				// owner_id and id as server_id; for owner 3, server 7 and name "Lobby" it is true
				// only if that owner already has a channel called Lobby on server 7.
				DbCommand dbcom = conn.createCommand(SqlQueries.VChannelCountByNameOwnerServer());
                conn.addParameter(dbcom, "name", DbType.String, name);
				conn.addParameter(dbcom,"owner_id",DbType.Int32,category_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, id);
				int cnt = conn.queryValueInt(dbcom);
				return cnt>0;
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::exists() : " + e.Message );
			}
		}
		
		// ------------------------------------------------------------------------
		public bool Exists(int id)
		{
			// Checks by the given id alone through ExistsById and does not look at this instance's
			// own se.
			return ExistsById(jz, id);
		}
		// ------------------------------------------------------------------------
		public static bool ExistsById(DbConn conn, int id)
		{
			try
			{
				DbCommand dbcom = conn.createCommand(SqlQueries.VChannelCountById());
				conn.addParameter(dbcom,"id",DbType.Int32,id);
				int cnt = conn.queryValueInt(dbcom);
				return cnt>0;
			}
			catch(Exception e)
			{
                SvServer.aox(e);
				throw new Exception("Data_VChannel::exists() : " + e.Message );
			}
		}		
		
		// ------------------------------------------------------------------------
		public static void so(DbConn conn, int owner_id)
		{
            // so removes every channel owned by one user across all servers in a single command.
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelDeleteByOwner());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::deleteForUser() : " + e.Message);
            }			
		}
		/// <summary>
		/// Removes every channel on one server, whoever owns it.
		/// </summary>
		public static void bee(DbConn conn, int server_id)
		{
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelDeleteByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::deleteForServer() : " + e.Message);
            }			
		}

        /// <summary>
        /// Narrows the delete to the channels one owner has on one server.
        /// </summary>
        public static void sj(DbConn conn, int owner_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelDeleteByOwnerAndServer());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::deleteForUserServer() : " + e.Message);
            }
        }

        /// <summary>
        /// Returns the query's integer result directly rather than turning it into a bool.
        /// </summary>
        public static int GetCountForUser(DbConn conn, int owner_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelCountByOwner());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                return conn.queryValueInt(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::getCountForUser() : " + e.Message);
            }			
		}

        /// <summary>
        /// Lists every channel on a server, one VirtualChannel per row built through the row
        /// constructor; it runs the same query as ListForServer and differs only in its error tag.
        /// </summary>
        public static List<VirtualChannel> sk(DbConn conn, int server_id)
        {
            try
            {
                List<VirtualChannel> vec = new List<VirtualChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelSelectByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VirtualChannel a = new VirtualChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::getAll() : " + e.Message);
            }
        }

        /// <summary>
        /// The argument list takes server_id before owner_id, while the parameters are added owner
        /// first; both are bound by name.
        /// </summary>
        public static List<VirtualChannel> beh(DbConn conn, int server_id, int owner_id)
        {
            try
            {                
                List<VirtualChannel> vec = new List<VirtualChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelSelectByOwnerAndServer());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VirtualChannel a = new VirtualChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::getAllForUser() : " + e.Message);
            }
        }

        /// <summary>
        /// Lists an owner's channels across every server; the argument named id is bound as
        /// owner_id.
        /// </summary>
        public static List<VirtualChannel> bed(DbConn conn, int id)
        {
            try
            {
                List<VirtualChannel> vec = new List<VirtualChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelSelectByOwner());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VirtualChannel a = new VirtualChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::getAllForUser() : " + e.Message);
            }
        }

        public static List<VirtualChannel> ListForServer(DbConn conn, int id)
        {
            try
            {
                List<VirtualChannel> vec = new List<VirtualChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelSelectByServer());
                conn.addParameter(dbcom, "server_id", DbType.Int32, id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VirtualChannel a = new VirtualChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel::getAllForServer() : " + e.Message);
            }
		}
		
		// ------------------------------------------------------------------------
		public override void SetValue(string name, string value)
		{
		}
		// ------------------------------------------------------------------------
		public override void WriteXml(XmlWriter writer)
		{					
			// The element named id is written from se, matching the column it was read from.
			writer.WriteElementString("id",this.se.ToString());
			writer.WriteElementString("name",this.name);
			writer.WriteElementString("owner_id",this.owner_id.ToString());
			writer.WriteElementString("server_id",this.server_id.ToString());			
			writer.WriteElementString("shortcuts",this.shortcuts);			
			
			
		}
		
	}

}
