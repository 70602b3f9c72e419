using System.Collections.Generic;

using System.Data;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	//A plugin complying to this interface...has access to all these methods.

	
	public interface ServerQuery
{
		//Are we in passive mode?
		bool isPassiveQuery();

		/// <summary>
		/// Server-side counterpart of ClientQuery, handed to server and authentication plugins.
		/// </summary>
		ServerInfo getServerInfo();

		int queryVersionMajor();
		int queryVersionMinor();
		int queryVersionRevision();

		List<Channel> getChannelList();
		Channel getCurrentChannelForUser(int user_id);
		List<VoiceGroup> getVoiceGroupList();
		List<VoiceGroupUser> getVoiceGroupUserList();
		List<Client> getClientsInChannel(int channel_id);
		List<Client> getClientList();
		List<Client> getUserList();

		//Decide whether a user can do something in channel...
		bool requireExecute(int client_id, string perm, int channel_id);
		//support function...
		bool requireExecute(int client_id, string perm);
		//The same for assigning a permission...
		bool requireAssign(int client_id, string perm, int channel_id);
		bool requireAssign(int client_id, string perm);

		//Gives us a permission value
		//given a client id and a comma separated list of permissions
		int getExecute(int client_id, string permlist, int channel_id);
		int getAssign(int client_id, string permlist, int channel_id);

		/// <summary>
		/// user_id says who the file is created for; quota can be checked with
		/// fileGetRemainingQuota.
		/// </summary>
		void fileCreate(string filename, byte[] data, int user_id);
		void fileCreate(string filename, string data, int user_id);

		void fileDelete(string filename);

		byte[] fileLoad(string filename);
		string fileLoadString(string filename);

		int fileGetRemainingQuota();

		bool databaseConnect();
		void databaseDisconnect();

		/// <summary>
		/// Call databaseConnect first and pair it with databaseDisconnect.
		/// </summary>
		bool databaseExecute(string query);
		DataTable databaseQuery(string query);

		//For multiple servers sharing one database instance with different tables...
		//Kind of like subnetting...
		string databaseGetTablePrefix();

		void sendData(string data, int client_id);
		void channelBroadcast(int channel_id, string data);
		/// <summary>
		/// The permission overloads limit delivery to clients holding that permission.
		/// </summary>
		void channelBroadcast(int channel_id, string data, string permission);
		void serverBroadcast(string data);
		void serverBroadcast(string data, string permission);

		//Returns statistics value for a given key.
		string statsGetValue(string key);

		void statsCommand(string command);

		void log(string text);
		void log(int client_id, string text);
		/// <summary>
		/// The Ex and Debug variants mirror log, each with an optional client_id.
		/// </summary>
		void logEx(string text);
		void logEx(int client_id, string text);

		void logDebug(string text);
		void logDebug(int client_id, string text);
		void logExDebug(string text);
		void logExDebug(int client_id, string text);
	}
}
