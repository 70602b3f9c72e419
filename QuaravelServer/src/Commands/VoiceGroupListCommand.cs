/*
 * Handles voicegroup_list from the server's DataCache rather than the database. A cached group is
 * listed only when its sw domain has a ChannelLink on this server. Groups whose domain has the mc
 * flag are further limited to callers holding SHC for that domain. Everything is sent as one batch
 * between begin and end markers.
 */
using ServerCore;

namespace Commands
{
	// voicegroup_list()
	public class VoiceGroupListCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "voicegroup_list";
		}
		
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			try
			{
				try
				{
					DataCache voicegroups = daemonstate.GetContext();
					PermissionCache vcStatistics = userstate.GetChannelAccess();
					
					userstate.BeginBatch();
					userstate.Send(CommandBuilder.VoiceGroupListBegin());
					
					// The lock on Rooms is held while every item is sent, so other code that locks
					// Rooms waits until this listing finishes.
					lock (voicegroups.Rooms)
					{
						foreach (VoiceGroup2 shvcgroup in voicegroups.Rooms)
						{
							ChannelLink shvcstate = daemonstate.GetChannelById(shvcgroup.sw);
							// Groups whose domain has no ChannelLink on this server are silently
							// left out.
							if (shvcstate != null)
							{
								if (shvcstate.apu().mc) //voicegroup from shoutcast's dj hub
								{
									if (vcStatistics.HasValue("SHC", shvcgroup.sw)) //definately list since we can view them all
									{
										userstate.Send(CommandBuilder.VoiceGroupListItem(shvcgroup));
									}
								}
								else //client's domain
								{
									userstate.Send(CommandBuilder.VoiceGroupListItem(shvcgroup));
								}
							}
						}
					}
				}
				finally
				{
					// The end marker and EndBatch run in finally, so the batch is closed even if
					// the lock or a send throws before the outer catch reports InternalError.
					userstate.Send(CommandBuilder.VoiceGroupListEnd());
					userstate.EndBatch();
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().wt(userstate, "Parser::voicegroup_list() : " + ex.Message);
			}
		}
	}
}
