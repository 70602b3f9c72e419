/*
 * Assigns a role to a user, optionally scoped to a channel id. Checks run in order: D.rp, Role
 * load, channel existence, then "IRA" if the role's oq differs from this server's pg. Unless
 * unrestricted, the caller must also hold every permission the role grants at no lower limit. Only
 * then is the assignment written and the target's cached access refreshed if online.
 */
using System;
using System.Collections.Generic;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class RoleAssignCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "role_assign";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			int roleId = args.GetNumber(0);
			int userId = args.GetNumber(1);
			int channelId = args.GetNumber(2);
			try
			{
				if (!D.rp(this.Server.GetDatabase(), userId, clientServer.GetData().pg))
				{
					client.SendNow(CommandBuilder.agl());
				}
				else
				{
					Role role = null;
					try
					{
						// A role id that cannot be loaded gets agn, and the method returns.
						role = new Role(this.Server.GetDatabase(), roleId);
					}
					catch (Exception)
					{
						SvServer.LogException(null);
						client.SendNow(CommandBuilder.agn());
						return ;
					}
					// A channelId of 0 skips the channel existence check.
					if (channelId != 0 && !Channel2.mg(this.Server.GetDatabase(), clientServer.GetId(), channelId))
					{
						client.SendNow(CommandBuilder.w());
					}
					else
					{
						if (role.oq != clientServer.GetData().pg && !client.GetChannelAccess().GetValue("IRA"))
						{
							client.SendNow(CommandBuilder.ago());
						}
						else
						{
							PermissionCache permissions = client.GetChannelAccess();
							if (!permissions.IsUnrestricted())
							{
								List<RolePermission> rolePermissions = RolePermission.pc(this.Server.GetDatabase(), roleId);
								List<PermissionDefinition> definitions = PermissionDefinition.nw(this.Server.GetDatabase());
								// Role permissions are matched to definitions by oz == no, and the
								// caller's limit for np must reach both pb and pa. With limit 5,
								// pb 3 and pa 7, the check fails because 5 < 7, so u is sent and
								// nothing is written.
								foreach (RolePermission rolePermission in rolePermissions)
								{
									foreach (PermissionDefinition definition in definitions)
									{
										if (rolePermission.oz == definition.no)
										{
											int limit = permissions.GetLimit(definition.np, 0);
											if (limit < rolePermission.pb || limit < rolePermission.pa)
											{
												client.SendNow(CommandBuilder.u());
												return ;
											}
										}
									}
								}
							}
							// The target's access is refreshed only when that user has an open
							// connection; otherwise nothing changes until the user's access is
							// reloaded.
							RoleAssignmentStore.rt(this.Server.GetDatabase(), userId, roleId, channelId);
							ClientConnection2 target = clientServer.GetClientById(userId);
							if (target != null)
							{
								target.UpdateChannelAccess(true);
							}
							client.SendNow(CommandBuilder.aif());
						}
					}
				}
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::role_assign() : " + e.Message);
			}
		}
	}
}
