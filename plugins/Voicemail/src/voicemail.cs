/*
 * Stores voice messages that clients leave for other users and plays them back later. Clients send
 * text commands to incomingData, and the first token selects the action once the VMAIL permission
 * check passes. Sending takes three steps: sendmail inserts one row per distinct recipient and
 * registers a PendingMail, voicedata appends audio chunks to it, and voicedata_end writes each
 * recipient's .mail file, stores the size and notifies the recipients. Each file holds chunks as a
 * two-byte big-endian length followed by the bytes, and getmail reads them back and streams them
 * one chunk at a time. pending_mutex guards the pending list, and svs_mutex keeps this instance's
 * outgoing messages from interleaving.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Quaravel.API;
using static Quaravel.API.Types;

namespace Quaravel.ServerPlugin.Voicemail
{
    /// <summary>
    /// Implements both plugin interfaces. The parameterless constructor yields an instance on which
    /// init is called, and init returns a separate instance bound to one server's ServerQuery.
    /// </summary>
    public class Voicemail : Quaravel.API.ServerPlugin, Quaravel.API.Plugin
    {
        private const string PLUGIN_ID = "sv_vmail";
        private const string PLUGIN_NAME = "Quaravel Voicemail Plugin";
        private const string PLUGIN_DESCRIPTION = "This plugin allows users to send "
            + "voice mails to other users who are offline.";
        private const int PLUGIN_VERSION_MAJOR = 1;
        private const int PLUGIN_VERSION_MINOR = 0;

        private const bool ACCEPTS_CLIENTS = true;
        private const bool RUNS_IN_PASSIVE_MODE = true;

        /// <summary>
        /// Cap in bytes (1024 * 1024) on the summed chunk sizes of one pending mail. The same value
        /// is reported to clients by get_max_datalen.
        /// </summary>
        private const int MAX_DATALEN = 1048576; //1 Meg

        /// <summary>
        /// VMAIL is checked through requireExecute before every command. VMQ is only read by
        /// get_quota, through getExecute with a fallback of 0, and is reported back to the client.
        /// </summary>
        Permission[] permissions = new Permission[] {
            new Permission("VMAIL", "User may use voicemail", 
                PermissionType.TYPE_SERVER, PermissionDataType.DATATYPE_BOOL, 0, 1),
            new Permission("VMQ", "Users voicemail quota in megabytes", 
                PermissionType.TYPE_SERVER, PermissionDataType.DATATYPE_INTEGER, 0, 100),
        };

        /// <summary>
        /// Each row is one recipient's copy of a mail, so a mail sent to three users gives three
        /// rows. size is inserted as 0 and filled in at voicedata_end.
        /// </summary>
        DbTable[] database_tables = new DbTable[] {
            new DbTable("mails", new DbField[] {
                new DbField("mail_id", DbDataType.DBDT_INT, true, true),
                new DbField("subject", DbDataType.DBDT_STRING, 50),
                new DbField("quality", DbDataType.DBDT_INT, false),
                new DbField("user_id", DbDataType.DBDT_INT, false),
                new DbField("sender_id", DbDataType.DBDT_INT, false),
                new DbField("size", DbDataType.DBDT_INT, false),
                new DbField("date", DbDataType.DBDT_STRING, 14),
                new DbField("unread", DbDataType.DBDT_INT, false)
            })
        };

        /// <summary>
        /// Set only by the two-argument constructor, so only instances returned from init can
        /// handle data.
        /// </summary>
        ServerQuery server_query = null;

        /// <summary>
        /// svs_mutex wraps outgoing sends and pending_mutex wraps pending_mails. mail_id_lock is
        /// static, so it is shared by every instance in the process.
        /// </summary>
        Mutex svs_mutex = new Mutex();
        Mutex pending_mutex = new Mutex();
        private static readonly object mail_id_lock = new object();
        /// <summary>
        /// Mails started by sendmail that are not yet finished by voicedata_end and not yet
        /// aborted.
        /// </summary>
        List<PendingMail> pending_mails = new List<PendingMail>();

        public Voicemail()
            : base()
        {
        }

        /// <summary>
        /// server_id is not stored; each instance knows its server only through sq.
        /// </summary>
        public Voicemail(int server_id, ServerQuery sq)
        {
            server_query = sq;
        }

        //---------------------------------------------------------------------
        // Plugin API implementation
        //---------------------------------------------------------------------   
        public Quaravel.API.ServerPlugin init(int server_id, ServerQuery sq,
            Dictionary<string, string> config)
        {
            // config is not read; every setting comes from constants and permissions.
            return new Voicemail(server_id, sq);
        }

        public void shutdown()
        {
        }

        public bool acceptsClients()
        {
            return ACCEPTS_CLIENTS;
        }

        public bool runsInPassiveMode()
        {
            return RUNS_IN_PASSIVE_MODE;
        }

        public List<Permission> getPermissionList()
        {
            return new List<Permission>(permissions);
        }

        public List<DbTable> getDatabaseTables()
        {
            return new List<DbTable>(database_tables);
        }

        public string getSvNetworkInfo()
        {
            return "";
        }

        public string getID()
        {
            return PLUGIN_ID;
        }

        public string getName()
        {
            return PLUGIN_NAME;
        }

        public string getDescription()
        {
            return PLUGIN_DESCRIPTION;
        }

        public int getVersionMajor()
        {
            return PLUGIN_VERSION_MAJOR;
        }

        public int getVersionMinor()
        {
            return PLUGIN_VERSION_MINOR;
        }

        public PluginType getPluginType()
        {
            return PluginType.SERVERSIDE_PLUGIN;
        }

        public void serverDeleted(int server_id)
        {
        }

        /// <summary>
        /// Removes only the rows where the deleted user is the recipient; rows where they are only
        /// the sender stay.
        /// </summary>
        public void userDeleted(int user_id)
        {
            string prefix = server_query.databaseGetTablePrefix();
            string mails_table = prefix + "mails";

            string query = "DELETE FROM " + mails_table + " WHERE user_id = "
                + user_id;
            Console.WriteLine("Deleting voicemails: " + query);
            server_query.databaseExecute(query);
        }

        public void channelAdd(Channel c)
        {
        }

        public void channelRemove(Channel c)
        {
        }

        public void channelUpdate(Channel c)
        {
        }

        public void userAdd(Client c)
        {
        }

        public void userRemove(Client c)
        {
        }

        public void userUpdate(Client c)
        {
        }

        /// <summary>
        /// Splitter.process tokenizes the request, and the lowercased first token is the command.
        /// Any exception escaping a branch ends in the outer catch and is logged, so the client
        /// then gets no reply. A command that matches no branch is ignored without a reply.
        /// </summary>
        public void incomingData(string data, Client c)
        {
            try
            {
                List<string> parameters = Splitter.process(data);
                if (parameters.Count < 1)
                {
                    sendDataLocked(Response.tooFewParameters(), c);
                    return;
                }

                string command = parameters[0].ToLower();

                if (!server_query.requireExecute(c.clientId, "VMAIL"))
                {
                    sendDataLocked(Response.permissionDenied(), c);
                    return;
                }

                if (command.CompareTo("userlist") == 0)
                {
                    // The user list is fetched before the lock is taken. The lock is then held
                    // over all entries and the end marker, so the list arrives as one block.
                    // Accounts named "anonymous" are left out.
                    List<Client> user_list = server_query.getUserList();

                    lockSvs();

                    foreach (Client another in user_list)
                    {
                        if (another.clientAccount != "anonymous")
                            sendData(Response.userListEntry(another.clientId,
                                another.clientAccount), c);
                    }
                    sendData(Response.userListEnd(), c);
                    unlockSvs();
                }
                else if (command.CompareTo("get_max_datalen") == 0)
                {
                    sendDataLocked(Response.maxDatalen(MAX_DATALEN), c);
                }
                else if (command.CompareTo("maillist") == 0)
                {
                    string mails_table = server_query.databaseGetTablePrefix()
                        + "mails";

                    // Returns only mails addressed to the caller, ordered by the stored date
                    // string.
                    DataTable dt = server_query.databaseQuery(
                        "SELECT * FROM " + mails_table + " WHERE user_id = "
                        + c.clientId + " ORDER BY date ASC");

                    lockSvs();

                    foreach (DataRow row in dt.Rows)
                    {
                        // A row that fails to convert is logged and skipped, and the end marker is
                        // still sent after the loop.
                        try
                        {
                            int mail_id = getIntValue(row, "mail_id");
                            int sender_id = getIntValue(row, "sender_id");
                            int mail_size = getIntValue(row, "size");
                            string mail_date = getStringValue(row, "date");
                            string subject = getStringValue(row, "subject");

                            sendData(Response.mailListEntry(mail_id, sender_id,
                                subject, mail_date, mail_size), c);
                        }
                        catch (Exception e)
                        {
                            server_query.logEx(e.Message);
                        }
                    }
                    sendData(Response.mailListEnd(), c);
                    unlockSvs();
                }
                else if (command.CompareTo("getmail") == 0)
                {
                    if (parameters.Count < 2)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    // Only the recipient may read a mail: the row's user_id must equal the
                    // caller's client id.
                    int mail_id = Tools.toInt(parameters[1]);

                    string mails_table = server_query.databaseGetTablePrefix()
                        + "mails";

                    DataTable dt = server_query.databaseQuery(
                        "SELECT * FROM " + mails_table + " WHERE mail_id = "
                        + mail_id);

                    if (dt.Rows.Count < 1)
                    {
                        sendDataLocked(Response.mailDoesNotExist(), c);
                        return;
                    }

                    DataRow row = dt.Rows[0];

                    int user_id = getIntValue(row, "user_id");
                    if (user_id != c.clientId)
                    {
                        sendDataLocked(Response.permissionDenied(), c);
                        return;
                    }

                    // The file is loaded whole and then walked record by record until file_pos
                    // reaches its end.
                    byte[] file = server_query.fileLoad(mail_id.ToString()
                        + ".mail");

                    int file_pos = 0;
                    lockSvs();
                    // The finally block releases svs_mutex even if reading or sending throws
                    // partway through.
                    try
                    {
                        while (file_pos < file.Length)
                        {
                            // Rebuilds the big-endian length. For example, bytes 0x01 0x2C give (1
                            // << 8) + 44 = 300, so the next 300 bytes form one dataVoice packet.
                            int packet_len = file[file_pos++] << 8;
                            packet_len += file[file_pos++];

                            byte[] buffer = new byte[packet_len];
                            for (int i = 0; i < packet_len; i++)
                            {
                                buffer[i] = file[file_pos++];
                            }

                            sendData(Response.dataVoice(mail_id, buffer), c);
                        }
                        sendData(Response.dataVoiceEnd(mail_id), c);
                    }
                    finally
                    {
                        unlockSvs();
                    }
                }
                else if (command.CompareTo("deletemail") == 0)
                {
                    if (parameters.Count < 2)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    int mail_id = Tools.toInt(parameters[1]);

                    string mails_table = server_query.databaseGetTablePrefix()
                        + "mails";

                    DataTable dt = server_query.databaseQuery(
                        "SELECT * FROM " + mails_table + " WHERE mail_id = "
                        + mail_id);

                    if (dt.Rows.Count < 1)
                    {
                        sendDataLocked(Response.mailDoesNotExist(), c);
                        return;
                    }

                    DataRow row = dt.Rows[0];

                    int user_id = getIntValue(row, "user_id");
                    if (user_id != c.clientId)
                    {
                        sendDataLocked(Response.permissionDenied(), c);
                        return;
                    }

                    string error_message = "";

                    // The file delete is attempted even when the database delete failed. Each
                    // failure sends its own error reply, and both messages are joined into one log
                    // line. For example, if both fail, the client gets databaseError and then
                    // fileError.
                    try
                    {
                        server_query.databaseExecute("DELETE FROM " + mails_table
                            + " WHERE user_id = " + c.clientId + " AND mail_id = "
                            + mail_id);
                    }
                    catch (Exception e)
                    {
                        sendDataLocked(Response.databaseError(), c);
                        error_message = "Error while deleting mail from database: "
                            + e.Message;
                    }

                    try
                    {
                        server_query.fileDelete(mail_id.ToString() + ".mail");
                    }
                    catch (Exception e)
                    {
                        sendDataLocked(Response.fileError(), c);
                        error_message += ". Error while deleting mail from disk: "
                            + e.Message;
                    }

                    if (error_message.Length > 0)
                    {
                        server_query.logEx(error_message);
                    }
                }
                else if (command.CompareTo("sendmail") == 0)
                {
                    // Expects an encoded, ';'-separated recipient list, an encoded subject and an
                    // integer quality.
                    if (parameters.Count < 4)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    string userlist = Tools.decode(parameters[1]);
                    string subject = Tools.decode(parameters[2]);
                    int quality = Tools.toInt(parameters[3]);

                    // 50 matches the length declared for the subject column.
                    if (subject.Length > 50)
                    {
                        sendDataLocked(Response.subjectTooLong(), c);
                        return;
                    }

                    // The pending mail is registered before recipients are parsed. A part that is
                    // not a number, as in "12;abc", aborts it. At that point mail_ids is still
                    // empty, so the abort deletes no rows.
                    PendingMail new_mail = addPendingMail();
                    new_mail.owner_id = c.clientId;

                    string[] ul_parts = userlist.Split(';');

                    foreach (string part in ul_parts)
                    {
                        int recip_id = 0;
                        if (!Int32.TryParse(part, out recip_id))
                        {
                            removePendingMail(new_mail, c);
                            sendDataLocked(Response.userlistInvalid(), c);
                            return;
                        }

                        // Duplicates collapse: "5;5;7" gives user_ids [5, 7], so each recipient
                        // gets one copy.
                        if (!new_mail.user_ids.Contains(recip_id))
                            new_mail.user_ids.Add(recip_id);
                    }

                    string mails_table = server_query.databaseGetTablePrefix()
                        + "mails";

                    // One row per recipient, inserted with size 0. voicedata_end later pairs
                    // mail_ids[i] with user_ids[i].
                    foreach (int recip_id in new_mail.user_ids)
                    {
                        string query = "INSERT INTO " + mails_table + " "
                            + "(subject, quality, user_id, sender_id, size, date) "
                            + "VALUES (";

                        query += "'" + Tools.checkString(subject) + "', ";
                        query += quality + ", ";
                        query += recip_id.ToString() + ", ";
                        query += c.clientId + ", ";
                        query += "0, ";
                        query += "'" + Tools.dateToString(DateTime.Now) + "')";

                        try
                        {
                            int mail_id;
                            // Holding the static lock across the INSERT and the MAX(mail_id) read
                            // means no other sendmail in this process can insert in between. The
                            // id read back is therefore the row just added.
                            lock (mail_id_lock)
                            {
                                server_query.databaseExecute(query);

                                DataTable dt = server_query.databaseQuery(
                                    "SELECT MAX(mail_id) AS new_id FROM "
                                    + mails_table);

                                mail_id = getIntValue(dt.Rows[0], "new_id");
                            }

                            new_mail.mail_ids.Add(mail_id);
                        }
                        catch (Exception e)
                        {
                            server_query.log("Error while saving mail: "
                                + e.Message);
                            sendDataLocked(Response.databaseError(), c);
                        }
                    }

                    // The first mail id is the handle the client passes to voicedata and
                    // voicedata_end; getPendingMail matches on it.
                    sendDataLocked(Response.mailCreated(new_mail.mail_ids[0]), c);
                }
                else if (command.CompareTo("voicedata") == 0)
                {
                    // Expects the handle id and one base64-encoded audio chunk. A successful chunk
                    // gets no reply.
                    if (parameters.Count < 3)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    int mail_id = Tools.toInt(parameters[1]);
                    byte[] buffer = Convert.FromBase64String(parameters[2]);

                    PendingMail pm = getPendingMail(c.clientId, mail_id);
                    if (pm == null)
                    {
                        sendDataLocked(Response.mailDoesNotExist(), c);
                        return;
                    }

                    // Going over the cap aborts the whole mail and deletes its rows. For example,
                    // 1,000,000 bytes already stored plus a 60,000-byte chunk gives 1,060,000,
                    // which exceeds 1,048,576.
                    if (pm.total_size + buffer.Length > MAX_DATALEN)
                    {
                        removePendingMail(pm, c);
                        sendDataLocked(Response.mailTooLong(), c);
                        return;
                    }
                    pm.total_size += buffer.Length;

                    pm.raw_buffers.Add(buffer);
                }
                else if (command.CompareTo("voicedata_end") == 0)
                {
                    if (parameters.Count < 2)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    int mail_id = Tools.toInt(parameters[1]);

                    PendingMail pm = getPendingMail(c.clientId, mail_id);
                    if (pm == null)
                    {
                        sendDataLocked(Response.mailDoesNotExist(), c);
                        return;
                    }

                    // Each recipient gets its own file, named after its own mail id, with
                    // identical contents; the recipient id is passed to fileCreate. A failure in
                    // one step is reported and logged, but the loop carries on with the next step
                    // and the next recipient.
                    for (int i = 0; i < pm.mail_ids.Count; i++)
                    {
                        int mail_owner_id = pm.user_ids[i];
                        int mail_owner_mail_id = pm.mail_ids[i];

                        try
                        {
                            server_query.fileCreate(mail_owner_mail_id.ToString()
                                + ".mail", pm.getFileContents(), mail_owner_id);
                        }
                        catch (Exception e)
                        {
                            server_query.log("Error while saving file: "
                                + e.Message);
                            sendDataLocked(Response.fileError(), c);
                        }

                        string mails_table = server_query.databaseGetTablePrefix()
                            + "mails";

                        // The stored size is total_size, the audio bytes only, without the two
                        // header bytes per chunk. get_quota_used sums this value.
                        string query = "UPDATE " + mails_table
                            + " SET size = " + pm.total_size
                            + " WHERE mail_id = " + mail_owner_mail_id;
                        try
                        {
                            server_query.databaseExecute(query);
                        }
                        catch (Exception e)
                        {
                            server_query.log("Error while saving mail: "
                                + e.Message);
                            sendDataLocked(Response.databaseError(), c);
                        }

                        try
                        {
                            // The notification goes by id to the recipient, not to the sender.
                            sendDataLocked(Response.newMail(mail_owner_mail_id),
                                mail_owner_id);
                        }
                        catch (Exception e)
                        {
                            server_query.log("Error while sending newmail "
                                + "message: " + e.Message);
                        }
                    }
                    // Only unlinks the pending entry. The rows are kept because they now describe
                    // finished mails.
                    removePendingMail(pm);
                    sendDataLocked(Response.mailSent(pm.mail_ids[0]), c);
                }
                else if (command.CompareTo("get_quota") == 0)
                {
                    // The VMQ permission value, or 0 when none is set.
                    int quota = server_query.getExecute(c.clientId, "VMQ", 0);
                    sendDataLocked(Response.quota(quota), c);
                }
                else if (command.CompareTo("get_quota_used") == 0)
                {
                    int quota = getTotalMailQuotaUsed(c.clientId);
                    sendDataLocked(Response.quotaUsed(quota), c);
                }
            }
            catch (Exception e)
            {
                server_query.logEx("incomingData() : " + e.Message);
            }
        }

        /// <summary>
        /// Adds up the size column over every mail addressed to user_id, which gives stored audio
        /// bytes. Any failure is logged and reported as 0.
        /// </summary>
        private int getTotalMailQuotaUsed(int user_id)
        {
            string mails_table = server_query.databaseGetTablePrefix() + "mails";
            string query = "SELECT SUM(size) AS quota_used FROM " + mails_table
                + " WHERE user_id = " + user_id;
            try
            {
                DataTable mail_dt = server_query.databaseQuery(query);
                int quota_used = Tools.toInt(mail_dt.Rows[0]["quota_used"].ToString());

                return quota_used;
            }
            catch (Exception e)
            {
                server_query.log("Error while checking quota: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Created empty. The caller fills in owner_id, recipients and mail ids after it is already
        /// in the shared list.
        /// </summary>
        private PendingMail addPendingMail()
        {
            PendingMail pm = new PendingMail();

            pending_mutex.WaitOne();
            pending_mails.Add(pm);
            pending_mutex.ReleaseMutex();

            return pm;
        }

        /// <summary>
        /// A match needs the same sender and the same first mail id. An entry whose mail_ids is
        /// still empty never matches. The mutex is released on both return paths.
        /// </summary>
        private PendingMail getPendingMail(int owner_id, int first_mail_id)
        {
            pending_mutex.WaitOne();
            foreach (PendingMail pm in pending_mails)
            {
                if (pm.owner_id == owner_id && pm.mail_ids.Count > 0
                    && pm.mail_ids[0] == first_mail_id)
                {
                    pending_mutex.ReleaseMutex();
                    return pm;
                }
            }
            pending_mutex.ReleaseMutex();

            return null;
        }

        /// <summary>
        /// Aborts a send: it unlinks the entry and deletes every row created for it. Database
        /// errors are reported to client c, and the remaining rows are still tried.
        /// </summary>
        private void removePendingMail(PendingMail pm, Client c)
        {
            pending_mutex.WaitOne();
            pending_mails.Remove(pm);
            pending_mutex.ReleaseMutex();

            string mails_table = server_query.databaseGetTablePrefix() + "mails";
            foreach (int mail_id in pm.mail_ids)
            {
                string query = "DELETE FROM " + mails_table
                    + " WHERE mail_id = " + mail_id;
                try
                {
                    server_query.databaseExecute(query);
                }
                catch (Exception e)
                {
                    server_query.log("Error while deleting mail: "
                        + e.Message);
                    sendDataLocked(Response.databaseError(), c);
                }
            }
        }

        /// <summary>
        /// Unlinks only. It is used after voicedata_end, when the rows must survive.
        /// </summary>
        private void removePendingMail(PendingMail pm)
        {
            pending_mutex.WaitOne();
            pending_mails.Remove(pm);
            pending_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Mutex has thread affinity, so each lockSvs must be matched by unlockSvs on the same
        /// thread. Every caller here pairs them within one incomingData call.
        /// </summary>
        private void lockSvs()
        {
            svs_mutex.WaitOne();
        }

        private void unlockSvs()
        {
            svs_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Unlocked sends, used inside a lockSvs/unlockSvs block so a multi-message reply stays
        /// together.
        /// </summary>
        private void sendData(string data, Client c)
        {
            server_query.sendData(data, c.clientId);
        }

        private void sendData(string data, int client_id)
        {
            server_query.sendData(data, client_id);
        }

        /// <summary>
        /// For single messages outside a locked block. The int overload sends to a client by id, as
        /// used for the newMail notice.
        /// </summary>
        private void sendDataLocked(string data, Client c)
        {
            lockSvs();
            sendData(data, c);
            unlockSvs();
        }

        private void sendDataLocked(string data, int client_id)
        {
            lockSvs();
            sendData(data, client_id);
            unlockSvs();
        }

        /// <summary>
        /// Convert.ToInt32 throws on DBNull and on values that are not numeric. The caller's try
        /// block decides whether that skips a row or ends the command.
        /// </summary>
        private int getIntValue(DataRow row, string key)
        {
            return Convert.ToInt32(row[key]);
        }

        private string getStringValue(DataRow row, string key)
        {
            string rawValue = row[key].ToString();
            return rawValue;
        }
    }

    /// <summary>
    /// Gathers one outgoing mail in memory. mail_ids and user_ids hold one entry per recipient,
    /// raw_buffers holds chunks in arrival order, and total_size is the sum of their lengths.
    /// </summary>
    class PendingMail
    {
        public List<int> mail_ids = new List<int>();
        public List<int> user_ids = new List<int>();
        public List<byte[]> raw_buffers = new List<byte[]>();

        public int owner_id = 0;
        public int total_size = 0;
        public DateTime created_at = DateTime.Now;

        /// <summary>
        /// Builds the file layout that getmail reads back. The array length is the audio bytes plus
        /// a two-byte header per chunk. For example, chunks of 300 and 10 bytes give 314 bytes: 01
        /// 2C, the 300 bytes, 00 0A, the 10 bytes.
        /// </summary>
        public byte[] getFileContents()
        {
            byte[] contents = new byte[total_size + (raw_buffers.Count * 2)];

            int pos = 0;

            foreach (byte[] buffer in raw_buffers)
            {
                byte hi = (byte)((buffer.Length >> 8) & 0xFF);
                byte lo = (byte)(buffer.Length & 0xFF);

                contents[pos++] = hi;
                contents[pos++] = lo;

                for (int i = 0; i < buffer.Length; i++)
                {
                    contents[pos++] = buffer[i];
                }
            }

            return contents;
        }
    }
}
