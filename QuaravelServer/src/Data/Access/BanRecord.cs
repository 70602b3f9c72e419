/*
 * Loads, saves and lists IP bans keyed by a server id plus an address. Each statement comes from
 * SqlQueries and gets named parameters bound on the record's own connection jz or on a DbConn
 * passed in. Rows become objects only through ReadFields, which the row constructor and the static
 * list methods call while they walk a result with eof and nextRow. Each database method logs a
 * failure through SvServer.aox and then throws a new Exception whose message names the operation.
 * kc is set after a load, insert or update and cleared when BuildSql or BuildXml runs.
 */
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
	/// Database record of an IP address banned from a server (table sv_ban).
	/// </summary>
	public sealed partial class Bans : DbRecord
	{
		/// <summary>
		/// The six fields hold, in order, the columns server_id, ip, date, banned_by, reason and
		/// endtime; ky together with kz is the key that SelectByKey, lg and le look rows up by.
		/// </summary>
		public int ky;
		public string kz;
		public DateTime la;
		public int lb;
		public string lc;
		public DateTime ld;

		#region Public Constructors

		/// <summary>
		/// Blank ban: both strings start empty and both dates start at DateTime.MinValue, so no
		/// field is null before it is first assigned.
		/// </summary>
		public Bans(DbConn cn)
:
			base("sv_ban", /* template= */ cn)
		{
			kz = "";
			la = DateTime.MinValue;
			lc = "";
			ld = DateTime.MinValue;
		}

		/// <summary>
		/// Fills the fields from the current row of res without moving the cursor; the caller
		/// advances it, as the list methods do with nextRow.
		/// </summary>
		public Bans(DbConn cn, DbResult res)
:
			base("sv_ban", /* template= */ cn)
		{
			kz = "";
			la = DateTime.MinValue;
			lc = "";
			ld = DateTime.MinValue;
			this.ReadFields(/* res= */ res);
		}

		/// <summary>
		/// Loads this server's ban for the address at once; a failed query escapes the constructor
		/// as the exception SelectByKey throws.
		/// </summary>
		public Bans(DbConn cn, int server_id, string ipaddress)
:
			base("sv_ban", /* template= */ cn)
		{
			kz = "";
			la = DateTime.MinValue;
			lc = "";
			ld = DateTime.MinValue;
			this.SelectByKey(/* server_id= */ server_id, /* ipaddress= */ ipaddress);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Unlike BuildXml, this rebuilds the key string before it clears kc.
		/// </summary>
		public override void BuildSql()
		{
			FieldHelper.ComputeKey(this);
		}

		public override void BuildXml()
		{
			FieldHelper.ClearDirty(this);
		}

		/// <summary>
		/// Both dates are stored as strings and parsed with DbTools.stringToDate. The catch
		/// rethrows a plain Exception that carries only the original message, prefixed with the
		/// operation name.
		/// </summary>
		public void ReadFields(DbResult res)
		{
			try
			{
				this.ky = res.fieldInt("server_id");
				this.kz = res.fieldString("ip");
				this.la = DbTools.stringToDate(/* s= */ res.fieldString("date"));
				this.lb = res.fieldInt("banned_by");
				this.lc = res.fieldString("reason");
				this.ld = DbTools.stringToDate(/* s= */ res.fieldString("endtime"));
				this.kc = true;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::readFields() : " + err__.Message);
			}
		}

		/// <summary>
		/// Parameters are bound by name, so the order of the two calls need not follow the order of
		/// the placeholders in the SQL text.
		/// </summary>
		public void SelectByKey(int server_id, string ipaddress)
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.aqt());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "ip", /* type= */ DbType.String, /* value= */ ipaddress);
				DbResult res__ = jz.query(/* cmd= */ cmd__);
				this.ReadFields(/* res= */ res__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::select() : " + err__.Message);
			}
		}

		/// <summary>
		/// Insert: binds all six fields, turning the dates into strings with DbTools.dateToString,
		/// then sets kc.
		/// </summary>
		public void I()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.aqu());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ this.ky);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "ip", /* type= */ DbType.String, /* value= */ this.kz);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ this.la));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "banned_by", /* type= */ DbType.Int32, /* value= */ this.lb);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "reason", /* type= */ DbType.String, /* value= */ this.lc);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "endtime", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ this.ld));
				jz.execute(/* cmd= */ cmd__);
				this.kc = true;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::insert() : " + err__.Message);
			}
		}

		/// <summary>
		/// banned_by is the only field not bound, so a change to lb is never written by this
		/// method.
		/// </summary>
		public void Update()
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.aqv());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ this.ky);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "ip", /* type= */ DbType.String, /* value= */ this.kz);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "date", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ this.la));
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "reason", /* type= */ DbType.String, /* value= */ this.lc);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "endtime", /* type= */ DbType.String, /* value= */ DbTools.dateToString(/* d= */ this.ld));
				jz.execute(/* cmd= */ cmd__);
				this.kc = true;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::update() : " + err__.Message);
			}
		}

		/// <summary>
		/// Deletes the row for this object's own ky and kz; the object's fields stay as they were.
		/// </summary>
		public void deleteBan()
		{
			this.lg(this.ky, /* ipaddress= */ this.kz);
		}

		public void lg(int server_id, string ipaddress)
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.aqw());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "ip", /* type= */ DbType.String, /* value= */ ipaddress);
				jz.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::delete() : " + err__.Message);
			}
		}

		/// <summary>
		/// Runs a count query and compares the result with zero: a count of 1 or 2 returns true,
		/// and 0 returns false.
		/// </summary>
		public bool le(int server_id, string ipaddress)
		{
			try
			{
				DbCommand cmd__ = jz.createCommand(/* sql= */ SqlQueries.aqy());
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				jz.addParameter(/* cmd= */ cmd__, /* name= */ "ip", /* type= */ DbType.String, /* value= */ ipaddress);
				int ret__0 = jz.queryValueInt(/* cmd= */ cmd__);
				return ret__0 > 0;
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::exists() : " + err__.Message);
			}
		}

		/// <summary>
		/// Builds one Bans per row of the server's result, each sharing cn; an empty result gives
		/// an empty list, not null.
		/// </summary>
		public static List<Bans> get(DbConn cn, int server_id)
		{
			List<Bans> list__ = new List<Bans>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.aqz());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					Bans data__ = new Bans(/* cn= */ cn, /* res= */ res__);
					list__.Add(/* item= */ data__);
					res__.nextRow();
				}
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::getAllForServer() : " + err__.Message);
			}
			return list__;
		}

		/// <summary>
		/// The current local time goes in as the endtime parameter, formatted by
		/// DbTools.dateToString, so the rows returned depend on the clock at the moment of the
		/// call.
		/// </summary>
		public static List<Bans> getRestricted(DbConn cn, int server_id)
		{
			List<Bans> list__ = new List<Bans>();
			try
			{
				string sDateNow__ = DbTools.dateToString(/* d= */ DateTime.Now);
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.a());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "endtime", /* type= */ DbType.String, /* value= */ sDateNow__);
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					Bans data__ = new Bans(/* cn= */ cn, /* res= */ res__);
					list__.Add(/* item= */ data__);
					res__.nextRow();
				}
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::getAllForServer() : " + err__.Message);
			}
			return list__;
		}

		/// <summary>
		/// Same row loop as get, but with no parameter, so the bans of every server come back.
		/// </summary>
		public static List<Bans> GetAll(DbConn cn)
		{
			List<Bans> list__ = new List<Bans>();
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.A());
				DbResult res__ = cn.query(/* cmd= */ cmd__);
				while (!res__.eof())
				{
					Bans data__ = new Bans(/* cn= */ cn, /* res= */ res__);
					list__.Add(/* item= */ data__);
					res__.nextRow();
				}
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::getAll() : " + err__.Message);
			}
			return list__;
		}

		/// <summary>
		/// Removes every ban for the server in one statement. The loaded Bans objects are not
		/// touched.
		/// </summary>
		public static void bdl(DbConn cn, int server_id)
		{
			try
			{
				DbCommand cmd__ = cn.createCommand(/* sql= */ SqlQueries.aqx());
				cn.addParameter(/* cmd= */ cmd__, /* name= */ "server_id", /* type= */ DbType.Int32, /* value= */ server_id);
				cn.execute(/* cmd= */ cmd__);
			}
			catch (Exception err__)
			{
				SvServer.aox(/* err= */ err__);
				throw new Exception("Data_Ban::deleteForServer() : " + err__.Message);
			}
		}
		
		/// <summary>
		/// A name that matches no case in AssignField changes nothing.
		/// </summary>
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
			/// Appends the six encoded fields in declaration order into kb and clears kc;
			/// reordering these lines changes every key string produced.
			/// </summary>
			internal static void ComputeKey(object this_)
			{
				StringBuilder data__ = new StringBuilder();
				
				data__.Append(((DbRecord)this_).ke(((Bans)this_).ky));
				data__.Append(((DbRecord)this_).kf(((Bans)this_).kz));
				data__.Append(((DbRecord)this_).kf(((Bans)this_).la));
				data__.Append(((DbRecord)this_).ke(((Bans)this_).lb));
				data__.Append(((DbRecord)this_).kf(((Bans)this_).lc));
				data__.Append(((DbRecord)this_).kf(((Bans)this_).ld));
				
				((DbRecord)this_).kb = data__.ToString();
				((DbRecord)this_).kc = false;
			}

			internal static void ClearDirty(object this_)
			{
				((DbRecord)this_).kc = false;
			}

			/// <summary>
			/// The keys are the XML element names from WriteXmlFields, not the column names: the
			/// address arrives as ipaddress, while the column is ip. The address is trimmed, the
			/// reason is stored as given, and the ints and dates are converted through bdi and ke.
			/// </summary>
			internal static void AssignField(object this_, string name, string param)
			{
				switch (name)
				{
					case "server_id":
						((Bans)this_).ky = ((DbRecord)this_).bdi(param);
						break;

					case "ipaddress":
						((Bans)this_).kz = param.Trim();
						break;

					case "date":
						((Bans)this_).la = ((DbRecord)this_).ke(param);
						break;

					case "banned_by":
						((Bans)this_).lb = ((DbRecord)this_).bdi(param);
						break;

					case "reason":
						((Bans)this_).lc = param;
						break;

					case "endtime":
						((Bans)this_).ld = ((DbRecord)this_).ke(param);
						break;

				}
			}

			/// <summary>
			/// Ints are written with ToString and dates through ke, the same ke that AssignField
			/// uses to read them back, so written XML can be fed to SetValue element by element.
			/// </summary>
			internal static void WriteXmlFields(object this_, XmlWriter writer)
			{
				writer.WriteElementString("server_id", ((Bans)this_).ky.ToString());
				writer.WriteElementString("ipaddress", ((Bans)this_).kz);
				writer.WriteElementString("date", ((DbRecord)this_).ke(((Bans)this_).la));
				writer.WriteElementString("banned_by", ((Bans)this_).lb.ToString());
				writer.WriteElementString("reason", ((Bans)this_).lc);
				writer.WriteElementString("endtime", ((DbRecord)this_).ke(((Bans)this_).ld));
			}

			#endregion
		}

		#endregion
	}
}
