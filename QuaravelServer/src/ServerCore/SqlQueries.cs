/*
 * Supplies the SQL text for every database operation on the sv_ tables. Each static method builds
 * one statement and returns it. The caller runs it and must bind a value for every @-named
 * placeholder in it. The class keeps no state, so the methods can be called in any order, and each
 * call builds a new string. Most tables get the same set of statements: selects, an insert, an
 * update by key, deletes by key or by owning server, user or channel, and a COUNT that tests
 * whether a row exists. The inserts return no generated id, so matching SELECT id or SELECT
 * MAX(id) queries read the id back using the row's other columns.
 */
namespace ServerCore
{
	/// <summary>
	/// Most selects use SELECT *, so the columns returned follow each table's own layout. Adding or
	/// renaming a column therefore changes what callers receive, as well as which placeholder names
	/// they must bind for the inserts and updates.
	/// </summary>
	public class SqlQueries
	{
		// Methods

		//select sv_ban
		public static string aqt()
		{
			// Returns every column of the ban rows for one IP on one server. The pair server_id
			// and ip is also the match key of the update, delete and count statements below, so if
			// several rows share a pair, all of them are read, changed or removed together.
			string text = "";
			// Each fragment ends in a space so the concatenated clauses stay apart; without it,
			// for example, "sv_ban" and "WHERE" would run together into one word.
			text += "SELECT * FROM sv_ban ";
			text += "WHERE server_id = @server_id ";
			text += "AND ip = @ip";
			return text;
		}

		//insert sv_ban
		public static string aqu()
		{
			// The VALUES list matches the column list by position, not by name, so the six columns
			// and six placeholders must stay in the same order.
			string text = "";
			text += "INSERT INTO sv_ban (";
			text += "server_id, ";
			text += "ip, ";
			text += "date, ";
			text += "banned_by, ";
			text += "reason, ";
			text += "endtime";
			text += ") VALUES (";
			text += "@server_id, ";
			text += "@ip, ";
			text += "@date, ";
			text += "@banned_by, ";
			text += "@reason, ";
			text += "@endtime)";
			return text;
		}

		//update sv_ban
		public static string aqv()
		{
			// Only date, reason and endtime change. server_id and ip form the match key, so this
			// statement cannot move a ban to another IP or server.
			string text = "";
			text += "UPDATE sv_ban SET ";
			text += "date = @date, ";
			text += "reason = @reason, ";
			text += "endtime = @endtime ";
			text += "WHERE server_id = @server_id ";
			text += "AND ip = @ip";
			return text;
		}

		//delete sv_ban
		public static string aqw()
		{
			// Removes the ban for one IP on one server; if no row matches, it deletes nothing and
			// does not fail.
			string text = "";
			text += "DELETE FROM sv_ban ";
			text += "WHERE server_id = @server_id ";
			text += "AND ip = @ip";
			return text;
		}

		/// <summary>
		/// Has no ip filter, so it removes every ban row whose server_id equals the bound value.
		/// </summary>
		public static string aqx()
		{
			string text = "";
			text += "DELETE FROM sv_ban ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		//exists sv_ban
		public static string aqy()
		{
			// COUNT(*) always yields exactly one number, zero when no ban exists for the pair, so
			// the caller reads a single scalar instead of rows.
			string text = "";
			text += "SELECT COUNT(*) FROM sv_ban ";
			text += "WHERE server_id = @server_id ";
			text += "AND ip = @ip";
			return text;
		}

		//get banlist sv_ban
		public static string aqz()
		{
			// ORDER BY with no direction sorts ascending, so the oldest ban date comes first.
			string text = "";
			text += "SELECT * FROM sv_ban ";
			text += "WHERE server_id = @server_id ";
			text += "ORDER BY date";
			return text;
		}

		public static string a()
		{
			string text = "";
			text += "SELECT * FROM sv_ban ";
			text += "WHERE server_id = @server_id ";
			text += "AND endtime < @endtime";
			return text;
		}

		/// <summary>
		/// Unlike aqz, this has no server filter and returns the bans of all servers in one list
		/// sorted by date.
		/// </summary>
		public static string A()
		{
			string text = "";
			text += "SELECT * FROM sv_ban ";
			text += "ORDER BY date";
			return text;
		}

		public static string b()
		{
			return "SELECT * FROM sv_channel WHERE id = @id";
		}

		public static string B()
		{
			// Finds a channel id by name under one parent on one server, so the same name may
			// appear under different parents. The insert in F returns no id, and this query can
			// recover it from the name, parent and server just written.
			string text = "";
			text += "SELECT id FROM sv_channel ";
			text += "WHERE name = @name ";
			text += "AND parent_id = @parent_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string c()
		{
			// Lists the channels of every server, sorted only by name, so channels from different
			// servers are interleaved.
			string text = "";
			text += "SELECT * FROM sv_channel ";
			text += "ORDER BY name";
			return text;
		}

		public static string C()
		{
			// Same ordering as c, limited to one server's channels.
			string text = "";
			text += "SELECT * FROM sv_channel ";
			text += "WHERE server_id = @server_id ";
			text += "ORDER BY name";
			return text;
		}

		public static string d()
		{
			// Returns how many channels already use this name under this parent on this server;
			// zero means the name is free there.
			string text = "";
			text += "SELECT COUNT(id) FROM sv_channel ";
			text += "WHERE name = @name ";
			text += "AND parent_id = @parent_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string D()
		{
			// Gives 1 only when the id exists and also belongs to the given server. An id that
			// exists on another server yields 0.
			string text = "";
			text += "SELECT COUNT(id) FROM sv_channel ";
			text += "WHERE id = @id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string e()
		{
			// Checks that the id exists on any server; compare D, which also requires a server
			// match.
			string text = "";
			text += "SELECT COUNT(id) FROM sv_channel ";
			text += "WHERE id = @id";
			return text;
		}

		public static string E()
		{
			// Touches sv_channel only. Bans and voice groups keyed by channel_id have their own
			// deletes, ChannelBanDeleteByChannel and VoiceGroupDeleteByChannel.
			string text = "";
			text += "DELETE FROM sv_channel WHERE id = @id";
			return text;
		}

		public static string f()
		{
			string text = "";
			// ChannelBanDeleteByUserAndServer, VoiceGroupDeleteByServer and avp find a server's
			// channels through a subquery on sv_channel. If they run after this delete, they match
			// nothing.
			text += "DELETE FROM sv_channel WHERE server_id = @server_id";
			return text;
		}

		public static string F()
		{
			string text = "";
			// Twenty-two columns, with id not among them, so the database supplies the key. Every
			// listed placeholder must be bound.
			text += "INSERT INTO sv_channel (";
			text += "parent_id, ";
			text += "server_id, ";
			text += "max_users, ";
			text += "name, ";
			text += "topic, ";
			text += "description, ";
			text += "password, ";
			text += "date_created, ";
			text += "codec, ";
			text += "quality, ";
			text += "admin_only, ";
			text += "no_anonymous, ";
			text += "no_temp_subchannels, ";
			text += "no_reg_subchannels, ";
			text += "no_admin_subchannels, ";
			text += "moderated, ";
			text += "hidden, ";
			text += "created_by, ";
			text += "type, ";
			text += "time_to_live, ";
			text += "position, ";
			text += "role_id";
			text += ") VALUES (";
			text += "@parent_id, ";
			text += "@server_id, ";
			text += "@max_users, ";
			text += "@name, ";
			text += "@topic, ";
			text += "@description, ";
			text += "@password, ";
			text += "@date_created, ";
			text += "@codec, ";
			text += "@quality, ";
			text += "@admin_only, ";
			text += "@no_anonymous, ";
			text += "@no_temp_subchannels, ";
			text += "@no_reg_subchannels, ";
			text += "@no_admin_subchannels, ";
			text += "@moderated, ";
			text += "@hidden, ";
			text += "@created_by, ";
			text += "@type, ";
			text += "@time_to_live, ";
			text += "@position, ";
			text += "@role_id)";
			return text;
		}

		public static string g()
		{
			string text = "";
			// Overwrites all 22 columns except id. A change to a single field still needs every
			// current value bound, or the other columns are set from whatever the caller passes.
			text += "UPDATE sv_channel SET ";
			text += "parent_id = @parent_id, ";
			text += "server_id = @server_id, ";
			text += "max_users = @max_users, ";
			text += "name = @name, ";
			text += "topic = @topic, ";
			text += "description = @description, ";
			text += "password = @password, ";
			text += "date_created = @date_created, ";
			text += "codec = @codec, ";
			text += "quality = @quality, ";
			text += "admin_only = @admin_only, ";
			text += "no_anonymous = @no_anonymous, ";
			text += "no_temp_subchannels = @no_temp_subchannels, ";
			text += "no_reg_subchannels = @no_reg_subchannels, ";
			text += "no_admin_subchannels = @no_admin_subchannels, ";
			text += "moderated = @moderated, ";
			text += "hidden = @hidden, ";
			text += "created_by = @created_by, ";
			text += "type = @type, ";
			text += "time_to_live = @time_to_live, ";
			text += "position = @position, ";
			text += "role_id = @role_id ";
			text += "WHERE id = @id";
			return text;
		}

		public static string G()
		{
			string text = "";
			// Takes no parameters and runs across all servers. Channels whose codec is an empty
			// string get 'SPEX'; NULL codecs are not matched, because NULL is not equal to ''.
			text += "UPDATE sv_channel SET ";
			text += "codec = 'SPEX' ";
			text += "WHERE codec = ''";
			return text;
		}

		public static string h()
		{
			string text = "";
			// Swaps one codec and quality pair for another on every channel of a server, using
			// separate names for the old and new values. For example, binding @codec 'CELT',
			// @quality 2, @codec_new 'SPEX' and @quality_new 5 moves every CELT quality 2 channel
			// on that server to SPEX quality 5.
			text += "UPDATE sv_channel SET ";
			text += "codec = @codec_new, ";
			text += "quality = @quality_new ";
			text += "WHERE server_id = @server_id ";
			text += "AND codec = @codec ";
			text += "AND quality = @quality ";
			return text;
		}

		public static string ChannelBanSelectByChannelAndUser()
		{
			string text = "";
			// Channel bans are keyed by channel_id and user_id, whereas server bans in sv_ban are
			// keyed by server and IP.
			text += "SELECT * FROM sv_channel_ban ";
			text += "WHERE channel_id = @channel_id ";
			text += "AND user_id = @user_id ";
			return text;
		}

		public static string ChannelBanInsert()
		{
			string text = "";
			// Mirrors the server-ban insert, with channel_id and user_id in place of server_id and
			// ip; order of columns and placeholders must match.
			text += "INSERT INTO sv_channel_ban (";
			text += "channel_id, ";
			text += "user_id, ";
			text += "date, ";
			text += "banned_by, ";
			text += "reason, ";
			text += "endtime";
			text += ") VALUES (";
			text += "@channel_id, ";
			text += "@user_id, ";
			text += "@date, ";
			text += "@banned_by, ";
			text += "@reason, ";
			text += "@endtime)";
			return text;
		}

		public static string ChannelBanUpdate()
		{
			string text = "";
			// Changes date, reason and endtime only; the channel and user pair stays the key.
			text += "UPDATE sv_channel_ban SET ";
			text += "date = @date, ";
			text += "reason = @reason, ";
			text += "endtime = @endtime ";
			text += "WHERE channel_id = @channel_id ";
			text += "AND user_id = @user_id";
			return text;
		}

		public static string ChannelBanDeleteByChannelAndUser()
		{
			string text = "";
			// Deletes the ban for one user in one channel, and nothing if none exists.
			text += "DELETE FROM sv_channel_ban ";
			text += "WHERE channel_id = @channel_id ";
			text += "AND user_id = @user_id";
			return text;
		}

		public static string ChannelBanCountByChannelAndUser()
		{
			string text = "";
			// Yields a single count, so zero or more than zero answers whether this user is banned
			// in this channel.
			text += "SELECT COUNT(*) FROM sv_channel_ban ";
			text += "WHERE channel_id = @channel_id ";
			text += "AND user_id = @user_id";
			return text;
		}

		public static string ChannelBanDeleteByChannel()
		{
			string text = "";
			// Clears every ban on one channel, whoever it applies to.
			text += "DELETE FROM sv_channel_ban ";
			text += "WHERE channel_id = @channel_id";
			return text;
		}

		public static string ChannelBanDeleteByUser()
		{
			string text = "";
			// Clears one user's bans on every channel of every server.
			text += "DELETE FROM sv_channel_ban ";
			text += "WHERE user_id = @user_id";
			return text;
		}

		public static string ChannelBanDeleteByUserAndServer()
		{
			string text = "";
			// sv_channel_ban has no server_id, so the server is reached through the subquery on
			// sv_channel. For example, with channels 4 and 9 on server 2, binding server 2 removes
			// the user's bans on channels 4 and 9 only.
			text += "DELETE FROM sv_channel_ban ";
			text += "WHERE user_id = @user_id ";
			text += "AND channel_id IN (SELECT id FROM sv_channel WHERE server_id = @server_id)";
			return text;
		}

		public static string ChannelBanSelectByChannelOrdered()
		{
			string text = "";
			// Bans of one channel, oldest date first.
			text += "SELECT * FROM sv_channel_ban ";
			text += "WHERE channel_id = @channel_id ";
			text += "ORDER BY date";
			return text;
		}

		public static string ChannelBanSelectExpiredByServer()
		{
			string text = "";
			// The join adds sv_channel.server_id after all the ban columns. endtime must be
			// strictly earlier than the bound, so a ban ending exactly at @endtime is not
			// returned.
			text += "SELECT sv_channel_ban.*, sv_channel.server_id ";
			text += "FROM sv_channel_ban ";
			text += "INNER JOIN sv_channel ON sv_channel.id = sv_channel_ban.channel_id ";
			text += "WHERE sv_channel_ban.endtime < @endtime ";
			text += "AND sv_channel.server_id = @server_id";
			return text;
		}

		public static string ChannelBanSelectAllOrdered()
		{
			// All channel bans of all channels, sorted by date only.
			return "SELECT * FROM sv_channel_ban ORDER BY date";
		}

		public static string CodecSelectByIdQualityServer()
		{
			string text = "";
			// A codec row is keyed by id, quality and server_id together. The defaults below show
			// id holding a codec name such as 'SPEX', not a number.
			text += "SELECT * FROM sv_codec ";
			text += "WHERE id = @id ";
			text += "AND quality = @quality ";
			text += "AND server_id = @server_id ";
			return text;
		}

		public static string CodecInsert()
		{
			string text = "";
			// Four columns; id is supplied by the caller here, unlike the tables whose inserts
			// leave id to the database.
			text += "INSERT INTO sv_codec (";
			text += "id, ";
			text += "quality, ";
			text += "qualityname, ";
			text += "server_id ";
			text += ") VALUES (";
			text += "@id, ";
			text += "@quality, ";
			text += "@qualityname, ";
			text += "@server_id)";
			return text;
		}

		public static string CodecUpdateName()
		{
			string text = "";
			// Only the display name changes; id, quality and server_id stay as the key.
			text += "UPDATE sv_codec SET ";
			text += "qualityname = @qualityname ";
			text += "WHERE id = @id ";
			text += "AND quality = @quality ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string CodecDeleteByIdQualityServer()
		{
			string text = "";
			// Removes one codec quality from one server.
			text += "DELETE FROM sv_codec ";
			text += "WHERE id = @id ";
			text += "AND quality = @quality ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string CodecDeleteByServer()
		{
			string text = "";
			// Removes every codec row of one server.
			text += "DELETE FROM sv_codec ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		public static string CodecCountByIdQualityServer()
		{
			string text = "";
			// Counts rows with this id, quality and server, to tell whether the entry exists
			// before inserting or updating.
			text += "SELECT COUNT(*) FROM sv_codec ";
			text += "WHERE id = @id ";
			text += "AND quality = @quality ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string CodecSelectAllOrdered()
		{
			string text = "";
			// Sorts by codec id, then by quality within each id, for example CELT 0, CELT 1, CELT
			// 2, then GSM6 0, then SPEX 0 onward.
			text += "SELECT * FROM sv_codec ";
			text += "ORDER BY id, quality";
			return text;
		}

		public static string CodecSelectByServerOrdered()
		{
			string text = "";
			text += "SELECT * FROM sv_codec ";
			text += "WHERE server_id = @server_id ";
			text += "ORDER BY id, quality";
			return text;
		}

		public static string CodecCountByServer()
		{
			string text = "";
			// The alias "count" names the result column. CodecInsertDefaults inserts with no
			// existence check, so this count lets a caller see whether a server already has codec
			// rows before seeding.
			text += "SELECT COUNT(*) AS count FROM sv_codec ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		public static string CodecInsertDefaults()
		{
			string text = "";
			// Fourteen INSERT statements separated by semicolons in one string, all bound to the
			// same @server_id: CELT qualities 0 to 2, SPEX qualities 0 to 9 and GSM6 quality 0.
			// The whole batch runs as a single command, so the driver must accept several
			// statements at once.
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('CELT',0,'CELT 32kbits/32khz (32kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('CELT',1,'CELT 40kbits/32khz (40kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('CELT',2,'CELT 48kbits/32khz (48kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			// 'SPEX' is also the value that G and ServerResetEmptyCodec write into empty codec
			// fields, and it appears among these seeded ids.
			text += "('SPEX',0,'Speex 8kbits/16khz (8kbits / 16khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',1,'Speex 12kbits/16khz (12kbits / 16khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',2,'Speex 16kbits/16khz (16kbits / 16khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',3,'Speex 24kbits/16khz (24kbits / 16khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',4,'Speex 32kbits/16khz (32kbits / 16khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',5,'Speex 16kbits/32khz (16kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',6,'Speex 24kbits/32khz (24kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',7,'Speex 32kbits/32khz (32kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',8,'Speex 38kbits/32khz (38kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('SPEX',9,'Speex 44kbits/32khz (44kbits / 32khz / 1ch)', @server_id); ";
			text += "INSERT INTO sv_codec (id, quality, qualityname, server_id) VALUES ";
			text += "('GSM6',0,'GSM 52kbits/32khz', @server_id); ";
			return text;
		}

		public static string FileSelectByPathPluginServer()
		{
			string text = "";
			// A file is identified by path, plugin and server together, so the same path may exist
			// under different plugins or servers.
			text += "SELECT * FROM sv_file ";
			text += "WHERE path = @path ";
			text += "AND plugin = @plugin ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string FileSelectById()
		{
			// Looks up a file by its generated id instead of by path.
			return "SELECT * FROM sv_file WHERE id = @id";
		}

		public static string FileInsert()
		{
			string text = "";
			// Seven columns, with no id, so the key is generated.
			// FileSelectMaxIdByPathPluginServer can then read it back.
			text += "INSERT INTO sv_file (";
			text += "plugin, ";
			text += "path, ";
			text += "user_id, ";
			text += "created, ";
			text += "accessed, ";
			text += "filelen, ";
			text += "server_id";
			text += ") VALUES (";
			text += "@plugin, ";
			text += "@path, ";
			text += "@user_id, ";
			text += "@created, ";
			text += "@accessed, ";
			text += "@filelen, ";
			text += "@server_id)";
			return text;
		}

		public static string FileSelectMaxIdByPathPluginServer()
		{
			string text = "";
			// Returns NULL, not zero, when no file matches. If several rows share path, plugin and
			// server, it returns the highest id among them.
			text += "SELECT MAX(id) FROM sv_file ";
			text += "WHERE path = @path ";
			text += "AND plugin = @plugin ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string FileUpdate()
		{
			string text = "";
			// Rewrites every column except id, so all seven values and @id must be bound.
			text += "UPDATE sv_file SET ";
			text += "plugin = @plugin, ";
			text += "path = @path, ";
			text += "user_id = @user_id, ";
			text += "created = @created, ";
			text += "accessed = @accessed, ";
			text += "filelen = @filelen, ";
			text += "server_id = @server_id ";
			text += "WHERE id = @id";
			return text;
		}

		public static string FileUpdateAccessed()
		{
			string text = "";
			// Changes only the access time of one file, leaving the other columns as they are.
			text += "UPDATE sv_file SET accessed = @accessed ";
			text += "WHERE id = @id";
			return text;
		}

		public static string FileDeleteById()
		{
			// Removes one file row by id.
			return "DELETE FROM sv_file WHERE id = @id";
		}

		public static string FileDeleteByUser()
		{
			string text = "";
			// Removes a user's files on every server.
			text += "DELETE FROM sv_file ";
			text += "WHERE user_id = @user_id";
			return text;
		}

		public static string FileDeleteByUserAndServer()
		{
			string text = "";
			// Removes a user's files on one server only.
			text += "DELETE FROM sv_file ";
			text += "WHERE user_id = @user_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string FileCountByPathPluginServer()
		{
			string text = "";
			// Counts files with this path, plugin and server; zero means the combination is
			// unused.
			text += "SELECT COUNT(id) FROM sv_file ";
			text += "WHERE path = @path ";
			text += "AND plugin = @plugin ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string FileSelectAllOrdered()
		{
			// Sorts all files by server, then plugin, then path, so each server's files stay
			// together.
			return "SELECT * FROM sv_file ORDER BY server_id, plugin, path";
		}

		public static string FileSelectByUser()
		{
			string text = "";
			// Covers every server; the sort is by plugin and then path.
			text += "SELECT * FROM sv_file ";
			text += "WHERE user_id = @user_id ";
			text += "ORDER BY plugin, path";
			return text;
		}

		public static string FileSelectByUserAndServer()
		{
			string text = "";
			// Same as FileSelectByUser, limited to one server.
			text += "SELECT * FROM sv_file ";
			text += "WHERE user_id = @user_id ";
			text += "AND server_id = @server_id ";
			text += "ORDER BY plugin, path";
			return text;
		}

		public static string FileSelectByServer()
		{
			string text = "";
			// Lists all files on one server, grouped by plugin.
			text += "SELECT * FROM sv_file ";
			text += "WHERE server_id = @server_id ";
			text += "ORDER BY plugin, path";
			return text;
		}

		public static string FileSelectByServerAndPlugin()
		{
			string text = "";
			// With the plugin fixed, only path is left to sort on.
			text += "SELECT * FROM sv_file ";
			text += "WHERE server_id = @server_id ";
			text += "AND plugin = @plugin ";
			text += "ORDER BY path";
			return text;
		}

		public static string PluginSelectByIdAndServer()
		{
			// A plugin row is keyed by id and server_id, so one plugin id has a separate row for
			// each server.
			return "SELECT * FROM sv_plugin WHERE id = @id AND server_id = @server_id";
		}

		public static string PluginInsert()
		{
			// usedquota is stored exactly as bound; none of the sv_file statements change it.
			string text = "";
			text += "INSERT INTO sv_plugin (";
			text += "id, ";
			text += "server_id, ";
			text += "filequota, ";
			text += "usedquota";
			text += ") VALUES (";
			text += "@id, ";
			text += "@server_id, ";
			text += "@filequota, ";
			text += "@usedquota)";
			return text;
		}

		public static string PluginUpdate()
		{
			string text = "";
			// Sets both quota values for one plugin on one server.
			text += "UPDATE sv_plugin SET ";
			text += "filequota = @filequota, ";
			text += "usedquota = @usedquota ";
			text += "WHERE id = @id AND server_id = @server_id";
			return text;
		}

		public static string PluginDeleteByIdAndServer()
		{
			// Removes the plugin row for one server only.
			return "DELETE FROM sv_plugin WHERE id = @id AND server_id = @server_id";
		}

		public static string PluginCountByIdAndServer()
		{
			string text = "";
			// Gives 1 or 0 for whether this plugin has a row on this server.
			text += "SELECT COUNT(id) FROM sv_plugin ";
			text += "WHERE id = @id AND server_id = @server_id";
			return text;
		}

		public static string PluginSelectByServer()
		{
			// All plugin rows of one server, sorted by plugin id.
			return "SELECT * FROM sv_plugin WHERE server_id = @server_id ORDER BY id";
		}

		public static string PermissionSelectById()
		{
			// Permissions carry no server_id, so this list is shared by all servers.
			return "SELECT * FROM sv_permissionlist WHERE id = @id";
		}

		public static string PermissionInsert()
		{
			string text = "";
			// Seven columns, with id generated; min_value and max_value store the bounds bound by
			// the caller.
			text += "INSERT INTO sv_permissionlist (";
			text += "name, ";
			text += "description, ";
			text += "type, ";
			text += "datatype, ";
			text += "plugin, ";
			text += "min_value, ";
			text += "max_value";
			text += ") VALUES (";
			text += "@name, ";
			text += "@description, ";
			text += "@type, ";
			text += "@datatype, ";
			text += "@plugin, ";
			text += "@min_value, ";
			text += "@max_value)";
			return text;
		}

		public static string PermissionSelectIdByName()
		{
			string text = "";
			// Recovers a permission id from its name after an insert. If several rows share a
			// name, every one of their ids is returned.
			text += "SELECT id FROM sv_permissionlist ";
			text += "WHERE name = @name";
			return text;
		}

		public static string PermissionUpdate()
		{
			string text = "";
			// Rewrites every column except id.
			text += "UPDATE sv_permissionlist SET ";
			text += "name = @name, ";
			text += "description = @description, ";
			text += "type = @type, ";
			text += "datatype = @datatype, ";
			text += "plugin = @plugin, ";
			text += "min_value = @min_value, ";
			text += "max_value = @max_value ";
			text += "WHERE id = @id";
			return text;
		}

		public static string PermissionDeleteById()
		{
			// Removes one permission definition. Role grants in sv_rolepermission that refer to it
			// are not touched by this statement.
			return "DELETE FROM sv_permissionlist WHERE id = @id";
		}

		public static string PermissionCountById()
		{
			string text = "";
			// Gives 1 or 0 for whether the permission id exists.
			text += "SELECT COUNT(id) FROM sv_permissionlist ";
			text += "WHERE id = @id";
			return text;
		}

		public static string PermissionCountByName()
		{
			string text = "";
			// Used to test whether a name is taken; zero means free.
			text += "SELECT COUNT(id) FROM sv_permissionlist ";
			text += "WHERE name = @name";
			return text;
		}

		public static string PermissionSelectAllOrdered()
		{
			// Lists every permission, sorted by name.
			return "SELECT * FROM sv_permissionlist ORDER BY name";
		}

		public static string RoleSelectById()
		{
			// Looks up a role by its generated id.
			return "SELECT * FROM sv_role WHERE id = @id";
		}

		public static string RoleInsert()
		{
			string text = "";
			// Only name and server_id are stored; the id is generated.
			text += "INSERT INTO sv_role (";
			text += "name, ";
			text += "server_id";
			text += ") VALUES (";
			text += "@name, ";
			text += "@server_id)";
			return text;
		}

		public static string RoleSelectMaxIdByName()
		{
			string text = "";
			// Not filtered by server, so if two servers each have a role of the same name, this
			// returns the higher of the two ids.
			text += "SELECT MAX(id) FROM sv_role ";
			text += "WHERE name = @name";
			return text;
		}

		public static string RoleUpdate()
		{
			string text = "";
			// Can move a role to another server by binding a new @server_id.
			text += "UPDATE sv_role SET ";
			text += "name = @name, ";
			text += "server_id = @server_id ";
			text += "WHERE id = @id";
			return text;
		}

		public static string RoleDeleteById()
		{
			// Removes only the role row. RolePermissionDeleteByRole and UserRoleDeleteByRole
			// remove the rows that refer to it.
			return "DELETE FROM sv_role WHERE id = @id";
		}

		public static string RoleCountById()
		{
			string text = "";
			text += "SELECT COUNT(id) FROM sv_role ";
			// Tests whether the role exists at all, on any server.
			text += "WHERE id = @id";
			return text;
		}

		public static string RoleCountByIdAndServer()
		{
			string text = "";
			text += "SELECT COUNT(id) FROM sv_role ";
			text += "WHERE id = @id ";
			// A role stored with server_id 0 counts for every server. For example, role 7 with
			// server_id 0 gives 1 for @server_id 3, while role 8 with server_id 5 gives 0 for the
			// same server.
			text += "AND (server_id = @server_id OR server_id = 0)";
			return text;
		}

		public static string RoleSelectAllOrdered()
		{
			// Lists the roles of every server, sorted by name.
			return "SELECT * FROM sv_role ORDER BY name";
		}

		public static string RoleSelectByServer()
		{
			// Returns only roles stored with exactly this server_id, so roles with server_id 0 are
			// not included here.
			return "SELECT * FROM sv_role WHERE server_id = @server_id ORDER BY name";
		}

		public static string RolePermissionSelectByRoleAndPermission()
		{
			// A grant is keyed by role_id and permission_id together.
			return "SELECT * FROM sv_rolepermission WHERE role_id = @role_id AND permission_id = @permission_id";
		}

		public static string RolePermissionInsert()
		{
			// may_execute and may_assign are stored separately, so a role can hold a permission
			// without being allowed to assign it, or the other way round.
			string text = "";
			text += "INSERT INTO sv_rolepermission (";
			text += "role_id, ";
			text += "permission_id, ";
			text += "may_execute, ";
			text += "may_assign";
			text += ") VALUES (";
			text += "@role_id, ";
			text += "@permission_id, ";
			text += "@may_execute, ";
			text += "@may_assign)";
			return text;
		}

		public static string RolePermissionUpdate()
		{
			string text = "";
			// Changes the two flags only; the role and permission pair stays the key.
			text += "UPDATE sv_rolepermission SET ";
			text += "may_execute = @may_execute, ";
			text += "may_assign =  @may_assign ";
			text += "WHERE role_id = @role_id ";
			text += "AND permission_id = @permission_id";
			return text;
		}

		public static string RolePermissionDeleteByRoleAndPermission()
		{
			// Removes one grant.
			return "DELETE FROM sv_rolepermission WHERE role_id = @role_id AND permission_id = @permission_id";
		}

		public static string RolePermissionDeleteByRole()
		{
			// Removes every grant held by the role.
			return "DELETE FROM sv_rolepermission WHERE role_id = @role_id";
		}

		public static string RolePermissionCountByRoleAndPermission()
		{
			string text = "";
			// Gives the number of grants for this role and permission pair; zero means none.
			text += "SELECT COUNT(*) FROM sv_rolepermission ";
			text += "WHERE role_id = @role_id AND permission_id = @permission_id";
			return text;
		}

		public static string RolePermissionSelectByRole()
		{
			string text = "";
			// The join adds the role's columns to each permission row of the chosen role.
			text += "SELECT * FROM sv_rolepermission ";
			text += "INNER JOIN sv_role on sv_role.id = sv_rolepermission.role_id ";
			text += "WHERE role_id = @role_id ";
			text += "ORDER BY name";
			return text;
		}

		public static string ServerSelectById()
		{
			// Looks up one server by id.
			return "SELECT * FROM sv_server WHERE id = @id";
		}

		public static string ServerSelectIdByNameAndPort()
		{
			// Reads back the generated id of a server from its name and port, since ServerInsert
			// returns none.
			string text = "";
			text += "SELECT id FROM sv_server ";
			text += "WHERE name = @name ";
			text += "AND port = @port";
			return text;
		}

		public static string ServerInsert()
		{
			string text = "";
			// Twenty-four columns with no id. The VALUES list must keep the same order as this
			// column list.
			text += "INSERT INTO sv_server (";
			text += "max_users, ";
			text += "name, ";
			text += "description, ";
			text += "password, ";
			text += "date_created, ";
			text += "port, ";
			text += "active, ";
			text += "no_anonymous, ";
			text += "homepage_url, ";
			text += "register, ";
			text += "list_on_svnetwork, ";
			text += "anon_role, ";
			text += "reg_role, ";
			text += "default_quality, ";
			text += "default_codec, ";
			text += "maintenance_mode, ";
			text += "maintenance_message, ";
			text += "maintenance_alt_server, ";
			text += "redirect, ";
			text += "redirect_active,";
			text += "banner_url,";
			text += "banner_link_url,";
			text += "banner_active,";
			text += "default_channel_id";
			text += ") VALUES (";
			text += "@max_users, ";
			text += "@name, ";
			text += "@description, ";
			text += "@password, ";
			text += "@date_created, ";
			text += "@port, ";
			text += "@active, ";
			text += "@no_anonymous, ";
			text += "@homepage_url, ";
			text += "@register, ";
			text += "@list_on_svnetwork, ";
			text += "@anon_role, ";
			text += "@reg_role, ";
			text += "@default_quality, ";
			text += "@default_codec, ";
			text += "@maintenance_mode, ";
			text += "@maintenance_message, ";
			text += "@maintenance_alt_server, ";
			text += "@redirect, ";
			text += "@redirect_active, ";
			text += "@banner_url, ";
			text += "@banner_link_url, ";
			text += "@banner_active, ";
			text += "@default_channel_id)";
			return text;
		}

		public static string ServerUpdate()
		{
			string text = "";
			// Rewrites all 24 columns for the server with @id.
			text += "UPDATE sv_server SET ";
			text += "max_users = @max_users, ";
			text += "name = @name, ";
			text += "description = @description, ";
			text += "password = @password, ";
			text += "date_created = @date_created, ";
			text += "port = @port, ";
			text += "active = @active, ";
			text += "no_anonymous = @no_anonymous, ";
			text += "homepage_url = @homepage_url, ";
			text += "register = @register, ";
			text += "list_on_svnetwork = @list_on_svnetwork, ";
			text += "anon_role = @anon_role, ";
			text += "reg_role = @reg_role, ";
			text += "default_quality = @default_quality, ";
			text += "default_codec = @default_codec, ";
			text += "maintenance_mode = @maintenance_mode, ";
			text += "maintenance_message = @maintenance_message, ";
			text += "maintenance_alt_server = @maintenance_alt_server, ";
			text += "redirect = @redirect, ";
			text += "redirect_active = @redirect_active, ";
			text += "banner_url = @banner_url, ";
			text += "banner_link_url = @banner_link_url, ";
			text += "banner_active = @banner_active, ";
			text += "default_channel_id = @default_channel_id ";
			text += "WHERE id = @id";
			return text;
		}

		public static string ServerDeleteById()
		{
			// Removes only the server row. Channels, bans, codecs, users and the other server_id
			// tables have their own deletes by server.
			return "DELETE FROM sv_server WHERE id = @id";
		}

		public static string ServerCountByPort()
		{
			// A count above zero means some server already uses this port.
			string text = "";
			text += "SELECT COUNT(id) FROM sv_server ";
			text += "WHERE port = @port";
			return text;
		}

		public static string ServerCountByOtherIdAndPort()
		{
			// Leaves out the server being edited, so keeping its own port gives 0. For example,
			// with servers 1 on port 9000 and 2 on port 9001, id 1 with port 9000 gives 0, but id
			// 1 with port 9001 gives 1.
			string text = "";
			text += "SELECT COUNT(id) FROM sv_server ";
			text += "WHERE id <> @id ";
			text += "AND port = @port";
			return text;
		}

		public static string ServerCountById()
		{
			string text = "";
			// Gives 1 or 0 for whether the server id exists.
			text += "SELECT COUNT(id) FROM sv_server ";
			text += "WHERE id = @id";
			return text;
		}

		public static string ServerSelectAllOrdered()
		{
			// Lists all servers, sorted by name.
			return "SELECT * FROM sv_server ORDER BY name";
		}

		public static string ServerResetEmptyCodec()
		{
			// The server-level counterpart of G: empty default_codec values become 'SPEX' on every
			// server, and NULL values are left alone.
			string text = "";
			text += "UPDATE sv_server SET ";
			text += "default_codec = 'SPEX' ";
			text += "WHERE default_codec = ''";
			return text;
		}

		public static string UserSelectById()
		{
			// Looks up one user by id.
			return "SELECT * FROM sv_user WHERE id = @id";
		}

		public static string UserSelectByNameAndServer()
		{
			// The LEFT JOIN keeps users who have no sv_user_server rows. A user matches either
			// through a link to the server or by owning it in sv_user.server_id, and anonymous
			// users are left out. SELECT * returns the columns of both tables.
			string text = "";
			text += "SELECT * FROM sv_user ";
			text += "LEFT JOIN sv_user_server ON sv_user_server.user_id = sv_user.id ";
			text += "WHERE sv_user.name = @name AND (sv_user_server.server_id = @server_id OR sv_user.server_id = @server_id) ";
			text += "AND is_anonymous = 0";
			return text;
		}

		public static string UserInsert()
		{
			string text = "";
			// Sixteen columns, with id generated; active, expires and date_expires are set only
			// here and are not part of UserUpdate.
			text += "INSERT INTO sv_user (";
			text += "name, ";
			text += "password, ";
			text += "date_created, ";
			text += "date_last_online, ";
			text += "is_admin, ";
			text += "is_anonymous, ";
			text += "nickname, ";
			text += "ip_address, ";
			text += "server_id, ";
			text += "active, ";
			text += "expires, ";
			text += "date_expires, ";
			text += "extauth, ";
			text += "extsource, ";
			text += "email, ";
			text += "info";
			text += ") VALUES (";
			text += "@name, ";
			text += "@password, ";
			text += "@date_created, ";
			text += "@date_last_online, ";
			text += "@is_admin, ";
			text += "@is_anonymous, ";
			text += "@nickname, ";
			text += "@ip_address, ";
			text += "@server_id, ";
			text += "@active, ";
			text += "@expires, ";
			text += "@date_expires, ";
			text += "@extauth, ";
			text += "@extsource, ";
			text += "@email, ";
			text += "@info)";
			return text;
		}

		public static string UserSelectMaxIdByName()
		{
			string text = "";
			// Reads back the highest user id with this name on any server, which is the key just
			// written when names do not repeat.
			text += "SELECT MAX(id) FROM sv_user ";
			text += "WHERE name = @name";
			return text;
		}

		public static string UserUpdate()
		{
			string text = "";
			// active, expires and date_expires are not in the SET list, so this update leaves them
			// as they were.
			text += "UPDATE sv_user SET ";
			text += "name = @name, ";
			text += "password = @password, ";
			text += "date_created = @date_created, ";
			text += "date_last_online = @date_last_online, ";
			text += "is_admin = @is_admin, ";
			text += "is_anonymous = @is_anonymous, ";
			text += "nickname = @nickname, ";
			text += "ip_address = @ip_address, ";
			text += "server_id = @server_id, ";
			text += "extauth = @extauth, ";
			text += "extsource = @extsource, ";
			text += "email = @email, ";
			text += "info = @info ";
			text += "WHERE id = @id";
			return text;
		}

		public static string UserDeleteById()
		{
			// Removes only the sv_user row. Roles, links, files and keys keyed by user_id have
			// their own deletes.
			return "DELETE FROM sv_user WHERE id = @id";
		}

		public static string UserCountByNameAndServer()
		{
			string text = "";
			// server_id 0 marks a user who counts on every server. For example, a user named X
			// with server_id 0 gives 1 for any @server_id, while one stored with server_id 4
			// counts only for server 4.
			text += "SELECT COUNT(id) FROM sv_user ";
			text += "WHERE name = @name ";
			text += "AND (server_id = 0 OR server_id = @server_id)";
			return text;
		}

		public static string UserCountByIdAndServer()
		{
			string text = "";
			text += "SELECT COUNT(id) FROM sv_user ";
			// Uses the same server_id 0 rule as the name check above, but keyed by id.
			text += "WHERE id = @id ";
			text += "AND (server_id = 0 OR server_id = @server_id)";
			return text;
		}

		public static string UserCountRegisteredById()
		{
			string text = "";
			text += "SELECT COUNT(id) FROM sv_user ";
			// A user counts as registered here when is_anonymous is 0; the server does not matter.
			text += "WHERE is_anonymous = 0 AND id = @id";
			return text;
		}

		public static string UserCountByIdAndServerJoin()
		{
			string text = "";
			// COUNT(*) counts joined rows, so a user with several link rows can give more than 1.
			// Test the result as above zero, not as equal to 1.
			text += "SELECT COUNT(*) FROM sv_user ";
			text += "LEFT JOIN sv_user_server ON sv_user_server.user_id = sv_user.id ";
			text += "WHERE sv_user.id = @id AND (sv_user_server.server_id = @server_id OR sv_user.server_id = @server_id) ";
			return text;
		}

		public static string UserCountRegisteredByIdAndServer()
		{
			string text = "";
			// Same as the previous count, restricted further to non-anonymous users.
			text += "SELECT COUNT(*) FROM sv_user ";
			text += "LEFT JOIN sv_user_server ON sv_user_server.user_id = sv_user.id ";
			text += "WHERE sv_user.id = @id AND (sv_user_server.server_id = @server_id OR sv_user.server_id = @server_id) ";
			text += "AND is_anonymous = 0";
			return text;
		}

		public static string UserSelectServerId()
		{
			// Returns one scalar: the owning server, with 0 for users who count on every server.
			return "SELECT server_id FROM sv_user WHERE id = @id";
		}

		public static string UserSelectIsAdmin()
		{
			// Returns the is_admin flag of one user as a single value.
			return "SELECT is_admin FROM sv_user WHERE id = @id";
		}

		public static string UserCountByNameExcludingId()
		{
			string text = "";
			// Excludes the user's own id, so a rename that keeps the same name gives 0. A clash
			// with a user who has server_id 0 still counts.
			text += "SELECT COUNT(id) FROM sv_user ";
			text += "WHERE name = @name ";
			text += "AND id <> @id ";
			text += "AND (server_id = 0 OR server_id = @server_id)";
			return text;
		}

		public static string UserSelectLoginCredentials()
		{
			string text = "";
			// Returns the id and stored password, which the caller must compare. Only active users
			// are returned. A user with expires 1 is excluded once date_expires is before @now;
			// with expires 0 the date is ignored.
			text += "SELECT id, password FROM sv_user ";
			text += "WHERE name = @name ";
			text += "AND active = 1 ";
			text += "AND NOT (expires = 1 AND date_expires < @now) ";
			text += "AND (server_id = 0 OR server_id = @server_id)";
			return text;
		}

		public static string UserUpdateLastOnline()
		{
			string text = "";
			// Records the time of the last session together with the IP and nickname used.
			text += "UPDATE sv_user SET ";
			text += "date_last_online = @date_last_online, ";
			text += "ip_address = @ip_address, ";
			text += "nickname = @nickname ";
			text += "WHERE id = @id";
			return text;
		}

		public static string UserSelectPasswordByName()
		{
			string text = "";
			// Unlike the login query, this applies no active, expiry or server filter.
			text += "SELECT id, password FROM sv_user ";
			text += "WHERE name = @name";
			return text;
		}

		public static string UserDeleteAnonymous()
		{
			// Removes every anonymous user on all servers at once.
			return "DELETE FROM sv_user WHERE is_anonymous = 1";
		}

		public static string UserSelectAllOrdered()
		{
			// Lists every user of every server, sorted by name.
			return "SELECT * FROM sv_user ORDER BY name";
		}

		public static string UserSelectAnonymousCreatedBefore()
		{
			// Uses the same filter as the delete below, so running this first with the same
			// @date_created lists the rows that delete would remove.
			return "SELECT * FROM sv_user WHERE is_anonymous = 1 AND date_created < @date_created";
		}

		public static string UserDeleteAnonymousCreatedBefore()
		{
			// Strictly earlier than @date_created, so an anonymous user created exactly at the
			// bound is kept.
			return "DELETE FROM sv_user WHERE is_anonymous = 1 AND date_created < @date_created";
		}

		public static string UserDeleteByServer()
		{
			string text = "";
			// Users with server_id 0 are kept. Their links to this server are removed by
			// UserServerDeleteByServer.
			text += "DELETE FROM sv_user ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		public static string UserSelectByServer()
		{
			string text = "";
			// Returns only users owned by the server, not linked users with server_id 0.
			text += "SELECT * FROM sv_user ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		public static string UserSelectByServerOrJoined()
		{
			string text = "";
			// Returns users owned by the server, plus users with server_id 0 who are linked to it
			// through sv_user_server.
			text += "SELECT * FROM sv_user ";
			text += "LEFT JOIN sv_user_server ON sv_user_server.user_id = sv_user.id ";
			text += "WHERE sv_user.server_id = @server_id ";
			text += "OR (sv_user.server_id = 0 AND sv_user_server.server_id = @server_id) ";
			text += "ORDER BY sv_user.name";
			return text;
		}

		public static string UserRoleSelectByServerAndUser()
		{
			string text = "";
			// Only roles with exactly this server_id match, so roles with server_id 0 are not
			// returned here, unlike in RoleCountByIdAndServer.
			text += "SELECT sv_user_role.*, sv_role.* ";
			text += "FROM sv_user_role ";
			text += "INNER JOIN sv_role on sv_role.id = sv_user_role.role_id ";
			text += "WHERE sv_role.server_id = @server_id ";
			text += "AND sv_user_role.user_id = @user_id ";
			text += "ORDER BY sv_role.name";
			return text;
		}

		public static string UserRoleSelectByUser()
		{
			string text = "";
			// Covers the user's roles on all servers. Each row includes the channel_id of that
			// assignment.
			text += "SELECT sv_role.*, sv_user_role.channel_id ";
			text += "FROM sv_user_role ";
			text += "INNER JOIN sv_role ON sv_user_role.role_id = sv_role.id ";
			text += "WHERE sv_user_role.user_id = @user_id ";
			text += "ORDER BY sv_role.name";
			return text;
		}

		public static string UserRoleSelectByRoleAndServer()
		{
			string text = "";
			// Includes roles whose server_id is 0 as well as those of the given server.
			text += "SELECT * ";
			text += "FROM sv_user_role ";
			text += "INNER JOIN sv_role ON sv_user_role.role_id = sv_role.id ";
			text += "WHERE sv_user_role.role_id = @role_id ";
			text += "AND (sv_role.server_id = @server_id OR sv_role.server_id = 0) ";
			return text;
		}

		public static string UserSelectByRoleAndServer()
		{
			string text = "";
			// Lists the users holding a role, with the channel_id of each assignment; a user with
			// several channel assignments appears once per assignment.
			text += "SELECT sv_user.*, sv_user_role.channel_id ";
			text += "FROM sv_user_role ";
			text += "INNER JOIN sv_role ON sv_user_role.role_id = sv_role.id ";
			text += "INNER JOIN sv_user ON sv_user_role.user_id = sv_user.id ";
			text += "WHERE sv_user_role.role_id = @role_id ";
			text += "AND (sv_role.server_id = @server_id OR sv_role.server_id = 0) ";
			return text;
		}

		public static string UserRoleCountByUserAndRole()
		{
			string text = "";
			// Counts assignments of the role to the user on any channel, so the result can exceed
			// 1.
			text += "SELECT COUNT(*) ";
			text += "FROM sv_user_role ";
			text += "WHERE user_id = @user_id ";
			text += "AND role_id = @role_id";
			return text;
		}

		public static string UserRoleDeleteByRole()
		{
			string text = "";
			// Removes every assignment of one role, for all users and channels.
			text += "DELETE FROM sv_user_role ";
			text += "WHERE role_id = @role_id";
			return text;
		}

		public static string UserRoleDeleteByUser()
		{
			string text = "";
			// Removes every role assignment of one user, on all servers.
			text += "DELETE FROM sv_user_role ";
			text += "WHERE user_id = @user_id";
			return text;
		}

		public static string UserRoleDeleteByUserAndServer()
		{
			string text = "";
			// Finds the server's roles through a subquery on sv_role, so it must run before those
			// role rows are deleted or it matches nothing.
			text += "DELETE FROM sv_user_role ";
			text += "WHERE user_id = @user_id ";
			text += "AND role_id IN (SELECT id FROM sv_role WHERE server_id = @server_id)";
			return text;
		}

		public static string UserRoleInsert()
		{
			string text = "";
			// channel_id is part of the row, so the same user can hold the same role several
			// times, once per channel.
			text += "INSERT INTO sv_user_role (";
			text += "user_id, ";
			text += "role_id, ";
			text += "channel_id";
			text += ") VALUES (";
			text += "@user_id, ";
			text += "@role_id, ";
			text += "@channel_id)";
			return text;
		}

		public static string UserRoleDeleteByUserRoleAndChannel()
		{
			string text = "";
			// Removes a single channel assignment and leaves the user's other channels for that
			// role.
			text += "DELETE FROM sv_user_role ";
			text += "WHERE user_id = @user_id ";
			text += "AND role_id = @role_id ";
			text += "AND channel_id = @channel_id";
			return text;
		}

		public static string UserRoleDeleteByUserAndRole()
		{
			string text = "";
			// Has no channel filter, so it removes the role from the user on every channel.
			text += "DELETE FROM sv_user_role ";
			text += "WHERE user_id = @user_id ";
			text += "AND role_id = @role_id";
			return text;
		}

		public static string UserServerSelectUsersByServer()
		{
			string text = "";
			// Selects users only through their sv_user_server links, so a user who owns the server
			// but has no link is not returned.
			text += "SELECT sv_user.* ";
			text += "FROM sv_user_server ";
			text += "INNER JOIN sv_user ON sv_user.id = sv_user_server.user_id ";
			text += "WHERE sv_user_server.server_id = @server_id ";
			text += "ORDER BY sv_user.name";
			return text;
		}

		public static string UserServerSelectServersByUser()
		{
			string text = "";
			// Lists the servers a user is linked to, sorted by name.
			text += "SELECT sv_server.* ";
			text += "FROM sv_user_server ";
			text += "INNER JOIN sv_server ON sv_server.id = sv_user_server.server_id ";
			text += "WHERE sv_user_server.user_id = @user_id ";
			text += "ORDER BY sv_server.name";
			return text;
		}

		public static string UserServerDeleteByServer()
		{
			string text = "";
			// Removes all links to one server.
			text += "DELETE FROM sv_user_server ";
			text += "WHERE server_id = @server_id";
			return text;
		}

		public static string UserServerDeleteByUser()
		{
			string text = "";
			// Removes all server links of one user.
			text += "DELETE FROM sv_user_server ";
			text += "WHERE user_id = @user_id";
			return text;
		}

		public static string UserServerCountByUserAndServer()
		{
			string text = "";
			// Gives the number of link rows for this user and server; zero means not linked.
			text += "SELECT COUNT(user_id) FROM sv_user_server ";
			text += "WHERE user_id = @user_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string UserServerInsert()
		{
			string text = "";
			// Nothing here checks for an existing link first; UserServerCountByUserAndServer gives
			// that count.
			text += "INSERT INTO sv_user_server (";
			text += "user_id, ";
			text += "server_id";
			text += ") VALUES (";
			text += "@user_id, ";
			text += "@server_id)";
			return text;
		}

		public static string UserServerDeleteByUserAndServer()
		{
			string text = "";
			// Removes the link between one user and one server.
			text += "DELETE FROM sv_user_server ";
			text += "WHERE user_id = @user_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string VChannelSelectById()
		{
			// Looks up one virtual channel by id.
			return "SELECT * FROM sv_vchannel WHERE id = @id";
		}

		public static string VChannelInsert()
		{
			string text = "";
			// Four columns, with id generated; shortcuts is stored exactly as bound.
			text += "INSERT INTO sv_vchannel (";
			text += "name, ";
			text += "owner_id, ";
			text += "server_id, ";
			text += "shortcuts";
			text += ") VALUES (";
			text += "@name, ";
			text += "@owner_id, ";
			text += "@server_id, ";
			text += "@shortcuts)";
			return text;
		}

		public static string VChannelSelectIdByNameAndOwner()
		{
			string text = "";
			// Reads an id back by name and owner without a server filter, whereas
			// VChannelCountByNameOwnerServer also matches on server.
			text += "SELECT id FROM sv_vchannel ";
			text += "WHERE name = @name ";
			text += "AND owner_id = @owner_id";
			return text;
		}

		public static string VChannelUpdate()
		{
			string text = "";
			// Rewrites all four columns for the row with @id.
			text += "UPDATE sv_vchannel SET ";
			text += "name = @name, ";
			text += "owner_id = @owner_id, ";
			text += "server_id = @server_id, ";
			text += "shortcuts = @shortcuts ";
			text += "WHERE id = @id";
			return text;
		}

		public static string VChannelDeleteById()
		{
			// Removes the channel row only; its members are removed by
			// VChannelMemberDeleteByVChannel.
			return "DELETE FROM sv_vchannel WHERE id = @id";
		}

		public static string VChannelCountByNameOwnerServer()
		{
			string text = "";
			// Zero means the owner has no virtual channel of that name on that server.
			text += "SELECT COUNT(id) FROM sv_vchannel ";
			text += "WHERE name = @name ";
			text += "AND owner_id = @owner_id ";
			text += "AND server_id = @server_id";
			return text;
		}

		public static string VChannelCountById()
		{
			string text = "";
			// Gives 1 or 0 for whether the id exists.
			text += "SELECT COUNT(id) FROM sv_vchannel ";
			text += "WHERE id = @id";
			return text;
		}

		public static string VChannelDeleteByOwner()
		{
			// Removes an owner's virtual channels on every server.
			return "DELETE FROM sv_vchannel WHERE owner_id = @owner_id";
		}

		public static string VChannelDeleteByServer()
		{
			// Removes every virtual channel of one server, whoever owns it.
			return "DELETE FROM sv_vchannel WHERE server_id = @server_id";
		}

		public static string VChannelDeleteByOwnerAndServer()
		{
			// Limits the delete to both the owner and the server.
			return "DELETE FROM sv_vchannel WHERE owner_id = @owner_id AND server_id = @server_id";
		}

		public static string VChannelCountByOwner()
		{
			string text = "";
			// Counts the owner's virtual channels across all servers.
			text += "SELECT COUNT(id) FROM sv_vchannel ";
			text += "WHERE owner_id = @owner_id";
			return text;
		}

		public static string VChannelSelectByServer()
		{
			// Lists one server's virtual channels, sorted by name.
			return "SELECT * FROM sv_vchannel WHERE server_id = @server_id ORDER BY name";
		}

		public static string VChannelSelectByOwner()
		{
			// Lists one owner's virtual channels on all servers.
			return "SELECT * FROM sv_vchannel WHERE owner_id = @owner_id ORDER BY name";
		}

		public static string VChannelSelectByOwnerAndServer()
		{
			// Combines the two filters above.
			return "SELECT * FROM sv_vchannel WHERE owner_id = @owner_id AND server_id = @server_id ORDER BY name";
		}

		public static string VChannelMemberSelectByVChannel()
		{
			string text = "";
			// Members are sorted by member_type, so members of the same type are grouped together.
			text += "SELECT * ";
			text += "FROM sv_vchannel_member ";
			text += "WHERE vchannel_id = @vchannel_id ";
			text += "ORDER BY member_type";
			return text;
		}

		public static string VChannelMemberCountByKey()
		{
			string text = "";
			// A membership is keyed by three values together: vchannel_id, member_type and
			// member_id.
			text += "SELECT COUNT(vchannel_id) FROM sv_vchannel_member ";
			text += "WHERE vchannel_id = @vchannel_id ";
			text += "AND member_type = @member_type ";
			text += "AND member_id = @member_id";
			return text;
		}

		public static string VChannelMemberInsert()
		{
			string text = "";
			// Stores one member under its type and id in the given virtual channel.
			text += "INSERT INTO sv_vchannel_member (";
			text += "vchannel_id, ";
			text += "member_type, ";
			text += "member_id";
			text += ") VALUES (";
			text += "@vchannel_id, ";
			text += "@member_type, ";
			text += "@member_id)";
			return text;
		}

		public static string VChannelMemberDelete()
		{
			string text = "";
			// Removes the single membership that matches all three key values.
			text += "DELETE FROM sv_vchannel_member ";
			text += "WHERE vchannel_id = @vchannel_id ";
			text += "AND member_type = @member_type ";
			text += "AND member_id = @member_id";
			return text;
		}

		public static string VChannelMemberDeleteByVChannel()
		{
			string text = "";
			// Removes every member of one virtual channel.
			text += "DELETE FROM sv_vchannel_member ";
			text += "WHERE vchannel_id = @vchannel_id";
			return text;
		}

		public static string VoiceGroupSelectById()
		{
			// Looks up one voice group by id.
			return "SELECT * FROM sv_voicegroup WHERE id = @id";
		}

		public static string VoiceGroupSelectIdByNameAndChannel()
		{
			string text = "";
			// Voice group names are scoped to a channel, so the id comes back from the name and
			// channel_id pair.
			text += "SELECT id FROM sv_voicegroup ";
			text += "WHERE name = @name ";
			text += "AND channel_id = @channel_id";
			return text;
		}

		public static string VoiceGroupSelectAllOrdered()
		{
			// Lists all voice groups of every server, sorted by name.
			return "SELECT * FROM sv_voicegroup ORDER BY name";
		}

		public static string VoiceGroupSelectByServer()
		{
			string text = "";
			// sv_voicegroup has no server_id, so it is joined to sv_channel, with v and c as
			// aliases, to filter by the channel's server.
			text += "SELECT v.* ";
			text += "FROM sv_voicegroup v ";
			text += "INNER JOIN sv_channel c ON c.id = v.channel_id ";
			text += "WHERE c.server_id = @server_id ";
			text += "ORDER BY v.name";
			return text;
		}

		public static string VoiceGroupSelectByChannel()
		{
			string text = "";
			// Lists one channel's groups, sorted by name.
			text += "SELECT * ";
			text += "FROM sv_voicegroup ";
			text += "WHERE channel_id = @channel_id ";
			text += "ORDER BY name";
			return text;
		}

		public static string VoiceGroupInsert()
		{
			string text = "";
			// Ten columns with id generated; these are the columns VoiceGroupUpdate rewrites.
			text += "INSERT INTO sv_voicegroup (";
			text += "channel_id, ";
			text += "name, ";
			text += "password, ";
			text += "role_id, ";
			text += "created_by, ";
			text += "date_created, ";
			text += "moderated, ";
			text += "hidden, ";
			text += "no_anonymous, ";
			text += "admin_only";
			text += ") VALUES (";
			text += "@channel_id, ";
			text += "@name, ";
			text += "@password, ";
			text += "@role_id, ";
			text += "@created_by, ";
			text += "@date_created, ";
			text += "@moderated, ";
			text += "@hidden, ";
			text += "@no_anonymous, ";
			text += "@admin_only)";
			return text;
		}

		public static string VoiceGroupUpdate()
		{
			string text = "";
			// Rewrites every column except id, so it can also move a group to another channel.
			text += "UPDATE sv_voicegroup SET ";
			text += "channel_id = @channel_id, ";
			text += "name = @name, ";
			text += "password = @password, ";
			text += "role_id = @role_id, ";
			text += "created_by = @created_by, ";
			text += "date_created = @date_created, ";
			text += "moderated = @moderated, ";
			text += "hidden = @hidden, ";
			text += "no_anonymous = @no_anonymous, ";
			text += "admin_only = @admin_only ";
			text += "WHERE id = @id";
			return text;
		}

		public static string VoiceGroupCountByNameAndChannel()
		{
			string text = "";
			// Zero means the name is free in that channel.
			text += "SELECT COUNT(id) FROM sv_voicegroup ";
			text += "WHERE name = @name AND channel_id = @channel_id";
			return text;
		}

		public static string VoiceGroupDeleteById()
		{
			// Removes one voice group. The user keys pointing at it are removed by avo.
			return "DELETE FROM sv_voicegroup WHERE id = @id";
		}

		public static string VoiceGroupDeleteByChannel()
		{
			// Removes all groups of one channel.
			return "DELETE FROM sv_voicegroup WHERE channel_id = @channel_id";
		}

		public static string VoiceGroupDeleteByServer()
		{
			string text = "";
			text += "DELETE FROM sv_voicegroup ";
			// Reaches the server through a subquery on sv_channel, so it must run before that
			// server's channels are deleted by f.
			text += "WHERE channel_id IN (SELECT id FROM sv_channel WHERE server_id = @server_id)";
			return text;
		}

		public static string avi()
		{
			string text = "";
			// A key row is identified by the pair user_id and voicegroup_id.
			text += "SELECT * FROM sv_voicegroupkey ";
			text += "WHERE user_id = @user_id ";
			text += "AND voicegroup_id = @voicegroup_id";
			return text;
		}

		public static string avj()
		{
			string text = "";
			// Two joins lead from the key to its group, then to the group's channel, and from
			// there to server_id; only the key columns are returned.
			text += "SELECT sv_voicegroupkey.* FROM sv_voicegroupkey ";
			text += "INNER JOIN sv_voicegroup on sv_voicegroup.id = sv_voicegroupkey.voicegroup_id ";
			text += "INNER JOIN sv_channel on sv_channel.id = sv_voicegroup.channel_id ";
			text += "WHERE sv_voicegroupkey.user_id = @user_id ";
			text += "AND sv_channel.server_id = @server_id";
			return text;
		}

		public static string avk()
		{
			string text = "";
			// Gives the number of keys for this user and group; zero means none.
			text += "SELECT COUNT(*) FROM sv_voicegroupkey ";
			text += "WHERE user_id = @user_id ";
			text += "AND voicegroup_id = @voicegroup_id ";
			return text;
		}

		public static string avl()
		{
			string text = "";
			// Stores the user's shortcuts for one voice group.
			text += "INSERT INTO sv_voicegroupkey (";
			text += "user_id, ";
			text += "voicegroup_id, ";
			text += "shortcuts ";
			text += ") VALUES (";
			text += "@user_id, ";
			text += "@voicegroup_id, ";
			text += "@shortcuts)";
			return text;
		}

		public static string avm()
		{
			string text = "";
			// Changes only the shortcuts of an existing key.
			text += "UPDATE sv_voicegroupkey ";
			text += "SET shortcuts = @shortcuts ";
			text += "WHERE user_id = @user_id ";
			text += "AND voicegroup_id = @voicegroup_id ";
			return text;
		}

		public static string avn()
		{
			string text = "";
			// Removes one user's key for one group.
			text += "DELETE FROM sv_voicegroupkey ";
			text += "WHERE user_id = @user_id ";
			text += "AND voicegroup_id = @voicegroup_id ";
			return text;
		}

		public static string avo()
		{
			string text = "";
			// voicegroup_id is the only filter, so every user's key for that group is removed.
			text += "DELETE FROM sv_voicegroupkey ";
			text += "WHERE voicegroup_id = @voicegroup_id ";
			return text;
		}

		public static string EmptyQuery()
		{
			string text = "";
			return text;
		}

		public static string avq()
		{
			string text = "";
			// Removes the user's keys for voice groups on every server.
			text += "DELETE FROM sv_voicegroupkey ";
			text += "WHERE user_id = @user_id ";
			return text;
		}

		public static string avp()
		{
			string text = "";
			// The nested subquery goes from server to channels and from channels to their voice
			// groups, then removes only this user's keys in those groups. It must run before the
			// groups or channels of that server are deleted.
			text += "DELETE FROM sv_voicegroupkey ";
			text += "WHERE user_id = @user_id ";
			text += "AND voicegroup_id IN (SELECT sv_voicegroup.id FROM sv_voicegroup ";
			text += "INNER JOIN sv_channel ON sv_channel.id = sv_voicegroup.channel_id ";
			text += "WHERE sv_channel.server_id = @server_id)";
			return text;
		}
	}
}
