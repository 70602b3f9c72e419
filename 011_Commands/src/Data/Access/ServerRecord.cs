using System;
using System.Collections.Generic;
using System.Data.Common;
using Quaravel.Database;

namespace Data.Access
{
    /// <summary>
    /// One row of the sv_server table. kb holds the full state, ka holds the key state, and kc is
    /// cleared when either is rebuilt and set after a load or save.
    /// </summary>
    public sealed class ServerRecord : DbRecord
	{
		public int Id;
		public int MaxUsers;
		public string Name = "";
		public string Description = "";
		public string Password = "";
		public DateTime DateCreated = default(DateTime);
		public int Port;
		public bool Active;
		public bool NoAnonymous;
		public string HomepageUrl = "";
		public bool Register;
		public bool ListOnSvNetwork;
		public int AnonRole;
		public int RegRole;
		/// <summary>
		/// These defaults apply only to records that are built empty and never read from the
		/// database. ReadFields overwrites them.
		/// </summary>
		public int DefaultQuality = 8;
		public string DefaultCodec = "SPEX";
		public bool MaintenanceMode;
		public string MaintenanceMessage = "";
		public string MaintenanceAltServer = "";
		public string Redirect = "";
		public bool RedirectActive;
		public string BannerUrl = "";
		public string BannerLinkUrl = "";
		public bool BannerActive;
		public int DefaultChannelId;

		public ServerRecord(DbConn c) : base("sv_server", c)
		{
		}

		/// <summary>
		/// Loads the row at once. Any failure is thrown out of the constructor, so no half-built
		/// record is returned.
		/// </summary>
		public ServerRecord(DbConn parent_conn, int serverid) : base("sv_server", parent_conn)
		{
			SelectById(serverid);
		}

		/// <summary>
		/// Reads the current row of r without moving the cursor. Advancing is left to the caller,
		/// as LoadAll does.
		/// </summary>
		public ServerRecord(DbConn parent_conn, DbResult r) : base("sv_server", parent_conn)
		{
			ReadFields(r);
		}

		public override void BuildFullState()
		{
			// Password and DefaultChannelId are not part of this state, so a change to only those
			// fields leaves kb as it was.
			kb = (((((((((((((((((((((ke(Id) + kf(Name)) + kf(Description)) + ke(MaxUsers)) + kf(DateCreated)) + ke(Port)) + ke(Active)) + ke(NoAnonymous)) + kf(HomepageUrl)) + ke(Register)) + ke(ListOnSvNetwork)) + ke(AnonRole)) + ke(RegRole)) + ke(DefaultQuality)) + ke(MaintenanceMode)) + kf(MaintenanceMessage)) + kf(MaintenanceAltServer)) + kf(Redirect)) + ke(RedirectActive)) + kf(DefaultCodec)) + kf(BannerUrl)) + kf(BannerLinkUrl)) + ke(BannerActive);
			kc = false;
		}

		public override void BuildKeyState()
		{
			// The key state is Id plus Name only. Two records with the same id and name give the
			// same key state whatever their other fields hold.
			ka = ke(Id) + kf(Name);
			kc = false;
		}

		public void ReadFields(DbResult r)
		{
			try
			{
				Id = r.fieldInt("id");
				MaxUsers = r.fieldInt("max_users");
				Name = r.fieldString("name");
				Description = r.fieldString("description");
				Password = r.fieldString("password");
				DateCreated = DbTools.stringToDate(r.fieldString("date_created"));
				Port = r.fieldInt("port");
				Active = r.fieldBool("active");
				NoAnonymous = r.fieldBool("no_anonymous");
				HomepageUrl = r.fieldString("homepage_url");
				Register = r.fieldBool("register");
				ListOnSvNetwork = r.fieldBool("list_on_svnetwork");
				AnonRole = r.fieldInt("anon_role");
				RegRole = r.fieldInt("reg_role");
				DefaultQuality = r.fieldInt("default_quality");
				DefaultCodec = r.fieldString("default_codec");
				MaintenanceMode = r.fieldBool("maintenance_mode");
				MaintenanceMessage = r.fieldString("maintenance_message");
				MaintenanceAltServer = r.fieldString("maintenance_alt_server");
				Redirect = r.fieldString("redirect");
				RedirectActive = r.fieldBool("redirect_active");
				BannerUrl = r.fieldString("banner_url");
				BannerLinkUrl = r.fieldString("banner_link_url");
				BannerActive = r.fieldBool("banner_active");
				DefaultChannelId = r.fieldInt("default_channel_id");
				// A stored limit of 0 or less is read as 1, so a loaded record always allows at
				// least one user. The clamp runs only here, not in SetField, Insert or Update.
				if (MaxUsers < 1)
				{
					MaxUsers = 1;
				}
				// Marks the record as matching the database, and is reached only when every field
				// was read.
				kc = true;
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				// Wrapping keeps only the message, so callers see a plain Exception and lose the
				// original type. The same pattern repeats in every method below.
				throw new Exception("Data_Server::readFields() : " + err.Message);
			}
		}

		public void SelectById(int db_id)
		{
			try
			{
				// The id is sent as a parameter rather than pasted into the SQL text.
				DbCommand cmd = jz.createCommand(SqlQueries.selectById());
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				DbResult r = jz.query(cmd);
				ReadFields(r);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::select() : " + err.Message);
			}
		}

		public int Insert()
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.insertSql());
				jz.addParameter(cmd, "max_users", System.Data.DbType.Int32, MaxUsers);
				jz.addParameter(cmd, "name", System.Data.DbType.String, Name);
				jz.addParameter(cmd, "description", System.Data.DbType.String, Description);
				jz.addParameter(cmd, "password", System.Data.DbType.String, Password);
				jz.addParameter(cmd, "date_created", System.Data.DbType.String, DbTools.dateToString(DateCreated));
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, Port);
				// bool2s output is bound as Int32, which matches how ReadFields reads these
				// columns back with fieldBool.
				jz.addParameter(cmd, "active", System.Data.DbType.Int32, DbTools.bool2s(Active));
				jz.addParameter(cmd, "no_anonymous", System.Data.DbType.Int32, DbTools.bool2s(NoAnonymous));
				jz.addParameter(cmd, "homepage_url", System.Data.DbType.String, HomepageUrl);
				jz.addParameter(cmd, "register", System.Data.DbType.Int32, DbTools.bool2s(Register));
				jz.addParameter(cmd, "list_on_svnetwork", System.Data.DbType.Int32, DbTools.bool2s(ListOnSvNetwork));
				jz.addParameter(cmd, "anon_role", System.Data.DbType.Int32, AnonRole);
				jz.addParameter(cmd, "reg_role", System.Data.DbType.Int32, RegRole);
				jz.addParameter(cmd, "default_quality", System.Data.DbType.Int32, DefaultQuality);
				jz.addParameter(cmd, "default_codec", System.Data.DbType.String, DefaultCodec);
				jz.addParameter(cmd, "maintenance_mode", System.Data.DbType.Int32, DbTools.bool2s(MaintenanceMode));
				jz.addParameter(cmd, "maintenance_message", System.Data.DbType.String, MaintenanceMessage);
				jz.addParameter(cmd, "maintenance_alt_server", System.Data.DbType.String, MaintenanceAltServer);
				jz.addParameter(cmd, "redirect", System.Data.DbType.String, Redirect);
				jz.addParameter(cmd, "redirect_active", System.Data.DbType.Int32, DbTools.bool2s(RedirectActive));
				jz.addParameter(cmd, "banner_url", System.Data.DbType.String, BannerUrl);
				jz.addParameter(cmd, "banner_link_url", System.Data.DbType.String, BannerLinkUrl);
				jz.addParameter(cmd, "banner_active", System.Data.DbType.Int32, DbTools.bool2s(BannerActive));
				jz.addParameter(cmd, "default_channel_id", System.Data.DbType.Int32, DefaultChannelId);
				jz.execute(cmd);
				kc = true;

				// The new id is looked up by name and port after the insert. The Id field itself
				// is not set here, so the caller must store the returned value before calling
				// Update.
				cmd = jz.createCommand(SqlQueries.selectIdSql());
				jz.addParameter(cmd, "name", System.Data.DbType.String, Name);
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, Port);
				return jz.queryValueInt(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::insert() : " + err.Message);
			}
		}

		public void Update()
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.updateSql());
				// Update is keyed by Id, so the record must hold a loaded or assigned id. With Id
				// still 0, the outcome depends on the update query.
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, Id);
				jz.addParameter(cmd, "max_users", System.Data.DbType.Int32, MaxUsers);
				jz.addParameter(cmd, "name", System.Data.DbType.String, Name);
				jz.addParameter(cmd, "description", System.Data.DbType.String, Description);
				jz.addParameter(cmd, "password", System.Data.DbType.String, Password);
				jz.addParameter(cmd, "date_created", System.Data.DbType.String, DbTools.dateToString(DateCreated));
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, Port);
				jz.addParameter(cmd, "active", System.Data.DbType.Int32, DbTools.bool2s(Active));
				jz.addParameter(cmd, "no_anonymous", System.Data.DbType.Int32, DbTools.bool2s(NoAnonymous));
				jz.addParameter(cmd, "homepage_url", System.Data.DbType.String, HomepageUrl);
				jz.addParameter(cmd, "register", System.Data.DbType.Int32, DbTools.bool2s(Register));
				jz.addParameter(cmd, "list_on_svnetwork", System.Data.DbType.Int32, DbTools.bool2s(ListOnSvNetwork));
				jz.addParameter(cmd, "anon_role", System.Data.DbType.Int32, AnonRole);
				jz.addParameter(cmd, "reg_role", System.Data.DbType.Int32, RegRole);
				jz.addParameter(cmd, "default_quality", System.Data.DbType.Int32, DefaultQuality);
				jz.addParameter(cmd, "default_codec", System.Data.DbType.String, DefaultCodec);
				jz.addParameter(cmd, "maintenance_mode", System.Data.DbType.Int32, DbTools.bool2s(MaintenanceMode));
				jz.addParameter(cmd, "maintenance_message", System.Data.DbType.String, MaintenanceMessage);
				jz.addParameter(cmd, "maintenance_alt_server", System.Data.DbType.String, MaintenanceAltServer);
				jz.addParameter(cmd, "redirect", System.Data.DbType.String, Redirect);
				jz.addParameter(cmd, "redirect_active", System.Data.DbType.Int32, DbTools.bool2s(RedirectActive));
				jz.addParameter(cmd, "banner_url", System.Data.DbType.String, BannerUrl);
				jz.addParameter(cmd, "banner_link_url", System.Data.DbType.String, BannerLinkUrl);
				jz.addParameter(cmd, "banner_active", System.Data.DbType.Int32, DbTools.bool2s(BannerActive));
				jz.addParameter(cmd, "default_channel_id", System.Data.DbType.Int32, DefaultChannelId);
				jz.execute(cmd);
				kc = true;
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::update() : " + err.Message);
			}
		}

		/// <summary>
		/// This deletes by the id given, not by this record's Id, and leaves the fields and kc
		/// untouched.
		/// </summary>
		public void DeleteById(int db_id)
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.deleteById());
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				jz.execute(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::delete() : " + err.Message);
			}
		}

		public bool ExistsByPort(int port)
		{
			// The instance overloads just pass on this record's own connection.
			return ExistsByPort(jz, port);
		}

		public static bool ExistsByPort(DbConn parent_conn, int port)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.selectExistsByPort());
				parent_conn.addParameter(cmd, "port", System.Data.DbType.Int32, port);
				int res = parent_conn.queryValueInt(cmd);
				// Any positive count from the query counts as existing, so duplicate rows still
				// give true.
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::exists() : " + err.Message);
			}
		}

		public bool ExistsByPortAndId(int port,int db_id)
		{
			return ExistsByPortAndId(jz, port, db_id);
		}

		public static bool ExistsByPortAndId(DbConn parent_conn, int port, int db_id)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.selectExistsByPortAndId());
				parent_conn.addParameter(cmd, "port", System.Data.DbType.Int32, port);
				parent_conn.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				int res = parent_conn.queryValueInt(cmd);
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::existsPort() : " + err.Message);
			}
		}

		public bool ExistsById(int db_id)
		{
			return ExistsById(jz, db_id);
		}

		public static bool ExistsById(DbConn parent_conn, int db_id)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.selectExistsById());
				parent_conn.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				int res = parent_conn.queryValueInt(cmd);
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::exists() : " + err.Message);
			}
		}

		/// <summary>
		/// Runs one statement over the whole table for every server and saves nothing on this
		/// record.
		/// </summary>
		public static void FixCodecs(DbConn parent_conn)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.fixCodecsSql());
				parent_conn.execute(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::fixCodecs() : " + err.Message);
			}
		}

		public static List<ServerRecord> LoadAll(DbConn parent_conn)
		{
			// On failure the exception is rethrown, so a partly filled list is never returned.
			List<ServerRecord> list = new List<ServerRecord>();
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.selectAll());
				DbResult r = parent_conn.query(cmd);
				// Each row goes through ReadFields, so one unreadable row aborts the whole load.
				while (!r.eof())
				{
					ServerRecord item = new ServerRecord(parent_conn, r);
					list.Add(item);
					r.nextRow();
				}
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.LogError(err);
				throw new Exception("Data_Server::getAll() : " + err.Message);
			}
			return list;
		}

		/// <summary>
		/// Keys follow the XML element names written by WriteXml, not the database columns.
		/// ListOnSvNetwork arrives as "list_on_svn", and unknown names are ignored without error.
		/// </summary>
		public override void SetField(string n, string v)
		{
			string text = n;
			switch (text)
			{
			case "id":
				Id = bdi(v);
				break;
			case "max_users":
				MaxUsers = bdi(v);
				break;
			case "name":
				Name = v;
				break;
			case "description":
				Description = v;
				break;
			case "password":
				// Password, URLs, codec and server names are trimmed. Name, Description and
				// MaintenanceMessage keep their whitespace as given.
				Password = v.Trim();
				break;
			case "date_created":
				// This reads the date text that WriteXml produces with ke(DateCreated), so the two
				// must stay in the same format.
				DateCreated = ke(v);
				break;
			case "port":
				Port = bdi(v);
				break;
			case "active":
				Active = bdj(v);
				break;
			case "no_anonymous":
				NoAnonymous = bdj(v);
				break;
			case "homepage_url":
				HomepageUrl = v.Trim();
				break;
			case "register":
				Register = bdj(v);
				break;
			case "list_on_svn":
				ListOnSvNetwork = bdj(v);
				break;
			case "anon_role":
				AnonRole = bdi(v);
				break;
			case "reg_role":
				RegRole = bdi(v);
				break;
			case "default_quality":
				DefaultQuality = bdi(v);
				break;
			case "default_codec":
				DefaultCodec = v.Trim();
				break;
			case "maintenance_mode":
				MaintenanceMode = bdj(v);
				break;
			case "maintenance_message":
				MaintenanceMessage = v;
				break;
			case "maintenance_alt_server":
				MaintenanceAltServer = v.Trim();
				break;
			case "redirect":
				Redirect = v.Trim();
				break;
			case "redirect_active":
				RedirectActive = bdj(v);
				break;
			case "banner_url":
				BannerUrl = v.Trim();
				break;
			case "banner_link_url":
				BannerLinkUrl = v.Trim();
				break;
			case "banner_active":
				BannerActive = bdj(v);
				break;
			case "default_channel_id":
				DefaultChannelId = bdi(v);
				break;
			}
		}

		public override void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString("id", Id.ToString());
			writer.WriteElementString("max_users", MaxUsers.ToString());
			writer.WriteElementString("name", Name);
			writer.WriteElementString("description", Description);
			writer.WriteElementString("password", Password);
			// Elements are written in the same order as the columns in ReadFields. SetField
			// matches by name, so the order does not matter for reading back.
			writer.WriteElementString("date_created", ke(DateCreated));
			writer.WriteElementString("port", Port.ToString());
			// bool.ToString writes "True" or "False", and SetField parses these back through bdj.
			writer.WriteElementString("active", Active.ToString());
			writer.WriteElementString("no_anonymous", NoAnonymous.ToString());
			writer.WriteElementString("homepage_url", HomepageUrl);
			writer.WriteElementString("register", Register.ToString());
			// The element name is "list_on_svn" to match SetField, which is not the same as the
			// "list_on_svnetwork" column.
			writer.WriteElementString("list_on_svn", ListOnSvNetwork.ToString());
			writer.WriteElementString("anon_role", AnonRole.ToString());
			writer.WriteElementString("reg_role", RegRole.ToString());
			writer.WriteElementString("default_quality", DefaultQuality.ToString());
			writer.WriteElementString("default_codec", DefaultCodec);
			writer.WriteElementString("maintenance_mode", MaintenanceMode.ToString());
			writer.WriteElementString("maintenance_message", MaintenanceMessage);
			writer.WriteElementString("maintenance_alt_server", MaintenanceAltServer);
			writer.WriteElementString("redirect", Redirect);
			writer.WriteElementString("redirect_active", RedirectActive.ToString());
			writer.WriteElementString("banner_url", BannerUrl);
			writer.WriteElementString("banner_link_url", BannerLinkUrl);
			writer.WriteElementString("banner_active", BannerActive.ToString());
			writer.WriteElementString("default_channel_id", DefaultChannelId.ToString());
		}
	}
}
