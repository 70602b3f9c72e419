using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace Data.Access
{
	/// <summary>
	/// A virtual channel row owned by a user on a server; shortcuts is kept as one string.
	/// </summary>
	public sealed class VChannel : DbRecord
	{
		// ------------------------------------------------------------------------
		public VChannel(DbConn conn) : base("sv_vchannel",conn)
		{
            // Strings start empty so PackFields and WriteXml never see null before a row is read.
            name = "";
            shortcuts = "";

		}
		// ------------------------------------------------------------------------
		public VChannel(DbConn conn, int id) : base("sv_vchannel",conn)
		{
            name = "";
            shortcuts = "";
			// When no row has this id the fields keep their defaults and the false result of
			// Select is discarded, so callers cannot tell from the object alone.
			Select(id);
		}
		// ------------------------------------------------------------------------
		public VChannel(DbConn conn, DbResult result) : base("sv_vchannel",conn)
		{
            name = "";
            shortcuts = "";
			ReadFields(result);
		}
		// ------------------------------------------------------------------------
		public override void PackFields()
		{
			// Field order here fixes the layout of dataString; reorder only together with whatever
			// reads it.
			StringBuilder s = new StringBuilder();
			s.Append(v(id));
			s.Append(v(name));
			s.Append(v(owner_id));
			s.Append(v(server_id));
			s.Append(v(shortcuts));

			dataString = s.ToString();
		    // Packing marks the record clean; ReadFields, Insert and Update mark it dirty so the
		    // next pack rebuilds dataString.
		    isDirty = false;
		}
		// ------------------------------------------------------------------------
		public override void ClearDirty()
		{
			isDirty = false;
		}
		// ------------------------------------------------------------------------
		#region data
		public int id;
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
				id = result.fieldInt("id");
				name = result.fieldString("name");
				owner_id = result.fieldInt("owner_id");
				server_id = result.fieldInt("server_id");
				shortcuts = result.fieldString("shortcuts");

				// A freshly read row is dirty until PackFields runs.
				isDirty = true;
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::readFields() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public bool Select(int _id)
		{
			try
			{
				DbCommand dbcom = dbconn.createCommand(SqlQueries.Sel_VC_By_ID());
				dbconn.addParameter(dbcom,"id",DbType.Int32,_id);
				DbResult dbr = dbconn.query(dbcom);
				// Only the first row of the result is read; an id that matches nothing returns
				// false and leaves the fields unchanged.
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
                SvServer.onException(e);
				throw new Exception("Data_VChannel::select() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public int Insert()
		{
			try
			{
				DbCommand dbcom = dbconn.createCommand(SqlQueries.Ins_VC());
				dbconn.addParameter(dbcom,"name",DbType.String,name);
				dbconn.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				dbconn.addParameter(dbcom,"server_id",DbType.Int32,server_id);
				dbconn.addParameter(dbcom,"shortcuts",DbType.String,shortcuts);
				dbconn.execute(dbcom);
				isDirty = true;

				// The id lookup uses name and owner only, so two channels with the same name and
				// owner on different servers can be told apart only by whatever the query does.
				dbcom = dbconn.createCommand(SqlQueries.Sel_VC_Last_Id_By_Name_Owner());
				dbconn.addParameter(dbcom,"name",DbType.String,name);
				dbconn.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				return dbconn.queryValueInt(dbcom);
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::insert() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public void Update()
		{
			try
			{
				DbCommand dbcom = dbconn.createCommand(SqlQueries.Upd_VC());
				dbconn.addParameter(dbcom,"name",DbType.String,name);
				dbconn.addParameter(dbcom,"owner_id",DbType.Int32,owner_id);
				dbconn.addParameter(dbcom,"server_id",DbType.Int32,server_id);
				dbconn.addParameter(dbcom,"shortcuts",DbType.String,shortcuts);
				// The row is picked by id, so id must already hold the stored value, for example
				// from Select or ReadFields.
				dbconn.addParameter(dbcom,"id",DbType.Int32,id);
				dbconn.execute(dbcom);
				isDirty = true;
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::update() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public void Delete()
		{
			// Deletes by this record's id only; member rows are not touched here.
			VChannel.DeleteById(dbconn, this.id);
		}
		// ------------------------------------------------------------------------
		public static void DeleteById(DbConn conn, int id)
		{
			try
			{
				DbCommand dbcom = conn.createCommand(SqlQueries.Del_VC_By_ID());
				conn.addParameter(dbcom,"id",DbType.Int32,id);
				conn.execute(dbcom);
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::delete() : " + e.Message );
			}
		}
		// ------------------------------------------------------------------------
		public bool Exists(int category_id, int id, string code)
		{
			return Exists(dbconn, category_id, id, code);
		}
		// ------------------------------------------------------------------------
		public static bool Exists(DbConn conn, int category_id, int id, string name)
		{
			try
			{
				// This runs the voice group name query with owner and server parameters, not a
				// channel lookup by id.
				DbCommand dbcom = conn.createCommand(SqlQueries.Sel_Voicegroup_Exists_Name());
                conn.addParameter(dbcom, "name", DbType.String, name);
				conn.addParameter(dbcom,"owner_id",DbType.Int32,category_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, id);
				int cnt = conn.queryValueInt(dbcom);
				// Any positive count means a match, so duplicates still report true.
				return cnt>0;
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::exists() : " + e.Message );
			}
		}
		
		// ------------------------------------------------------------------------
		public bool Exists(int id)
		{
			return ExistsById(dbconn, id);
		}
		// ------------------------------------------------------------------------
		public static bool ExistsById(DbConn conn, int id)
		{
			try
			{
				DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_Exists_By_Id());
				conn.addParameter(dbcom,"id",DbType.Int32,id);
				int cnt = conn.queryValueInt(dbcom);
				return cnt>0;
			}
			catch(Exception e)
			{
                SvServer.onException(e);
				throw new Exception("Data_VChannel::exists() : " + e.Message );
			}
		}		
		
		// ------------------------------------------------------------------------
		public static void DeleteForUser(DbConn conn, int owner_id)
		{
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VC_For_User());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::deleteForUser() : " + e.Message);
            }			
		}
		public static void DeleteForServer(DbConn conn, int server_id)
		{
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VC_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::deleteForServer() : " + e.Message);
            }			
		}

        public static void DeleteForUserServer(DbConn conn, int owner_id, int server_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Del_VC_For_User_Server());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::deleteForUserServer() : " + e.Message);
            }
        }

        /// <summary>
        /// Returns whatever integer the count query yields for the owner.
        /// </summary>
        public static int GetCountForUser(DbConn conn, int owner_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_Count_For_User());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                return conn.queryValueInt(dbcom);

            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::getCountForUser() : " + e.Message);
            }			
		}

        public static List<VChannel> GetAllForServer(DbConn conn, int server_id)
        {
            try
            {
                List<VChannel> vec = new List<VChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VChannel a = new VChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::getAll() : " + e.Message);
            }
        }

        /// <summary>
        /// Parameters are server first then owner, the reverse of DeleteForUserServer; check the
        /// order at call sites.
        /// </summary>
        public static List<VChannel> GetAllForUserServer(DbConn conn, int server_id, int owner_id)
        {
            try
            {                
                List<VChannel> vec = new List<VChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_For_User_Server());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, owner_id);
                conn.addParameter(dbcom, "server_id", DbType.Int32, server_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VChannel a = new VChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::getAllForUser() : " + e.Message);
            }
        }

        public static List<VChannel> GetAllForUser(DbConn conn, int id)
        {
            try
            {
                List<VChannel> vec = new List<VChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_For_User());
                conn.addParameter(dbcom, "owner_id", DbType.Int32, id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VChannel a = new VChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::getAllForUser() : " + e.Message);
            }
        }

        /// <summary>
        /// Same query and result as GetAllForServer; only the wrapped error text differs.
        /// </summary>
        public static List<VChannel> ListForServer(DbConn conn, int id)
        {
            try
            {
                List<VChannel> vec = new List<VChannel>();

                DbCommand dbcom = conn.createCommand(SqlQueries.Sel_VC_For_Server());
                conn.addParameter(dbcom, "server_id", DbType.Int32, id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    VChannel a = new VChannel(conn, dbr);
                    vec.Add(a);

                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.onException(e);
                throw new Exception("Data_VChannel::getAllForServer() : " + e.Message);
            }
		}
		
		// ------------------------------------------------------------------------
		public override void SetAttribute(string name, string value)
		{
		}
		// ------------------------------------------------------------------------
		public override void WriteXml(XmlWriter writer)
		{					
			// name and shortcuts are written as stored; the initial empty strings keep these calls
			// from receiving null.
			writer.WriteElementString("id",this.id.ToString());
			writer.WriteElementString("name",this.name);
			writer.WriteElementString("owner_id",this.owner_id.ToString());
			writer.WriteElementString("server_id",this.server_id.ToString());			
			writer.WriteElementString("shortcuts",this.shortcuts);			
			
			
		}
		
	}

}
