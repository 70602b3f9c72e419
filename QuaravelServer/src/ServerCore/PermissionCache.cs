/*
 * Keeps one connection's granted permissions as entries of a lowercased name, a server id, a Value
 * and a Limit. Record merges grants so each name and server pair keeps the highest numbers seen.
 * Lookups take comma-separated names and return the first nonzero result. An entry with server id
 * 0 answers a query for any server. In unrestricted mode lookups return -1 and SendToServer sends
 * every stored definition instead of the entries.
 */
using System;
using System.Collections.Generic;
using Quaravel.Server.Library;

namespace ServerCore
{
	public sealed class PermissionCache
	{
		public class Entry
		{
			public string Name;

			public bool IsAdmin;

			public int ServerId;

			public int Limit;

			public int Value;
		}

		private ClientConnection2 connection;

		private bool unrestricted;

		private List<Entry> entries = new List<Entry>();

		public PermissionCache(ClientConnection2 connection)
		{
			this.connection = connection;
		}

		public void SetEntries(List<Entry> list)
		{
			// Copies the list, so later changes to the caller's list do not show here; the Entry
			// objects stay shared and Record changes them in place.
			entries = new List<Entry>(list);
		}

		public List<Entry> GetEntries()
		{
			return new List<Entry>(entries);
		}

		/// <summary>
		/// BeginBatch is matched by EndBatch in finally, so the batch closes even when a send
		/// throws. In unrestricted mode each definition goes out with -1 for both numbers and
		/// server id 0. Otherwise each entry's own Value, Limit, admin flag and server id are sent.
		/// aij is sent after either branch, even with no entries.
		/// </summary>
		public void SendToServer(SvServer server)
		{
			try
			{
				connection.BeginBatch();
				if (unrestricted)
				{
					List<PermissionDefinition> list = PermissionDefinition.nw(server.GetDatabase());
					foreach (PermissionDefinition item in list)
					{
						bool isHighScope = item.nr == PermissionDefinition.PermissionScope.Server || item.nr == PermissionDefinition.PermissionScope.Global;
						bool flag = item.nt == "";
						connection.Send(CommandBuilder.afw(item.np, -1, -1, (isHighScope && flag) ? 1 : 0, 0));
					}
				}
				else if (entries.Count > 0)
				{
					lock (entries)
					{
						foreach (Entry item2 in entries)
						{
							if (unrestricted)
							{
								bool isAdmin = item2.IsAdmin;
								connection.Send(CommandBuilder.afw(item2.Name, -1, -1, isAdmin ? 1 : 0, item2.ServerId));
							}
							else
							{
								bool isAdmin = item2.IsAdmin;
								connection.Send(CommandBuilder.afw(item2.Name, item2.Value, item2.Limit, isAdmin ? 1 : 0, item2.ServerId));
							}
						}
					}
				}
				connection.Send(CommandBuilder.aij());
			}
			finally
			{
				connection.EndBatch();
			}
		}

		/// <summary>
		/// Names match without case but server ids must be equal, so server 0 and server 5 grants
		/// stay separate. A match only raises: Value 1 and Limit 5 recorded with value 0 and limit
		/// 10 become Value 1 and Limit 10. IsAdmin is set only at creation.
		/// </summary>
		public void Record(PermissionDefinition definition, int serverId, int value, int limit)
		{
			lock (entries)
			{
				foreach (Entry item in entries)
				{
					if (item.Name.ToLower() == definition.np.ToLower() && item.ServerId == serverId)
					{
						if (limit > item.Limit)
						{
							item.Limit = limit;
						}
						if (value > item.Value)
						{
							item.Value = value;
						}
						return;
					}
				}
				Entry entry = new Entry();
				entry.Name = definition.np.ToLower();
				entry.ServerId = serverId;
				entry.Limit = limit;
				entry.Value = value;
				bool isHighScope = definition.nr == PermissionDefinition.PermissionScope.Server || definition.nr == PermissionDefinition.PermissionScope.Global;
				bool flag = definition.nt == "";
				entry.IsAdmin = isHighScope && flag;
				entries.Add(entry);
			}
		}

		public void SetUnrestricted(bool value)
		{
			unrestricted = value;
		}

		public bool IsUnrestricted()
		{
			return unrestricted;
		}

		public bool HasValue(string names, int serverId)
		{
			return GetValue(names, serverId) != 0;
		}

		public bool akm(string names, int serverId)
		{
			return HasValue(names, serverId);
		}

		public bool akn(string names)
		{
			return GetValue(names);
		}

		/// <summary>
		/// With server id 0 only entries recorded for server 0 can match.
		/// </summary>
		public bool GetValue(string names)
		{
			return GetValue(names, 0) != 0;
		}

		public bool HasLimit(string names, int serverId)
		{
			return GetLimit(names, serverId) != 0;
		}

		public bool HasValue(string names)
		{
			return GetValue(names, 0) != 0;
		}

		/// <summary>
		/// For "SB, SK" it trims and checks SB, then SK, returning the first nonzero Value. An
		/// entry holding only a Limit is skipped, and 0 means no match. The unrestricted -1 makes
		/// HasValue true.
		/// </summary>
		public int GetValue(string names, int serverId)
		{
			if (unrestricted)
			{
				return -1;
			}
			string[] array = names.Split(',');
			lock (entries)
			{
				foreach (string name in array)
				{
					Entry entry = FindEntry(name.Trim(), serverId);
					if (entry != null && entry.Value != 0)
					{
						return entry.Value;
					}
				}
			}
			return 0;
		}

		public int GetLimit(string names, int serverId)
		{
			if (unrestricted)
			{
				return -1;
			}
			string[] array = names.Split(',');
			lock (entries)
			{
				foreach (string name in array)
				{
					Entry entry = FindEntry(name.Trim(), serverId);
					if (entry != null && entry.Limit != 0)
					{
						return entry.Limit;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Entries with both numbers at 0 count as absent. The first match in insertion order wins,
		/// so an earlier server-0 entry answers for every server even if a later specific entry has
		/// a higher Value.
		/// </summary>
		public Entry FindEntry(string name, int serverId)
		{
			name = name.ToLower();
			lock (entries)
			{
				foreach (Entry item in entries)
				{
					if ((item.Value != 0 || item.Limit != 0) && item.Name == name && (item.ServerId == serverId || item.ServerId == 0))
					{
						return item;
					}
				}
			}
			return null;
		}
	}
}
