using System.Collections.Generic;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface ServerPlugin:
		Plugin
	{
		//Inits your plugin.
		//server_id is that of the server this plugin is to be associated with.
		//cq is the serverquery object.
		//config is your configuration object.
		ServerPlugin init(int server_id, ServerQuery cq, Dictionary<string, string> config);
		void shutdown();

		bool acceptsClients();

		/// <summary>
		/// Permissions and tables listed here are what the plugin declares to the host.
		/// </summary>
		List<Permission> getPermissionList();
		List<DbTable> getDatabaseTables();

		string getSvNetworkInfo();

		/// <summary>
		/// Passive mode relates to ServerQuery.isPassiveQuery.
		/// </summary>
		bool runsInPassiveMode();
        	void serverDeleted(int server_id);

		void userDeleted(int user_id);
		void channelAdd(Channel c);
		void channelRemove(Channel c);
		void channelUpdate(Channel c);
		void userAdd(Client c);
		void userRemove(Client c);
		void userUpdate(Client c);

		/// <summary>
		/// c is the sending client, matching ServerQuery.sendData with a client_id.
		/// </summary>
		void incomingData(string data, Client c);
	}
}
