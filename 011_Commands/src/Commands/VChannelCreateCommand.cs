using ServerCore;

namespace Commands
{
	// vchannel_create(string name, string password)
	public class VChannelCreateCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "vchannel_create";
		}
	
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog xmlreader, ClientConnection2 userstate, ClientServer daemonstate)
		{
			string name = xmlreader.GetText(0); //string
			string password = xmlreader.GetText(1); //string
			
			try
			{
				PermissionCache vcstats = userstate.GetChannelAccess();
				int vcounter = VirtualChannel.CountByOwner(base.Server.GetDatabase(), userstate.GetUserData().UserId);
				if (!vcstats.IsUnrestricted())
				{
					if (vcstats.GetValue("UVC", 0) <= vcounter)
					{
						userstate.SendNow(CommandBuilder.VChannelLimitReached());
						return;
					}
				}
				int creator = userstate.GetUserData().UserId;
				int domain = daemonstate.GetData().DomainId;
				if (VirtualChannel.NameExists(base.Server.GetDatabase(), creator, domain, name))
				{
					userstate.SendNow(CommandBuilder.VChannelNameInUse());
				}
				else
				{
					VirtualChannel vchannel = new VirtualChannel(base.Server.GetDatabase());
					vchannel.OwnerId = userstate.GetUserData().UserId;
					vchannel.Name = name;
					vchannel.Password = password;
					vchannel.DomainId = daemonstate.GetData().DomainId;
					int vcid = vchannel.Insert();
					userstate.AddChannel(vcid, name);
					userstate.SendNow(CommandBuilder.VChannelCreated(vcid));
				}
			}
			catch (System.Exception ex)
			{
				Quaravel.Server.Library.SvServer.LogException(ex);
				userstate.SendNow(CommandBuilder.InternalError());
				base.Server.GetLog().Write(userstate, "Parser::vchannel_create() : " + ex.Message);
			}
		}
	}
}
