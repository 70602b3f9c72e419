/*
 * Stores membership rows in sv_vchannel_member, each keyed by a vchannel id, a member type and a
 * member id, through static helpers that take a DbConn. GetMembersForVChannel turns each row into
 * an R.Subscription built from the type and the id. Exists, Insert and Delete act on one exact
 * triple, and su clears a whole vchannel. ReadFields and the build methods have empty bodies, so
 * WriteXml is the only instance method that does anything. Each helper hands any failure to
 * SvServer.aox and rethrows a new Exception with a method tag and the original message.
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
	public sealed class FileStore : DbRecord
	{
        
		// ------------------------------------------------------------------------
		public FileStore(DbConn conn) : base("sv_vchannel_member",conn)
		{
		}
		// ------------------------------------------------------------------------
		public FileStore(DbConn conn, DbResult result) : base("sv_vchannel_member",conn)
		{
			// ReadFields is empty, so a record made from a result keeps all three fields at 0.
			ReadFields(result);
		}
		// ------------------------------------------------------------------------
		public void ReadFields(DbResult result)
		{
			
		}
		// ------------------------------------------------------------------------
		public override void BuildSql()
		{
		}
		// ------------------------------------------------------------------------
		public override void BuildXml()
		{
		}
		// ------------------------------------------------------------------------
		#region data
		public int vchannel_id;
		public int member_type;
		public int member_id;
		#endregion
		// ------------------------------------------------------------------------ 
        public static List<R.Subscription> GetMembersForVChannel(DbConn conn, int vchannel_id)
        {
            try
            {
                List<R.Subscription> vec = new List<R.Subscription>();

                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelMemberSelectByVChannel());
                conn.addParameter(dbcom, "vchannel_id", DbType.Int32, vchannel_id);
                DbResult dbr = conn.query(dbcom);
                while (!dbr.eof())
                {
                    // Only member_type and member_id are read, since the vchannel id is already
                    // known from the argument.
                    int type = dbr.fieldInt("member_type");
                    int member_id = dbr.fieldInt("member_id");

                    // The stored integer is cast to R.TargetKind with no range check, so an
                    // unknown value passes through as an undefined enum value.
                    R.Subscription membmer = new R.Subscription((R.TargetKind) type, member_id);
                    vec.Add(membmer);

                    // nextRow is called only after the entry is added, so each row yields exactly
                    // one subscription, and an empty result gives an empty list.
                    dbr.nextRow();
                }

                return vec;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel_Member::getMembersForVChannel() : " + e.Message);
            }
        }

        public static bool Exists(DbConn conn, int vchannel_id, int member_type, int member_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelMemberCountByKey());
                conn.addParameter(dbcom, "vchannel_id", DbType.Int32, vchannel_id);
                conn.addParameter(dbcom, "member_type", DbType.Int32, member_type);
                conn.addParameter(dbcom, "member_id", DbType.Int32, member_id);
                int cnt = conn.queryValueInt(dbcom);

                // Any nonzero count reads as true, so a duplicated triple still reports a single
                // yes.
                return cnt != 0;
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel_Member::exists() : " + e.Message);
            }
        }

        /// <summary>
        /// Inserts without calling Exists first, so whether a repeated triple is refused is left to
        /// the table.
        /// </summary>
        public static void Insert(DbConn conn, int vchannel_id, int member_type, int member_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelMemberInsert());
                conn.addParameter(dbcom, "vchannel_id", DbType.Int32, vchannel_id);
                conn.addParameter(dbcom, "member_type", DbType.Int32, member_type);
                conn.addParameter(dbcom, "member_id", DbType.Int32, member_id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel_Member::insert() : " + e.Message);
            }
        }
        /// <summary>
        /// Removes only the row matching all three values; the same member id under another type
        /// stays.
        /// </summary>
        public static void Delete(DbConn conn, int vchannel_id, int member_type, int member_id)
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelMemberDelete());
                conn.addParameter(dbcom, "vchannel_id", DbType.Int32, vchannel_id);
                conn.addParameter(dbcom, "member_type", DbType.Int32, member_type);
                conn.addParameter(dbcom, "member_id", DbType.Int32, member_id);
                conn.execute(dbcom);
            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel_Member::delete() : " + e.Message);
            }
        }

		
        /// <summary>
        /// su removes every member of one vchannel, whatever its type, in a single command; the
        /// argument named id is bound as vchannel_id.
        /// </summary>
        public static void su(DbConn conn, int id) 
        {
            try
            {
                DbCommand dbcom = conn.createCommand(SqlQueries.VChannelMemberDeleteByVChannel());
                conn.addParameter(dbcom, "vchannel_id", DbType.Int32, id);
                conn.execute(dbcom);

            }
            catch (Exception e)
            {
                SvServer.aox(e);
                throw new Exception("Data_VChannel_Member::deleteAllForVChannel() : " + e.Message);
            }			
		}

		// ------------------------------------------------------------------------
        public override void SetValue(string name, string value)
        {
			
        }
		// ------------------------------------------------------------------------
        public override void WriteXml(XmlWriter writer)
        {


            // Writes the three fields as set on the instance, with member_type written as its
            // number.
            writer.WriteElementString("vchannel_id", this.vchannel_id.ToString());
            writer.WriteElementString("member_type", this.member_type.ToString());
            writer.WriteElementString("member_id", this.member_id.ToString());



        }

	}
	
}
