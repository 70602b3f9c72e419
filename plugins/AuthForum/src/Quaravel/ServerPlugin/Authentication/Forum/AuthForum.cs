using System;
using System.Collections.Generic;

using Quaravel.API;
using static Quaravel.API.Types;
using Quaravel.Database;

using PasswordHashing;

///<summary>
///Namespace containing the authentication plugin
///</summary>
namespace Quaravel.ServerPlugin.Authentication.Forum
{
	///<summary>
	///Authenticates through different forum systems
	///</summary>
	public class AuthForum  : AuthenticationPlugin
	{
		private class RoleMapping
		{
			public int RoleId = 0;
			public int RoleLevel = 0;
		}
		
		private const string PLUGIN_ID = "sv_auth_forum";
		private const string PLUGIN_NAME = "Quaravel Forum Authentication Plugin";
		private const string PLUGIN_DESCRIPTION = "Provided authentication through different forum systems";
		private const int VERSION_MAJOR = 1;
		private const int VERSION_MINOR = 0;
		
		private ServerQuery		cq = null;
		private DbConn			db = null;
		
		//Read from config
		private string	forumtype = "";
		private string 	dbserver = "";
		private string 	dbtype = "";
		private string 	dbname = "";
		private string 	dbuser = "";
		private string 	dbpassword = "";
		private string 	tableprefix = "";
		private Dictionary<int, RoleMapping> groupmapping = new Dictionary<int, RoleMapping>();
		private bool exactgroups = false;
		
		///<summary>
		///Gets called when the plugin is loaded
		///</summary>
		public void	config(ServerQuery cq, Dictionary<string, string> config)
		{
			this.cq = cq;
			
			//Forum type
			try
			{
				forumtype = config["forumtype"];
			}
			catch
			{
			}
			//Database type (mysql)
			try
			{
				dbtype = config["dbtype"];
			}
			catch
			{
			}
			//Database Server
			try
			{
				dbserver = config["dbserver"];
			}
			catch
			{
			}
			//Database Name
			try
			{
				dbname = config["dbname"];
			}
			catch
			{
			}
			//Database User
			try
			{
				dbuser = config["dbuser"];
			}
			catch
			{
			}
			//Database password
			try
			{
				dbpassword = config["dbpassword"];
			}
			catch
			{
			}
			//Prefix of the forum tables
			try
			{
				tableprefix = config["tableprefix"];
			}
			catch
			{
			}
			try
			{
				if(config["exactgroups"].ToLower() == "true")
					this.exactgroups = true;
				else
					this.exactgroups = false;
			}
			catch
			{
			}
			//Get the mapping from forum usergroup IDs to quaravel roles
			//Format: <forum_group_id>,<role_id>,<role_level>;..
			try
			{
				string[] sGroups = config["groupmapping"].Split(';');
				foreach(string soGroup in sGroups)
				{
					string[] mapping = soGroup.Split(',');
					int forumGroup = Tools.toInt(mapping[0]);
					int svServerGroup = Tools.toInt(mapping[1]);
					int svChannelGroup = Tools.toInt(mapping[2]);
					RoleMapping gmi = new RoleMapping();
					gmi.RoleId = svServerGroup;
					gmi.RoleLevel = svChannelGroup;
					groupmapping.Add(forumGroup, gmi);
				}
			}
			catch
			{
				cq.logEx("Group mapping invalid");
			}
		}
		
		AuthenticationPlugin AuthenticationPlugin.init(ServerQuery cq, Dictionary<string, string> config)
		{
			AuthForum af = new AuthForum();
			af.config(cq, config);
			return af;
		}
		
		///<summary>
		///Function that authenticates the given user.
		///If no exception occured, true gets returned if
		///the login and password=combination was correct, false otherwise
		///</summary>
		public AuthResult authenticate(	string username, 
										string password, 
										int server_id, 
										ref Dictionary<int, int> roles, 
										ref bool exact_roles)
		{
			try
			{
				exact_roles = exactgroups;
				//Open Database connection
				db = DbConn.create(dbtype);
				db.open(dbserver, dbname, dbuser, dbpassword);
				//vBulletin
				if(forumtype == "vbulletin")
					return authVBulletin(username, password, server_id, ref roles, ref exact_roles);
				//phpBB3
				if(forumtype == "phpbb3")
					return authPhpBB3(username, password, server_id, ref roles, ref exact_roles);
				//SMF
				if(forumtype == "smf")
					return authSmf(username, password, server_id, ref roles, ref exact_roles);
				//WBB3
				if(forumtype == "wbb3")
					return authWbb3(username, password, server_id, ref roles, ref exact_roles);
			}
			catch(Exception e)
			{
				cq.logEx(e.Message);
			}
			finally
			{
				if(db != null)
					db.close();
			}
			return AuthResult.UNAUTHORIZED;
		}
		
		/// <summary>
		/// Converts the given list of forum group IDs to roles
		/// and adds them to assign.
		/// </summary>
		/// <param name="groups">
		/// The forum group IDs of the user
		/// </param>
		/// <param name="assign">
		/// Receives the role IDs with their levels
		/// </param>
		private void convertGroups(List<int> groups, Dictionary<int, int> assign)
		{
			foreach(int forumGroup in groups)
			{
				if(groupmapping.ContainsKey(forumGroup))
				{
					RoleMapping gmi = groupmapping[forumGroup];
					if(!assign.ContainsKey(gmi.RoleId))
						assign.Add(gmi.RoleId, gmi.RoleLevel);
				}
			}
		}
		private void convertGroups(string groups, List<int> outgroups)
		{
			string[] arGroups = groups.Split(',');
			foreach(string forumGroup in arGroups)
			{
				int forumGroupInt = DbTools.parseInt(forumGroup.Trim());
				outgroups.Add(forumGroupInt);
			}
		}
		
		/// <summary>
		/// Calculates 32 character MD5 checksum of data
		/// </summary>
		/// <param name="data">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// Hex representation of MD5 checksum
		/// </returns>
		public static string md5(string data)
		{
			byte[] utf8_array = System.Text.Encoding.UTF8.GetBytes(data);
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] md5_calc = md5.ComputeHash( utf8_array );
			
			return toHex(md5_calc);
		}
		
		private string sha1(string data)
		{
			byte[] utf8_array = System.Text.Encoding.UTF8.GetBytes(data);
			System.Security.Cryptography.SHA1 sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] sha_calc = sha.ComputeHash( utf8_array );
			
			return toHex(sha_calc);
		}
		
		/// <summary>
		/// Format binary data as hex string
		/// </summary>
		/// <param name="data">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		public static string toHex(byte[] data)
		{
			string result = "";
			for(int i=0;i<data.Length;i++)
				result += data[i].ToString("x").PadLeft(2, '0');
			return result;
		}
		
		#region Authentication Methods
		
		/// <summary>
		/// Authenticates forum user against a vBulletin forum
		/// </summary>
		private AuthResult authVBulletin(	string username,
		                       			string password,
		                       			int server_id,
		                       			ref Dictionary<int, int> roles,
		                       			ref bool exact_roles)
		{
			try
			{
				//Get user info
				string query = "";
				query += "SELECT usergroupid, membergroupids, password, salt ";
				query += "FROM " + tableprefix + "user ";
				query += "WHERE username = '" + DbTools.checkString(username) + "'";
				
				DbResult dbr = db.query(query);
				if(dbr.eof())
					return AuthResult.UNAUTHORIZED;
				
				int primary_group = dbr.fieldInt("usergroupid");
				string secondary_groups = dbr.fieldString("membergroupids");
				string correctpassword = dbr.fieldString("password");
				string salt = dbr.fieldString("salt");
				
				if(correctpassword != md5(md5(password) + salt))
					return AuthResult.UNAUTHORIZED;
				
				//Convert groups
				List<int> groups = new List<int>();
				groups.Add(primary_group);
				convertGroups(secondary_groups, groups);
				convertGroups(groups, roles);
				
				return AuthResult.AUTHORIZED;
			}
			catch(Exception e)
			{
				cq.logEx("authVBulletin() : " + e.Message);
			}
			return AuthResult.UNAUTHORIZED;
		}
		
		/// <summary>
		/// Authenticates forum user against a phpBB3 forum
		/// </summary>
		private AuthResult authPhpBB3(	string username,
		                       		string password,
		                       		int server_id,
		                       		ref Dictionary<int, int> roles,
		                       		ref bool exact_roles)
		{
			try
			{
				//Get user info
				string query = "";
				query += "SELECT user_id, group_id, user_password ";
				query += "FROM " + tableprefix + "users ";
				query += "WHERE username = '" + DbTools.checkString(username) + "'";
				
				DbResult dbr = db.query(query);
				if(dbr.eof())
					return AuthResult.UNAUTHORIZED;
				
				int user_id = dbr.fieldInt("user_id");
				int primary_group = dbr.fieldInt("group_id");
				string correctpassword = dbr.fieldString("user_password");
				
				string crypthash = PasswordHasher.ComputeCryptHash(password, correctpassword);
				string md5hash = md5(password);
				if(correctpassword != crypthash && correctpassword != md5hash)
					return AuthResult.UNAUTHORIZED;
				
				//Collect groups
				List<int> groups = new List<int>();
				groups.Add(primary_group);
				
				query = "SELECT group_id ";
				query += "FROM " + tableprefix + "user_group ";
				query += "WHERE user_id = " + user_id;
				dbr = db.query(query);
				while(!dbr.eof())
				{
					groups.Add(dbr.fieldInt("group_id"));
					dbr.nextRow();
				}
				convertGroups(groups, roles);
				
				return AuthResult.AUTHORIZED;
			}
			catch(Exception e)
			{
				cq.logEx("authPhpBB3() : " + e.Message);
			}
			return AuthResult.UNAUTHORIZED;
		}
		
		/// <summary>
		/// Authenticates forum user against a SMF forum
		/// </summary>
		/// <param name="username">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="password">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="server_id">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="roles">
		/// A <see cref="Dictionary<System.Int32, System.Int32>"/>
		/// </param>
		/// <param name="exact_roles">
		/// A <see cref="System.Boolean"/>
		/// </param>
		/// <returns>
		/// A <see cref="AuthResult"/>
		/// </returns>
		private AuthResult authSmf(	string username,
		                       		string password,
		                       		int server_id,
		                       		ref Dictionary<int, int> roles,
		                       		ref bool exact_roles)
		{
			try
			{
				//Get user info
				string query = "";
				query += "SELECT ID_GROUP, passwd, additionalGroups, memberName ";
				query += "FROM " + tableprefix + "members ";
				query += "WHERE memberName = '" + DbTools.checkString(username) + "'";
				
				DbResult dbr = db.query(query);
				if(dbr.eof())
					return AuthResult.UNAUTHORIZED;
				
				string correctpassword = dbr.fieldString("passwd");
				string correctusername = dbr.fieldString("memberName");
				string secondary_groups = dbr.fieldString("additionalGroups");
				int primary_group = dbr.fieldInt("ID_GROUP");
				
				if(correctpassword != sha1(correctusername.ToLower() + password))
					return AuthResult.UNAUTHORIZED;
				
				//Convert groups
				List<int> groups = new List<int>();
				groups.Add(primary_group);
				convertGroups(secondary_groups, groups);
				convertGroups(groups, roles);
				
				return AuthResult.AUTHORIZED;
			}
			catch(Exception e)
			{
				cq.logEx("authSmf() : " + e.Message);
			}
			return AuthResult.UNAUTHORIZED;
		}
		
		/// <summary>
		/// Authenticates forum user against a WBB3 forum
		/// </summary>
		private AuthResult authWbb3(	string username,
		                       		string password,
		                       		int server_id,
		                       		ref Dictionary<int, int> roles,
		                       		ref bool exact_roles)
		{
			try
			{
				//Get user info
				string query = "";
				query += "SELECT userID, password, salt ";
				query += "FROM " + tableprefix + "user ";
				query += "WHERE username = '" + DbTools.checkString(username) + "'";
				
				DbResult dbr = db.query(query);
				if(dbr.eof())
					return AuthResult.UNAUTHORIZED;
				
				string correctpassword = dbr.fieldString("password");
				string salt = dbr.fieldString("salt");
				int user_id = dbr.fieldInt("userid");
				
				//All supported combinations of the salted hash
				string[] candidates = new string[]
				{
					sha1(salt + sha1(sha1(password) + salt)),
					sha1(salt + sha1(salt + sha1(password))),
					sha1(salt + sha1(password + salt)),
					sha1(salt + sha1(salt + password)),
					md5(salt + md5(md5(password) + salt)),
					md5(salt + md5(salt + md5(password))),
					md5(salt + md5(password + salt)),
					md5(salt + md5(salt + password))
				};
				if(Array.IndexOf(candidates, correctpassword) < 0)
					return AuthResult.UNAUTHORIZED;
				
				//Collect groups
				List<int> groups = new List<int>();
				
				query = "SELECT groupID ";
				query += "FROM " + tableprefix + "user_to_groups ";
				query += "WHERE userID = " + user_id;
				dbr = db.query(query);
				while(!dbr.eof())
				{
					groups.Add(dbr.fieldInt("groupid"));
					dbr.nextRow();
				}
				convertGroups(groups, roles);
				
				return AuthResult.AUTHORIZED;
			}
			catch(Exception e)
			{
				cq.logEx("authWbb3() : " + e.Message);
			}
			return AuthResult.UNAUTHORIZED;
		}
		#endregion
		
		#region Plugin base
		///<summary>
		///Returns an ID unique to the plugin
		///</summary>
		public string	getID()
		{
			return PLUGIN_ID;
		}
		
		///<summary>
		///Returns a descriptive name of the plugin
		///</summary>
		public string 	getName()
		{
			return PLUGIN_NAME;
		}
		
		///<summary>
		///Returns a description of what this plugin supposed to do
		///Can be more than one lines.
		///</summary>
		public string	getDescription()
		{
			return PLUGIN_DESCRIPTION;
		}
		
		///<summary>
		///The major version number of the plugin
		///</summary>
		public int	getVersionMajor()
		{
			return VERSION_MAJOR;
		}
		
		///<summary>
		///The minor version number of the plugin
		///</summary>
		public int	getVersionMinor()
		{
			return VERSION_MINOR;
		}
		
		public PluginType getPluginType()
		{
			return PluginType.AUTHENTICATION_PLUGIN;
		}
		#endregion
	}
}
