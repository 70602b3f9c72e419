/*
 * Holds the built-in permission definitions in a static array, plus two lookup tables that Install
 * builds from the definitions PermissionDefinition.nw returns, keyed by no and by np. The static
 * constructor sets only the array, so GetById and GetByName throw NullReferenceException until
 * Install has run. GetAll copies the built-in array, not the nw list, so it never includes
 * definitions that only nw returns.
 */
using System;
using System.Collections.Generic;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace ServerCore
{
	public sealed partial class PermissionRegistry
	{
		private static PermissionDefinition[] ake;
		private static Dictionary<int, PermissionDefinition> akc;
		private static Dictionary<string, PermissionDefinition> akd;

		/// <summary>
		/// Scope drives PermissionCache's admin flag: Global and Server definitions with an empty
		/// nt become IsAdmin entries, Channel ones never do. SJ, SHC, SJP, SJV and SIP are Channel
		/// scoped, unlike the rest of the S group. All are Boolean except UVC, which is Integer and
		/// also passes 0 and 256.
		/// </summary>
		static PermissionRegistry()
		{
			ake = new PermissionDefinition[]
			{
				new PermissionDefinition("IS", "SuperAdmin allowed to start and stop SV", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IC", "SuperAdmin allowed to create/modify/delete servers", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IM", "SuperAdmin allowed to modify servers", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IU", "SuperAdmin allowed to manage users", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IRM", "SuperAdmin allowed to modify roles", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IRA", "SuperAdmin allowed to assign roles", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IP", "SuperAdmin allowed to manage plugins", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("IIE", "SuperAdmin allowed to import/export data", PermissionDefinition.PermissionScope.Global, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SM", "Admin allowed to modify all parameters of a server", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SMB", "Admin allowed to modify basic parameters of a server", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SU", "Admin allowed to create/modify/delete users", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SUM", "Admin allowed to modify users", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SUR", "Admin allowed to register users", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SB", "Admin allowed to ban users from server", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SK", "Admin allowed to kick users from server", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SC", "Admin allowed to create administrative channels", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SRM", "Admin allowed to manage server roles", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SRA", "Admin allowed to assign server roles", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SJ", "Admin allowed to join admin-only channel", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SHC", "Admin allowed to see hidden channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SJP", "Admin allowed to join protected channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SJV", "Admin allowed to join protected voice groups", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SIP", "Admin allowed to see IP adresses", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SP", "Admin allowed to manage plugins", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SSM", "Admin allowed to send server messages", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SIE", "Admin allowed to import/export data", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("SCD", "Admin allowed to manage codecs", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("STP", "Admin allowed to request temporary server password", PermissionDefinition.PermissionScope.Server, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CC", "ChannelAdmin allowed to create registered channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CB", "ChannelAdmin allowed to ban users from channel", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CK", "ChannelAdmin allowed to kick users from channel", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CMU", "ChannelAdmin allowed to move users", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CMC", "ChannelAdmin allowed to move channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CMD", "ChannelAdmin allowed to moderate channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("CV", "ChannelAdmin allowed to modify voice groups", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("UV", "User with voice on moderated channel", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("UC", "User who can create temporary channels", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Boolean),
				new PermissionDefinition("UVC", "How many virtual channels can be created", PermissionDefinition.PermissionScope.Channel, PermissionDefinition.PermissionValueType.Integer, 0, 256)
			};
		}

		/// <summary>
		/// Returns a new list, so callers may add or remove items freely; the definition objects
		/// themselves are shared.
		/// </summary>
		public static List<PermissionDefinition> GetAll()
		{
			return new List<PermissionDefinition>(ake);
		}

		/// <summary>
		/// Looks up the table keyed by each definition's no value as read back during Install; an
		/// unknown id gives null.
		/// </summary>
		public static PermissionDefinition GetById(int id)
		{
			if (akc.ContainsKey(id))
			{
				return akc[id];
			}
			return null;
		}

		/// <summary>
		/// The dictionary uses the default string comparer, so matching is exact and
		/// case-sensitive: "sk" does not find "SK", unlike PermissionCache, which lowercases names.
		/// A null name throws ArgumentNullException from ContainsKey.
		/// </summary>
		public static PermissionDefinition GetByName(string name)
		{
			if (akd.ContainsKey(name))
			{
				return akd[name];
			}
			return null;
		}

		/// <summary>
		/// First pass: for each built-in definition it calls kb with the connection, then ny
		/// whenever nz returns false. A failure is logged with that definition's np, and the loop
		/// continues. Second pass: fresh tables are built from nw, replacing any from an earlier
		/// call. Dictionary.Add throws on a repeated key, so the no and np values from nw must be
		/// unique, or Install stops with the tables partly filled.
		/// </summary>
		public static void Install(DbConn connection, Logger log)
		{
			foreach (PermissionDefinition item in ake)
			{
				try
				{
					item.kb(connection);
					if (!item.nz())
					{
						item.ny();
					}
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					log.LogException(0, "PermissionInstaller.install() : Error while installing permission '" + item.np + "' : " + ex.Message);
				}
			}
			akc = new Dictionary<int, PermissionDefinition>();
			akd = new Dictionary<string, PermissionDefinition>();
			List<PermissionDefinition> list = PermissionDefinition.nw(connection);
			foreach (PermissionDefinition item2 in list)
			{
				akc.Add(item2.no, item2);
				akd.Add(item2.np, item2);
			}
		}
	}
}
