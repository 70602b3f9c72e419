/*
 * Replies to "request_temppw" with age(text), where the text comes from GetTemporaryPassword; on
 * an exception it replies V and logs.
 */
using System;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class RequestTempPasswordCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "request_temppw";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			try
			{
				string text = clientServer.GetTemporaryPassword();
				client.SendNow(CommandBuilder.age(text));
			}
			catch (Exception e)
			{
				SvServer.LogException(e);
				client.SendNow(CommandBuilder.V());
				this.Server.GetLog().LogComponentException(client, "Parser::request_temppw() : " + e.Message);
			}
		}
	}
}
