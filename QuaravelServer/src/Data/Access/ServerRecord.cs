/*
 * Maps one row of the sv_server table onto a record object and moves it between the database, the
 * inherited build hooks and an XML writer. The two constructors that take a row either fetch it by
 * id through qg or copy the current row of an open result through ReadFields. qh(), j and qh(int)
 * insert, update and delete a row through the DbConn held in jz, while the static helpers take any
 * connection for counting queries and for listing every row. SetValue and WriteXml share one set
 * of key names, so each field written out as XML can be read back in by name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Quaravel.Database;

namespace ServerCore
{
    public sealed class LoginInfo : DbRecord
	{
		/// <summary>
		/// Holds the row id: ReadFields and SetValue fill it, j uses it to pick the row to update,
		/// but qh() never sets it from the id it returns.
		/// </summary>
		public int pg;
		/// <summary>
		/// Kept at 1 or more after ReadFields, so a stored max_users of 0 or -5 arrives here as 1;
		/// SetValue applies no such floor.
		/// </summary>
		public int ph;
		public string pi = "";
		public string pj = "";
		public string pk = "";
		public DateTime pl = default(DateTime);
		public int pm;
		public bool pn;
		public bool po;
		public string pp = "";
		public bool pq;
		public bool pr;
		public int ps;
		public int pt;
		/// <summary>
		/// Starting values for pu and pv stay in place only until ReadFields or SetValue replaces
		/// them.
		/// </summary>
		public int pu = 8;
		public string pv = "SPEX";
		public bool pw;
		public string px = "";
		public string py = "";
		public string pz = "";
		public bool qa;
		public string qb = "";
		public string qc = "";
		public bool qd;
		public int DefaultChannelId;
		// the per-address connection limit anonlogin reads has no column: it stays off
		public bool ConnectionLimitPerIp;
		public string LimitedIp = "";
		public int MaximumConnectionsPerIp;

		/// <summary>
		/// Builds an empty record on the given connection, leaving every field at its initial value
		/// until SetValue or ReadFields fills it.
		/// </summary>
		public LoginInfo(DbConn c) : base("sv_server", c)
		{
		}

		/// <summary>
		/// Loads the row whose id is serverid at once; any database failure surfaces as the
		/// exception thrown by qg.
		/// </summary>
		public LoginInfo(DbConn parent_conn, int serverid) : base("sv_server", parent_conn)
		{
			qg(serverid);
		}

		/// <summary>
		/// Copies the row the result currently points at, without moving it; bdx relies on this and
		/// advances the result itself.
		/// </summary>
		public LoginInfo(DbConn parent_conn, DbResult r) : base("sv_server", parent_conn)
		{
			ReadFields(r);
		}

		public override void BuildSql()
		{
			// Concatenates the fields in a fixed order that differs from the column order used by
			// the SQL commands: pv comes after qa, and pk and DefaultChannelId are left out.
			kb = (((((((((((((((((((((ke(pg) + kf(pi)) + kf(pj)) + ke(ph)) + kf(pl)) + ke(pm)) + ke(pn)) + ke(po)) + kf(pp)) + ke(pq)) + ke(pr)) + ke(ps)) + ke(pt)) + ke(pu)) + ke(pw)) + kf(px)) + kf(py)) + kf(pz)) + ke(qa)) + kf(pv)) + kf(qb)) + kf(qc)) + ke(qd);
			kc = false;
		}

		public override void BuildXml()
		{
			// Uses only pg and pi, unlike BuildSql, which draws on most of the fields.
			ka = ke(pg) + kf(pi);
			kc = false;
		}

		public void ReadFields(DbResult r)
		{
			// Reads every column by name, so a missing or renamed column throws and leaves the
			// record partly filled with the values read so far.
			try
			{
				pg = r.fieldInt("id");
				ph = r.fieldInt("max_users");
				pi = r.fieldString("name");
				pj = r.fieldString("description");
				pk = r.fieldString("password");
				// The date is stored as text and turned back with DbTools.stringToDate, the
				// reverse of the dateToString call that qh() and j use when writing.
				pl = DbTools.stringToDate(r.fieldString("date_created"));
				pm = r.fieldInt("port");
				pn = r.fieldBool("active");
				po = r.fieldBool("no_anonymous");
				pp = r.fieldString("homepage_url");
				pq = r.fieldBool("register");
				pr = r.fieldBool("list_on_svnetwork");
				ps = r.fieldInt("anon_role");
				pt = r.fieldInt("reg_role");
				pu = r.fieldInt("default_quality");
				pv = r.fieldString("default_codec");
				pw = r.fieldBool("maintenance_mode");
				px = r.fieldString("maintenance_message");
				py = r.fieldString("maintenance_alt_server");
				pz = r.fieldString("redirect");
				qa = r.fieldBool("redirect_active");
				qb = r.fieldString("banner_url");
				qc = r.fieldString("banner_link_url");
				qd = r.fieldBool("banner_active");
				DefaultChannelId = r.fieldInt("default_channel_id");
				// Floors the user limit at 1 after the column is read, before kc is set.
				if (ph < 1)
				{
					ph = 1;
				}
				kc = true;
			}
			catch (Exception err)
			{
				// Every catch block in this class first passes the error to SvServer.aox and then
				// throws a plain Exception whose message starts with a method tag and ends with
				// the original message.
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::readFields() : " + err.Message);
			}
		}

		/// <summary>
		/// Runs the select-by-id query and fills the fields from its result; used by the id
		/// constructor.
		/// </summary>
		public void qg(int db_id)
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.ServerSelectById());
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				DbResult r = jz.query(cmd);
				ReadFields(r);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::select() : " + err.Message);
			}
		}

		public int qh()
		{
			try
			{
				// Passes every column but id, so the database assigns the id; booleans go through
				// DbTools.bool2s and the date through DbTools.dateToString.
				DbCommand cmd = jz.createCommand(SqlQueries.ServerInsert());
				jz.addParameter(cmd, "max_users", System.Data.DbType.Int32, ph);
				jz.addParameter(cmd, "name", System.Data.DbType.String, pi);
				jz.addParameter(cmd, "description", System.Data.DbType.String, pj);
				jz.addParameter(cmd, "password", System.Data.DbType.String, pk);
				jz.addParameter(cmd, "date_created", System.Data.DbType.String, DbTools.dateToString(pl));
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, pm);
				jz.addParameter(cmd, "active", System.Data.DbType.Int32, DbTools.bool2s(pn));
				jz.addParameter(cmd, "no_anonymous", System.Data.DbType.Int32, DbTools.bool2s(po));
				jz.addParameter(cmd, "homepage_url", System.Data.DbType.String, pp);
				jz.addParameter(cmd, "register", System.Data.DbType.Int32, DbTools.bool2s(pq));
				jz.addParameter(cmd, "list_on_svnetwork", System.Data.DbType.Int32, DbTools.bool2s(pr));
				jz.addParameter(cmd, "anon_role", System.Data.DbType.Int32, ps);
				jz.addParameter(cmd, "reg_role", System.Data.DbType.Int32, pt);
				jz.addParameter(cmd, "default_quality", System.Data.DbType.Int32, pu);
				jz.addParameter(cmd, "default_codec", System.Data.DbType.String, pv);
				jz.addParameter(cmd, "maintenance_mode", System.Data.DbType.Int32, DbTools.bool2s(pw));
				jz.addParameter(cmd, "maintenance_message", System.Data.DbType.String, px);
				jz.addParameter(cmd, "maintenance_alt_server", System.Data.DbType.String, py);
				jz.addParameter(cmd, "redirect", System.Data.DbType.String, pz);
				jz.addParameter(cmd, "redirect_active", System.Data.DbType.Int32, DbTools.bool2s(qa));
				jz.addParameter(cmd, "banner_url", System.Data.DbType.String, qb);
				jz.addParameter(cmd, "banner_link_url", System.Data.DbType.String, qc);
				jz.addParameter(cmd, "banner_active", System.Data.DbType.Int32, DbTools.bool2s(qd));
				jz.addParameter(cmd, "default_channel_id", System.Data.DbType.Int32, DefaultChannelId);
				jz.execute(cmd);
				kc = true;

				// Finds the new id with a second query on name and port, so the value returned
				// depends on which rows match that pair; pg is left unchanged and the caller must
				// store the result.
				cmd = jz.createCommand(SqlQueries.ServerSelectIdByNameAndPort());
				jz.addParameter(cmd, "name", System.Data.DbType.String, pi);
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, pm);
				return jz.queryValueInt(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::insert() : " + err.Message);
			}
		}

		/// <summary>
		/// Writes all columns back to the row whose id equals pg, so pg must hold a valid id first,
		/// as after loading by id or from a result.
		/// </summary>
		public void j()
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.ServerUpdate());
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, pg);
				jz.addParameter(cmd, "max_users", System.Data.DbType.Int32, ph);
				jz.addParameter(cmd, "name", System.Data.DbType.String, pi);
				jz.addParameter(cmd, "description", System.Data.DbType.String, pj);
				jz.addParameter(cmd, "password", System.Data.DbType.String, pk);
				jz.addParameter(cmd, "date_created", System.Data.DbType.String, DbTools.dateToString(pl));
				jz.addParameter(cmd, "port", System.Data.DbType.Int32, pm);
				jz.addParameter(cmd, "active", System.Data.DbType.Int32, DbTools.bool2s(pn));
				jz.addParameter(cmd, "no_anonymous", System.Data.DbType.Int32, DbTools.bool2s(po));
				jz.addParameter(cmd, "homepage_url", System.Data.DbType.String, pp);
				jz.addParameter(cmd, "register", System.Data.DbType.Int32, DbTools.bool2s(pq));
				jz.addParameter(cmd, "list_on_svnetwork", System.Data.DbType.Int32, DbTools.bool2s(pr));
				jz.addParameter(cmd, "anon_role", System.Data.DbType.Int32, ps);
				jz.addParameter(cmd, "reg_role", System.Data.DbType.Int32, pt);
				jz.addParameter(cmd, "default_quality", System.Data.DbType.Int32, pu);
				jz.addParameter(cmd, "default_codec", System.Data.DbType.String, pv);
				jz.addParameter(cmd, "maintenance_mode", System.Data.DbType.Int32, DbTools.bool2s(pw));
				jz.addParameter(cmd, "maintenance_message", System.Data.DbType.String, px);
				jz.addParameter(cmd, "maintenance_alt_server", System.Data.DbType.String, py);
				jz.addParameter(cmd, "redirect", System.Data.DbType.String, pz);
				jz.addParameter(cmd, "redirect_active", System.Data.DbType.Int32, DbTools.bool2s(qa));
				jz.addParameter(cmd, "banner_url", System.Data.DbType.String, qb);
				jz.addParameter(cmd, "banner_link_url", System.Data.DbType.String, qc);
				jz.addParameter(cmd, "banner_active", System.Data.DbType.Int32, DbTools.bool2s(qd));
				jz.addParameter(cmd, "default_channel_id", System.Data.DbType.Int32, DefaultChannelId);
				jz.execute(cmd);
				kc = true;
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::update() : " + err.Message);
			}
		}

		/// <summary>
		/// Deletes by the id passed in, not by pg, so it can remove any row; it shares the name qh
		/// with the insert method and differs only by its parameter.
		/// </summary>
		public void qh(int db_id)
		{
			try
			{
				DbCommand cmd = jz.createCommand(SqlQueries.ServerDeleteById());
				jz.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				jz.execute(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::delete() : " + err.Message);
			}
		}

		/// <summary>
		/// Instance shortcut that runs ExistsByPort on this record's own connection.
		/// </summary>
		public bool qi(int port)
		{
			return ExistsByPort(jz, port);
		}

		/// <summary>
		/// Counts rows that use the port; any count above zero means true, so two rows on one port
		/// give the same answer as one.
		/// </summary>
		public static bool ExistsByPort(DbConn parent_conn, int port)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.ServerCountByPort());
				parent_conn.addParameter(cmd, "port", System.Data.DbType.Int32, port);
				int res = parent_conn.queryValueInt(cmd);
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::exists() : " + err.Message);
			}
		}

		/// <summary>
		/// Instance shortcut that runs qk on this record's own connection.
		/// </summary>
		public bool ExistsByPortAndId(int port,int db_id)
		{
			return qk(jz, port, db_id);
		}

		/// <summary>
		/// Sends both port and id to the count query and answers true when the count is above zero.
		/// </summary>
		public static bool qk(DbConn parent_conn, int port, int db_id)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.ServerCountByOtherIdAndPort());
				parent_conn.addParameter(cmd, "port", System.Data.DbType.Int32, port);
				parent_conn.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				int res = parent_conn.queryValueInt(cmd);
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::existsPort() : " + err.Message);
			}
		}

		/// <summary>
		/// Instance shortcut that runs qf on this record's own connection.
		/// </summary>
		public bool ql(int db_id)
		{
			return qf(jz, db_id);
		}

		/// <summary>
		/// True when the count of rows with this id is above zero.
		/// </summary>
		public static bool qf(DbConn parent_conn, int db_id)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.ServerCountById());
				parent_conn.addParameter(cmd, "id", System.Data.DbType.Int32, db_id);
				int res = parent_conn.queryValueInt(cmd);
				return (res > 0);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::exists() : " + err.Message);
			}
		}

		/// <summary>
		/// Executes one stored statement on the given connection and returns no result.
		/// </summary>
		public static void CheckIntegrity(DbConn parent_conn)
		{
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.ServerResetEmptyCodec());
				parent_conn.execute(cmd);
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::fixCodecs() : " + err.Message);
			}
		}

		/// <summary>
		/// Builds one LoginInfo per row, each sharing parent_conn; an empty table gives an empty
		/// list, and an error thrown mid-loop discards the rows gathered so far.
		/// </summary>
		public static List<LoginInfo> bdx(DbConn parent_conn)
		{
			List<LoginInfo> list = new List<LoginInfo>();
			try
			{
				DbCommand cmd = parent_conn.createCommand(SqlQueries.ServerSelectAllOrdered());
				DbResult r = parent_conn.query(cmd);
				while (!r.eof())
				{
					LoginInfo item = new LoginInfo(parent_conn, r);
					list.Add(item);
					// Advancing here after the constructor has read the row keeps each record tied
					// to its own row.
					r.nextRow();
				}
			}
			catch (Exception err)
			{
				Quaravel.Server.Library.SvServer.aox(err);
				throw new Exception("Data_Server::getAll() : " + err.Message);
			}
			return list;
		}

		public override void SetValue(string n, string v)
		{
			// Keys not listed below are ignored, leaving the fields unchanged.
			string text = n;
			switch (text)
			{
			case "id":
				pg = bdi(v);
				break;
			case "max_users":
				ph = bdi(v);
				break;
			case "name":
				pi = v;
				break;
			case "description":
				pj = v;
				break;
			// Cases that call Trim throw when v is null; name, description and maintenance_message
			// keep v exactly, spaces included.
			case "password":
				pk = v.Trim();
				break;
			case "date_created":
				pl = ke(v);
				break;
			case "port":
				pm = bdi(v);
				break;
			case "active":
				pn = bdj(v);
				break;
			case "no_anonymous":
				po = bdj(v);
				break;
			case "homepage_url":
				pp = v.Trim();
				break;
			case "register":
				pq = bdj(v);
				break;
			// This key is list_on_svn, matching WriteXml, while the database column for the same
			// field is list_on_svnetwork.
			case "list_on_svn":
				pr = bdj(v);
				break;
			case "anon_role":
				ps = bdi(v);
				break;
			case "reg_role":
				pt = bdi(v);
				break;
			case "default_quality":
				pu = bdi(v);
				break;
			case "default_codec":
				pv = v.Trim();
				break;
			case "maintenance_mode":
				pw = bdj(v);
				break;
			case "maintenance_message":
				px = v;
				break;
			case "maintenance_alt_server":
				py = v.Trim();
				break;
			case "redirect":
				pz = v.Trim();
				break;
			case "redirect_active":
				qa = bdj(v);
				break;
			case "banner_url":
				qb = v.Trim();
				break;
			case "banner_link_url":
				qc = v.Trim();
				break;
			case "banner_active":
				qd = bdj(v);
				break;
			case "default_channel_id":
				DefaultChannelId = bdi(v);
				break;
			}
		}

		/// <summary>
		/// Writes one element per field using the same names SetValue accepts, the password
		/// included; bools are written through ToString, so they come out as True or False.
		/// </summary>
		public override void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString("id", pg.ToString());
			writer.WriteElementString("max_users", ph.ToString());
			writer.WriteElementString("name", pi);
			writer.WriteElementString("description", pj);
			writer.WriteElementString("password", pk);
			writer.WriteElementString("date_created", ke(pl));
			writer.WriteElementString("port", pm.ToString());
			writer.WriteElementString("active", pn.ToString());
			writer.WriteElementString("no_anonymous", po.ToString());
			writer.WriteElementString("homepage_url", pp);
			writer.WriteElementString("register", pq.ToString());
			writer.WriteElementString("list_on_svn", pr.ToString());
			writer.WriteElementString("anon_role", ps.ToString());
			writer.WriteElementString("reg_role", pt.ToString());
			writer.WriteElementString("default_quality", pu.ToString());
			writer.WriteElementString("default_codec", pv);
			writer.WriteElementString("maintenance_mode", pw.ToString());
			writer.WriteElementString("maintenance_message", px);
			writer.WriteElementString("maintenance_alt_server", py);
			writer.WriteElementString("redirect", pz);
			writer.WriteElementString("redirect_active", qa.ToString());
			writer.WriteElementString("banner_url", qb);
			writer.WriteElementString("banner_link_url", qc);
			writer.WriteElementString("banner_active", qd.ToString());
			// ConnectionLimitPerIp, LimitedIp and MaximumConnectionsPerIp are not written here,
			// and ReadFields, SetValue, qh() and j do not touch them either.
			writer.WriteElementString("default_channel_id", DefaultChannelId.ToString());
		}
	}
}
