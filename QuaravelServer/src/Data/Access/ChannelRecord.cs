namespace ServerCore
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
	public sealed partial class Channel2 : DbRecord
	{
		public int ll;
		public int lm;
		public int ln;
		public int lo;
		public string lp;
		public string lq;
		public string lr;
		public string ls;
		public DateTime lt;
		public string lu;
		public int lv;
		public bool lw;
		public bool lx;
		public bool ly;
		public bool lz;
		public bool ma;
		public bool mb;
		public bool mc;
		public int md;
		public int me;
		public int a;
		public int A;
		public int b;

		#region Public Constructors

		/// <summary>
		/// Creates an empty channel: strings start as "" and the creation date as
		/// DateTime.MinValue. The password field in particular must never be null, because the keys
		/// read ls.Length.
		/// </summary>
		public Channel2(DbConn cn)
:
			base("sv_channel", /* template= */ cn)
		{
			lp = "";
			lq = "";
			lr = "";
			ls = "";
			lt = DateTime.MinValue;
			lu = "";
		}

		/// <summary>
		/// Loads the channel with this id. LoadById's result is discarded here, so a missing id
		/// leaves the default values in place.
		/// </summary>
		public Channel2(DbConn cn, int id)
:
			base("sv_channel", /* template= */ cn)
		{
			lp = "";
			lq = "";
			lr = "";
			ls = "";
			lt = DateTime.MinValue;
			lu = "";
			this.LoadById(/* id= */ id);
		}

		public Channel2(DbConn cn, DbResult res)
:
			base("sv_channel", /* template= */ cn)
		{
			lp = "";
			lq = "";
			lr = "";
			ls = "";
			lt = DateTime.MinValue;
			lu = "";
			this.ReadFields(/* res= */ res);
		}

		#endregion

		#region Public Methods

		public override void BuildXml()
		{
			FieldHelper.BuildSummaryKey(this);
		}

		public override void BuildSql()
		{
			FieldHelper.ComputeKey(this);
		}

		/// <summary>
		/// Builds the same field list as ComputeKey, but in place of the codec slot it puts the
		/// given string v, and it moves the codec after that. The server id and ln are left out, as
		/// they are in the stored keys.
		/// </summary>
		public string BuildKeyString(string v)
		{
			StringBuilder data__ = new StringBuilder();
			
			data__.Append(ke(/* v= */ ll));
			data__.Append(ke(/* v= */ lm));
			data__.Append(ke(/* v= */ lo));
			data__.Append(kf(/* v= */ lp));
			data__.Append(kf(/* v= */ lq));
			data__.Append(kf(/* v= */ lr));
			// Only whether a password is set goes into the key, not the password itself. An empty
			// string counts as no password.
			data__.Append(ke(/* v= */ (ls.Length > 0)));
			data__.Append(kf(/* v= */ lt));
			data__.Append(ke(/* v= */ lv));
			data__.Append(ke(/* v= */ lw));
			data__.Append(ke(/* v= */ lx));
			data__.Append(ke(/* v= */ ly));
			data__.Append(ke(/* v= */ lz));
			data__.Append(ke(/* v= */ ma));
			data__.Append(ke(/* v= */ mb));
			data__.Append(ke(/* v= */ mc));
			data__.Append(ke(/* v= */ md));
			data__.Append(ke(/* v= */ me));
			data__.Append(ke(/* v= */ a));
			data__.Append(ke(/* v= */ A));
			data__.Append(kf(/* v= */ v));
			data__.Append(kf(/* v= */ lu));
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
				ll = res.fieldInt("id");
				lm = res.fieldInt("parent_id");
				ln = res.fieldInt("server_id");
				lo = res.fieldInt("max_users");
				lp = res.fieldString("name");
				lq = res.fieldString("topic");
				lr = res.fieldString("description");
				ls = res.fieldString("password");
				lt = DbTools.stringToDate(/* s= */ res.fieldString("date_created"));
				lu = res.fieldString("codec");
				lv = res.fieldInt("quality");
				lw = res.fieldInt("admin_only") != 0;
				lx = res.fieldInt("no_anonymous") != 0;
				ly = res.fieldInt("no_temp_subchannels") != 0;
				lz = res.fieldInt("no_reg_subchannels") != 0;
				ma = res.fieldInt("no_admin_subchannels") != 0;
				mb = res.fieldInt("moderated") != 0;
				mc = res.fieldInt("hidden") != 0;
				md = res.fieldInt("created_by");
				me = res.fieldInt("type");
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
		public int mi()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.F());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lm);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ ln);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "max_users", /* type= */ DbType.Int32, /* value= */ lo);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ lp);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "topic", /* type= */ DbType.String, /* value= */ lq);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "description", /* type= */ DbType.String, /* value= */ lr);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "password", /* type= */ DbType.String, /* value= */ ls);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date_created", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ lt));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "codec", /* type= */ DbType.String, /* value= */ lu);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "quality", /* type= */ DbType.Int32, /* value= */ lv);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "admin_only", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lw));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_anonymous", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lx));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_temp_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ly));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_reg_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lz));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_admin_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ma));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "moderated", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mb));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "hidden", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mc));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "created_by", /* type= */ DbType.Int32, /* value= */ md);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "type", /* type= */ DbType.Int32, /* value= */ me);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "time_to_live", /* type= */ DbType.Int32, /* value= */ this.a);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "position", /* type= */ DbType.Int32, /* value= */ this.A);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "role_id", /* type= */ DbType.Int32, /* value= */ this.b);
				jz.execute(/* cmd= */ cmd__);
				this.kc = true;
				
				// The insert does not return the new id, so a second query looks it up by server,
				// parent and name. ExistsByNameUnderParent checks the same three columns.
				cmd__ = jz.createCommand(/* sql= */ SqlQueries.B());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ ln);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lm);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ lp);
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
		public void j()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.g());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "id", /* type= */ DbType.Int32, /* value= */ ll);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "parent_id", /* type= */ DbType.Int32, /* value= */ lm);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ ln);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "max_users", /* type= */ DbType.Int32, /* value= */ lo);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "name", /* type= */ DbType.String, /* value= */ lp);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "topic", /* type= */ DbType.String, /* value= */ lq);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "description", /* type= */ DbType.String, /* value= */ lr);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "password", /* type= */ DbType.String, /* value= */ ls);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date_created", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ lt));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "codec", /* type= */ DbType.String, /* value= */ lu);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "quality", /* type= */ DbType.Int32, /* value= */ lv);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "admin_only", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lw));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_anonymous", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lx));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_temp_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ly));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_reg_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ lz));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "no_admin_subchannels", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ ma));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "moderated", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mb));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "hidden", /* type= */ DbType.Int32, /* value= */ DbTools.bool2s(/* b= */ mc));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "created_by", /* type= */ DbType.Int32, /* value= */ md);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "type", /* type= */ DbType.Int32, /* value= */ me);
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
		public static void mg(DbConn cn, int server_id, string codec, int quality, string codec_new, int quality_new)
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
		public static void CheckIntegrity(DbConn cn)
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
			Delete(/* cn= */ this.jz, /* id= */ this.ll);
		}

		public static void Delete(DbConn cn, int id)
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
		public static void mg(DbConn cn, int server_id)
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
		public static bool mg(DbConn c, int server_id, int id)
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

		public static bool bdn(DbConn c, int id)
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

		public static List<Channel2> GetAll(DbConn cn)
		{
			List<Channel2> list__ = new List<Channel2>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.c());
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					Channel2 data__ = new Channel2(/* cn= */ cn, /* res= */ res__);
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

		public static List<Channel2> bdo(DbConn cn, int server_id)
		{
			List<Channel2> list__ = new List<Channel2>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.C());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					Channel2 data__ = new Channel2(/* cn= */ cn, /* res= */ res__);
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

		public override void SetValue(string name, string param)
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
				
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).ll));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lm));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lp));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lq));
				data__.Append(((DbRecord)this_).ke((((Channel2)this_).ls.Length > 0)));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lv));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lw));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lx));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).mc));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).mb));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).me));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).A));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lu));
				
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
				
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).ll));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lm));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lo));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lp));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lq));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lr));
				data__.Append(((DbRecord)this_).ke((((Channel2)this_).ls.Length > 0)));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lt));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lv));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lw));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lx));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).ly));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).lz));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).ma));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).mb));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).mc));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).md));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).me));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).a));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).A));
				data__.Append(((DbRecord)this_).kf(((Channel2)this_).lu));
				data__.Append(((DbRecord)this_).ke(((Channel2)this_).b));
				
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
						((Channel2)this_).ll = ((DbRecord)this_).bdi(param);
						break;

					case "parent_id":
						((Channel2)this_).lm = ((DbRecord)this_).bdi(param);
						break;

					case "server_id":
						((Channel2)this_).ln = ((DbRecord)this_).bdi(param);
						break;

					case "max_users":
						((Channel2)this_).lo = ((DbRecord)this_).bdi(param);
						break;

					case "name":
						((Channel2)this_).lp = param.Trim();
						break;

					case "topic":
						((Channel2)this_).lq = param;
						break;

					case "description":
						((Channel2)this_).lr = param;
						break;

					case "password":
						((Channel2)this_).ls = param.Trim();
						break;

					case "date_created":
						((Channel2)this_).lt = ((DbRecord)this_).ke(param);
						break;

					case "codec":
						((Channel2)this_).lu = param.Trim();
						break;

					case "quality":
						((Channel2)this_).lv = ((DbRecord)this_).bdi(param);
						break;

					// Flags are parsed with bdj and integers with bdi; which one applies must
					// agree with how each column is typed.
					case "admin_only":
						((Channel2)this_).lw = ((DbRecord)this_).bdj(param);
						break;

					case "no_anonymous":
						((Channel2)this_).lx = ((DbRecord)this_).bdj(param);
						break;

					case "no_temp_subchannels":
						((Channel2)this_).ly = ((DbRecord)this_).bdj(param);
						break;

					case "no_reg_subchannels":
						((Channel2)this_).lz = ((DbRecord)this_).bdj(param);
						break;

					case "no_admin_subchannels":
						((Channel2)this_).ma = ((DbRecord)this_).bdj(param);
						break;

					case "moderated":
						((Channel2)this_).mb = ((DbRecord)this_).bdj(param);
						break;

					case "hidden":
						((Channel2)this_).mc = ((DbRecord)this_).bdj(param);
						break;

					case "created_by":
						((Channel2)this_).md = ((DbRecord)this_).bdi(param);
						break;

					case "type":
						((Channel2)this_).me = ((DbRecord)this_).bdi(param);
						break;

					case "time_to_live":
						((Channel2)this_).a = ((DbRecord)this_).bdi(param);
						break;

					case "position":
						((Channel2)this_).A = ((DbRecord)this_).bdi(param);
						break;

					case "role_id":
						((Channel2)this_).b = ((DbRecord)this_).bdi(param);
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
				writer.WriteElementString("id", ((Channel2)this_).ll.ToString());
				writer.WriteElementString("parent_id", ((Channel2)this_).lm.ToString());
				writer.WriteElementString("server_id", ((Channel2)this_).ln.ToString());
				writer.WriteElementString("max_users", ((Channel2)this_).lo.ToString());
				writer.WriteElementString("name", ((Channel2)this_).lp);
				writer.WriteElementString("topic", ((Channel2)this_).lq);
				writer.WriteElementString("description", ((Channel2)this_).lr);
				writer.WriteElementString("password", ((Channel2)this_).ls);
				writer.WriteElementString("date_created", ((DbRecord)this_).ke(((Channel2)this_).lt));
				writer.WriteElementString("codec", ((Channel2)this_).lu);
				writer.WriteElementString("quality", ((Channel2)this_).lv.ToString());
				writer.WriteElementString("admin_only", ((Channel2)this_).lw.ToString());
				writer.WriteElementString("no_anonymous", ((Channel2)this_).lx.ToString());
				writer.WriteElementString("no_temp_subchannels", ((Channel2)this_).ly.ToString());
				writer.WriteElementString("no_reg_subchannels", ((Channel2)this_).lz.ToString());
				writer.WriteElementString("no_admin_subchannels", ((Channel2)this_).ma.ToString());
				writer.WriteElementString("moderated", ((Channel2)this_).mb.ToString());
				writer.WriteElementString("hidden", ((Channel2)this_).mc.ToString());
				writer.WriteElementString("created_by", ((Channel2)this_).md.ToString());
				writer.WriteElementString("type", ((Channel2)this_).me.ToString());
				writer.WriteElementString("time_to_live", ((Channel2)this_).a.ToString());
				writer.WriteElementString("position", ((Channel2)this_).A.ToString());
				writer.WriteElementString("role_id", ((Channel2)this_).b.ToString());
			}

			#endregion
		}

		#endregion
	}
}
