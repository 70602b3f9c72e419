namespace Data.Access
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Text;
	using System.Xml;
	using Quaravel.Database;
	using Quaravel.Server.Library;
	
	/// <summary>
	/// Database record of a chat channel and its settings (table sv_channel).
	/// </summary>
	public sealed partial class ChannelRecord : DbRecord
	{
		#region Public Constructors

		/// <summary>
		/// Creates an empty channel: strings start as "" and the creation date as
		/// DateTime.MinValue. The password field in particular must never be null, because the keys
		/// read lv.Length.
		/// </summary>
		public ChannelRecord(DbConn cn)
:
			base("sv_channel", /* template= */ cn)
		{
			ls = "";
			lt = "";
			lu = "";
			lv = "";
			lw = DateTime.MinValue;
			lx = "";
		}

		/// <summary>
		/// Loads the channel with this id. LoadById's result is discarded here, so a missing id
		/// leaves the default values in place.
		/// </summary>
		public ChannelRecord(DbConn cn, int id)
:
			base("sv_channel", /* template= */ cn)
		{
			ls = "";
			lt = "";
			lu = "";
			lv = "";
			lw = DateTime.MinValue;
			lx = "";
			this.LoadById(/* id= */ id);
		}

		public ChannelRecord(DbConn cn, DbResult res)
:
			base("sv_channel", /* template= */ cn)
		{
			ls = "";
			lt = "";
			lu = "";
			lv = "";
			lw = DateTime.MinValue;
			lx = "";
			this.ReadFields(/* res= */ res);
		}

		#endregion

		#region Public Methods

		public override void BuildSummaryKey()
		{
			FieldHelper.BuildSummaryKey(this);
		}

		public override void BuildFullKey()
		{
			FieldHelper.ComputeKey(this);
		}

		/// <summary>
		/// Builds the same field list as ComputeKey, but in place of the codec slot it puts the
		/// given string v, and it moves the codec after that. The server id and lq are left out, as
		/// they are in the stored keys.
		/// </summary>
		public string BuildKeyString(string v)
		{
			StringBuilder data__ = new StringBuilder();
			
			data__.Append(ke(/* v= */ lo));
			data__.Append(ke(/* v= */ lp));
			data__.Append(ke(/* v= */ lr));
			data__.Append(kf(/* v= */ ls));
			data__.Append(kf(/* v= */ lt));
			data__.Append(kf(/* v= */ lu));
			// Only whether a password is set goes into the key, not the password itself. An empty
			// string counts as no password.
			data__.Append(ke(/* v= */ (lv.Length > 0)));
			data__.Append(kf(/* v= */ lw));
			data__.Append(ke(/* v= */ ly));
			data__.Append(ke(/* v= */ lz));
			data__.Append(ke(/* v= */ ma));
			data__.Append(ke(/* v= */ mb));
			data__.Append(ke(/* v= */ mc));
			data__.Append(ke(/* v= */ md));
			data__.Append(ke(/* v= */ me));
			data__.Append(ke(/* v= */ mf));
			data__.Append(ke(/* v= */ mg));
			data__.Append(ke(/* v= */ mh));
			data__.Append(ke(/* v= */ a));
			data__.Append(ke(/* v= */ A));
			data__.Append(kf(/* v= */ v));
			data__.Append(kf(/* v= */ lx));
			data__.Append(ke(/* v= */ b));
			
			return data__.ToString();
		}

		/// <summary>
		/// Flags are stored as integers, and any non-zero value reads back as true.
		/// </summary>
		public void ReadFields(DbResult res)
		{
			try
			{
				lo = res.fieldInt("id");
				lp = res.fieldInt("parent_id");
				lq = res.fieldInt("server_id");
				lr = res.fieldInt("max_users");
				ls = res.fieldString("name");
				lt = res.fieldString("topic");
				lu = res.fieldString("description");
				lv = res.fieldString("password");
				lw = DbTools.stringToDate(/* s= */ res.fieldString("date_created"));
				lx = res.fieldString("codec");
				ly = res.fieldInt("quality");
				lz = res.fieldInt("admin_only") != 0;
				ma = res.fieldInt("no_anonymous") != 0;
				mb = res.fieldInt("no_temp_subchannels") != 0;
				mc = res.fieldInt("no_reg_subchannels") != 0;
				md = res.fieldInt("no_admin_subchannels") != 0;
				me = res.fieldInt("moderated") != 0;
				mf = res.fieldInt("hidden") != 0;
				mg = res.fieldInt("created_by");
				mh = res.fieldInt("type");
				this.a = res.fieldInt("time_to_live");
				this.A = res.fieldInt("position");
				this.b = res.fieldInt("role_id");
				kc = true;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::readFields() : " + err__.Message);
			}
		}

		/// <summary>
		/// Returns false without changing any field when there is no matching row, and true once
		/// the row has been read.
		/// </summary>
		public bool LoadById(int id)
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.b());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ id);
				DbResult res__ = jz.query(/* cmd= */ cmd__);
				if (res__.eof())
				{
					return false;
				}
				this.ReadFields(/* res= */ res__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::select() : " + err__.Message);
			}
			return true;
		}

		/// <summary>
		/// Inserts a new row in the database table.
		/// </summary>
		public int Insert()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.F());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lp);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ lq);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "max_users", /* type= */ DbType.Int32, /* value= */ lr);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ ls);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "topic", /* type= */ DbType.String, /* value= */ lt);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "description", /* type= */ DbType.String, /* value= */ lu);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "password", /* type= */ DbType.String, /* value= */ lv);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date_created", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ lw));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "codec", /* type= */ DbType.String, /* value= */ lx);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "quality", /* type= */ DbType.Int32, /* value= */ ly);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "admin_only", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lz));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_anonymous", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ma));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_temp_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mb));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_reg_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mc));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_admin_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ md));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "moderated", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ me));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "hidden", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mf));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "created_by", /* type= */ DbType.Int32, /* value= */ mg);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "type", /* type= */ DbType.Int32, /* value= */ mh);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "time_to_live", /* type= */ DbType.Int32, /* value= */ this.a);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "position", /* type= */ DbType.Int32, /* value= */ this.A);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "role_id", /* type= */ DbType.Int32, /* value= */ this.b);
				jz.execute(/* cmd= */ cmd__);
				this.kc = true;
				
				// The insert does not return the new id, so a second query looks it up by server,
				// parent and name. ExistsByNameUnderParent checks the same three columns.
				cmd__ = jz.createCommand(/* sql= */ SqlQueries.B());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ lq);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lp);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ ls);
				int ret__1 = jz.queryValueInt(/* cmd= */ cmd__)
;
				return ret__1;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::insert() : " + err__.Message);
			}
		}

		/// <summary>
		/// Update the database table with the current class values.
		/// </summary>
		public void Update()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.g());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ lo);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lp);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ lq);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "max_users", /* type= */ DbType.Int32, /* value= */ lr);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ ls);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "topic", /* type= */ DbType.String, /* value= */ lt);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "description", /* type= */ DbType.String, /* value= */ lu);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "password", /* type= */ DbType.String, /* value= */ lv);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date_created", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ lw));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "codec", /* type= */ DbType.String, /* value= */ lx);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "quality", /* type= */ DbType.Int32, /* value= */ ly);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "admin_only", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lz));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_anonymous", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ma));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_temp_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mb));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_reg_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mc));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_admin_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ md));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "moderated", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ me));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "hidden", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mf));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "created_by", /* type= */ DbType.Int32, /* value= */ mg);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "type", /* type= */ DbType.Int32, /* value= */ mh);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "time_to_live", /* type= */ DbType.Int32, /* value= */ this.a);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "position", /* type= */ DbType.Int32, /* value= */ this.A);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "role_id", /* type= */ DbType.Int32, /* value= */ this.b);
				jz.execute(/* cmd= */ cmd__);
				this.kc = true;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::update() : " + err__.Message);
			}
		}

		/// <summary>
		/// Replaces one codec and quality pair with another for a whole server in a single
		/// statement.
		/// </summary>
		public static void ReplaceCodec(DbConn cn, int server_id, string codec, int quality, string codec_new, int quality_new)
		{
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.h());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "codec", /* type= */ DbType.String, /* value= */ codec);
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "quality", /* type= */ DbType.Int32, /* value= */ quality);
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "codec_new", /* type= */ DbType.String, /* value= */ codec_new);
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "quality_new", /* type= */ DbType.Int32, /* value= */ quality_new);
				cn.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::replaceCodec() : " + err__.Message);
			}
		}

		/// <summary>
		/// Runs one statement over every channel with no parameters, so it is not limited to any
		/// one server.
		/// </summary>
		public static void FixCodecs(DbConn cn)
		{
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.G());
				cn.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::fixCodecs() : " + err__.Message);
			}
		}

		/// <summary>
		/// Delete the current row from the database table.
		/// </summary>
		public void Delete()
		{
			DeleteById(/* cn= */ this.jz, /* id= */ this.lo);
		}

		public static void DeleteById(DbConn cn, int id)
		{
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.E());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ id);
				cn.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::delete() : " + err__.Message);
			}
		}

		/// <summary>
		/// Removes every channel of the server in one statement.
		/// </summary>
		public static void DeleteForServer(DbConn cn, int server_id)
		{
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.f());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				cn.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::deleteForServer() : " + err__.Message);
			}
		}

		/// <summary>
		/// Does not look at this record's own values; it only passes the arguments on using this
		/// record's connection.
		/// </summary>
		public bool ExistsByName(int server_id, int parent_id, string name)
		{
			return ExistsByNameUnderParent(/* c= */ jz, /* server_id= */ server_id, /* parent_id= */ parent_id, /* name= */ name);
		}

		public static bool ExistsByNameUnderParent(DbConn c, int server_id, int parent_id, string name)
		{
			try
			{
				DbCommand cmd__ = c.createCommand(/* sql= */ SqlQueries.d());
				c.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ name);
				c.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ parent_id);
				c.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				int ret__2 = c.queryValueInt(/* cmd= */ cmd__);
				return ret__2 > 0;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::exists() : " + err__.Message);
			}
		}

		/// <summary>
		/// True only when the channel id exists and belongs to the given server.
		/// </summary>
		public static bool ExistsInServer(DbConn c, int server_id, int id)
		{
			try
			{
				DbCommand cmd__ = c.createCommand(/* sql= */ SqlQueries.D());
				c.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ id);
				c.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				int ret__3 = c.queryValueInt(/* cmd= */ cmd__);
				return ret__3 > 0;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::exists() : " + err__.Message);
			}
		}

		public static bool ExistsById(DbConn c, int id)
		{
			try
			{
				DbCommand cmd__ = c.createCommand(/* sql= */ SqlQueries.e());
				c.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ id);
				int ret__4 = c.queryValueInt(/* cmd= */ cmd__);
				return ret__4 > 0;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::exists() : " + err__.Message);
			}
		}

		public static List<ChannelRecord> GetAll(DbConn cn)
		{
			List<ChannelRecord> list__ = new List<ChannelRecord>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.c());
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					ChannelRecord data__ = new ChannelRecord(/* cn= */ cn, /* res= */ res__);
					list__.Add(/* item= */ data__);
					res__.nextRow();
				}
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::getAll() : " + err__.Message);
			}
			return list__;
		}

		public static List<ChannelRecord> GetAllForServer(DbConn cn, int server_id)
		{
			List<ChannelRecord> list__ = new List<ChannelRecord>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.C());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					ChannelRecord data__ = new ChannelRecord(/* cn= */ cn, /* res= */ res__);
					list__.Add(/* item= */ data__);
					res__.nextRow();
				}
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Channel::getAllForServer() : " + err__.Message);
			}
			return list__;
		}

		public override void SetField(string name, string param)
		{
			FieldHelper.AssignField(this, /* name= */ name, /* param= */ param);
		}

		public override void WriteXml(XmlWriter writer)
		{
			FieldHelper.WriteXmlFields(this, /* writer= */ writer);
		}

		#endregion

		#region Internal Classes

		internal class FieldHelper
		{
			#region Private Methods

			/// <summary>
			/// The summary key holds only a subset of the fields: id, parent, name, topic, whether
			/// a password is set, quality, several flags, type, position and codec. A change to any
			/// other field leaves ka the same. It is stored in ka, while the full key goes in kb.
			/// </summary>
			internal static void BuildSummaryKey(object this_)
			{
				StringBuilder data__ = new StringBuilder();
				
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lo));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lp));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).ls));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lt));
				data__.Append(((DbRecord)this_).ke((((ChannelRecord)this_).lv.Length > 0)));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).ly));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lz));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).ma));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mf));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).me));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mh));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).A));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lx));
				
				((DbRecord)this_).ka = data__.ToString();
				((DbRecord)this_).kc = false;
			}

			/// <summary>
			/// Holds the same fields in the same order as BuildKeyString, with the stored codec in
			/// the slot where that method puts v.
			/// </summary>
			internal static void ComputeKey(object this_)
			{
				StringBuilder data__ = new StringBuilder();
				
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lo));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lp));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lr));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).ls));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lt));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lu));
				data__.Append(((DbRecord)this_).ke((((ChannelRecord)this_).lv.Length > 0)));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lw));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).ly));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).lz));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).ma));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mb));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mc));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).md));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).me));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mf));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mg));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).mh));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).a));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).A));
				data__.Append(((DbRecord)this_).kf(((ChannelRecord)this_).lx));
				data__.Append(((DbRecord)this_).ke(((ChannelRecord)this_).b));
				
				((DbRecord)this_).kb = data__.ToString();
				((DbRecord)this_).kc = false;
			}

			/// <summary>
			/// Names that do not match any case are ignored. The name, password and codec are
			/// trimmed; the topic and description are kept exactly as given.
			/// </summary>
			internal static void AssignField(object this_, string name, string param)
			{
				switch (name)
				{
					case "id":
						((ChannelRecord)this_).lo = ((DbRecord)this_).bdi(param);
						break;

					case "parent_id":
						((ChannelRecord)this_).lp = ((DbRecord)this_).bdi(param);
						break;

					case "server_id":
						((ChannelRecord)this_).lq = ((DbRecord)this_).bdi(param);
						break;

					case "max_users":
						((ChannelRecord)this_).lr = ((DbRecord)this_).bdi(param);
						break;

					case "name":
						((ChannelRecord)this_).ls = param.Trim();
						break;

					case "topic":
						((ChannelRecord)this_).lt = param;
						break;

					case "description":
						((ChannelRecord)this_).lu = param;
						break;

					case "password":
						((ChannelRecord)this_).lv = param.Trim();
						break;

					case "date_created":
						((ChannelRecord)this_).lw = ((DbRecord)this_).ke(param);
						break;

					case "codec":
						((ChannelRecord)this_).lx = param.Trim();
						break;

					case "quality":
						((ChannelRecord)this_).ly = ((DbRecord)this_).bdi(param);
						break;

					// Flags are parsed with bdj and integers with bdi; which one applies must
					// agree with how each column is typed.
					case "admin_only":
						((ChannelRecord)this_).lz = ((DbRecord)this_).bdj(param);
						break;

					case "no_anonymous":
						((ChannelRecord)this_).ma = ((DbRecord)this_).bdj(param);
						break;

					case "no_temp_subchannels":
						((ChannelRecord)this_).mb = ((DbRecord)this_).bdj(param);
						break;

					case "no_reg_subchannels":
						((ChannelRecord)this_).mc = ((DbRecord)this_).bdj(param);
						break;

					case "no_admin_subchannels":
						((ChannelRecord)this_).md = ((DbRecord)this_).bdj(param);
						break;

					case "moderated":
						((ChannelRecord)this_).me = ((DbRecord)this_).bdj(param);
						break;

					case "hidden":
						((ChannelRecord)this_).mf = ((DbRecord)this_).bdj(param);
						break;

					case "created_by":
						((ChannelRecord)this_).mg = ((DbRecord)this_).bdi(param);
						break;

					case "type":
						((ChannelRecord)this_).mh = ((DbRecord)this_).bdi(param);
						break;

					case "time_to_live":
						((ChannelRecord)this_).a = ((DbRecord)this_).bdi(param);
						break;

					case "position":
						((ChannelRecord)this_).A = ((DbRecord)this_).bdi(param);
						break;

					case "role_id":
						((ChannelRecord)this_).b = ((DbRecord)this_).bdi(param);
						break;

				}
			}

			/// <summary>
			/// Flags are written with bool.ToString(), which gives "True" or "False". Reading them
			/// back relies on bdj accepting that form. The password is written out in the XML along
			/// with the other fields.
			/// </summary>
			internal static void WriteXmlFields(object this_, XmlWriter writer)
			{
				writer.WriteElementString("id", ((ChannelRecord)this_).lo.ToString());
				writer.WriteElementString("parent_id", ((ChannelRecord)this_).lp.ToString());
				writer.WriteElementString("server_id", ((ChannelRecord)this_).lq.ToString());
				writer.WriteElementString("max_users", ((ChannelRecord)this_).lr.ToString());
				writer.WriteElementString("name", ((ChannelRecord)this_).ls);
				writer.WriteElementString("topic", ((ChannelRecord)this_).lt);
				writer.WriteElementString("description", ((ChannelRecord)this_).lu);
				writer.WriteElementString("password", ((ChannelRecord)this_).lv);
				writer.WriteElementString("date_created", ((DbRecord)this_).ke(((ChannelRecord)this_).lw));
				writer.WriteElementString("codec", ((ChannelRecord)this_).lx);
				writer.WriteElementString("quality", ((ChannelRecord)this_).ly.ToString());
				writer.WriteElementString("admin_only", ((ChannelRecord)this_).lz.ToString());
				writer.WriteElementString("no_anonymous", ((ChannelRecord)this_).ma.ToString());
				writer.WriteElementString("no_temp_subchannels", ((ChannelRecord)this_).mb.ToString());
				writer.WriteElementString("no_reg_subchannels", ((ChannelRecord)this_).mc.ToString());
				writer.WriteElementString("no_admin_subchannels", ((ChannelRecord)this_).md.ToString());
				writer.WriteElementString("moderated", ((ChannelRecord)this_).me.ToString());
				writer.WriteElementString("hidden", ((ChannelRecord)this_).mf.ToString());
				writer.WriteElementString("created_by", ((ChannelRecord)this_).mg.ToString());
				writer.WriteElementString("type", ((ChannelRecord)this_).mh.ToString());
				writer.WriteElementString("time_to_live", ((ChannelRecord)this_).a.ToString());
				writer.WriteElementString("position", ((ChannelRecord)this_).A.ToString());
				writer.WriteElementString("role_id", ((ChannelRecord)this_).b.ToString());
			}

			#endregion
		}

		#endregion
	}
}
