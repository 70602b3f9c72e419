using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Xml;

using Quaravel.Database;
using Quaravel.Server.Library;

namespace Data.Access
{
    public sealed partial class Plugin : DbRecord
    {
        /// <summary>
        /// Id is a string key here, and a record is identified by Id together with ServerId.
        /// </summary>
        public Plugin(DbConn connection) : base("sv_plugin", connection)
        {
            Id = "";
        }

        /// <summary>
        /// Load returns false when no row matches, and that result is discarded, so a missing
        /// plugin leaves Id empty without any error.
        /// </summary>
        public Plugin(DbConn connection, String id, int serverId) : base("sv_plugin", connection)
        {
            Id = "";
            this.Load(id, serverId);
        }

        public Plugin(DbConn connection, DbResult result) : base("sv_plugin", connection)
        {
            Id = "";
            this.ReadFields(result);
        }

        public override void Serialize()
        {
            PluginSerializer.Serialize(this);
        }

        public override void ClearDirty()
        {
            PluginSerializer.ClearDirty(this);
        }

        /// <summary>
        /// Sets IsDirty to true after reading, just like the other records.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                Id = result.fieldString("id");
                ServerId = result.fieldInt("server_id");
                FileQuota = result.fieldInt("filequota");
                UsedQuota = result.fieldInt("usedquota");

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::readFields() : " + exception.Message);
            }
        }

        public bool Load(String id, int serverId)
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.selectPlugin());
                Connection.addParameter(command, "id", DbType.String, id);
                Connection.addParameter(command, "server_id", DbType.Int32, serverId);
                DbResult result = Connection.query(command);
                if (result.eof())
                    return false;
                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Unlike Permission and Role, this returns nothing, because the caller already supplies
        /// the string key.
        /// </summary>
        public void Insert()
        {
            DbCommand insert;
            try
            {
                insert = Connection.createCommand(SqlQueries.insertPlugin());
                Connection.addParameter(insert, "id", DbType.String, Id);
                Connection.addParameter(insert, "server_id", DbType.Int32, ServerId);
                Connection.addParameter(insert, "filequota", DbType.Int32, FileQuota);
                Connection.addParameter(insert, "usedquota", DbType.Int32, UsedQuota);
                Connection.execute(insert);

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::insert() : " + exception.Message);
            }
        }

        /// <summary>
        /// Only Id is bound and ServerId is not, so the update cannot pick out a single server's
        /// row unless the query does that some other way.
        /// </summary>
        public void Update()
        {
            DbCommand command;
            try
            {
                command = Connection.createCommand(SqlQueries.updatePlugin());
                Connection.addParameter(command, "id", DbType.String, Id);
                Connection.addParameter(command, "filequota", DbType.Int32, FileQuota);
                Connection.addParameter(command, "usedquota", DbType.Int32, UsedQuota);
                Connection.execute(command);

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Static so a plugin can be deleted by key without loading it first; DeleteSelf passes
        /// this record's own key.
        /// </summary>
        public static void Delete(DbConn connection, String id, int serverId)
        {
            DbCommand command;
            try
            {
                command = connection.createCommand(SqlQueries.deletePlugin());
                connection.addParameter(command, "id", DbType.String, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);
                connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::delete() : " + exception.Message);
            }
        }

        public void DeleteSelf()
        {
            Plugin.Delete(Connection, Id, ServerId);
        }

        public bool Exists()
        {
            return Plugin.ExistsForServer(Connection, Id, ServerId);
        }

        public static bool ExistsForServer(DbConn connection, String id, int serverId)
        {
            DbCommand command;
            try
            {
                command = connection.createCommand(SqlQueries.existsPlugin());
                connection.addParameter(command, "id", DbType.String, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// An empty result gives an empty list.
        /// </summary>
        public static List<Plugin> GetAllForServer(DbConn connection, int serverId)
        {
            DbCommand command;
            DbResult result;
            List<Plugin> plugins;
            try
            {
                plugins = new List<Plugin>();

                command = connection.createCommand(SqlQueries.selectAllPluginsForServer());
                connection.addParameter(command, "server_id", DbType.Int32, serverId);
                result = connection.query(command);

                while (!result.eof())
                {
                    Plugin plugin = new Plugin(connection, result);
                    plugins.Add(plugin);

                    result.nextRow();
                }

                return plugins;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Plugin::getAllForServer() : " + exception.Message);
            }
        }

        public override void SetValue(String key, String value)
        {
            PluginSerializer.SetField(this, key, value);
        }

        public override void WriteXml(XmlWriter writer)
        {
            PluginSerializer.WriteFields(this, writer);
        }

        internal class PluginSerializer
        {
            internal static void Serialize(object target)
            {
                Plugin plugin = (Plugin)target;
                StringBuilder state = new StringBuilder();

                state.Append(plugin.FormatString(plugin.Id));
                state.Append(plugin.FormatInt(plugin.ServerId));
                state.Append(plugin.FormatInt(plugin.FileQuota));
                state.Append(plugin.FormatInt(plugin.UsedQuota));

                plugin.SerializedState = state.ToString();

                plugin.IsDirty = false;
            }

            internal static void ClearDirty(object target)
            {
                ((Plugin)target).IsDirty = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                Plugin plugin = (Plugin)target;

                // The keys file_quota and used_quota differ from the column names filequota and
                // usedquota, but they match the XML element names below, so XML output can be fed
                // back in.
                switch (key)
                {
                    case "id":
                        // The id is trimmed, but the other keys go through ParseInt unchanged.
                        plugin.Id = value.Trim();
                        break;
                    case "server_id":
                        plugin.ServerId = plugin.ParseInt(value);
                        break;
                    case "file_quota":
                        plugin.FileQuota = plugin.ParseInt(value);
                        break;
                    case "used_quota":
                        plugin.UsedQuota = plugin.ParseInt(value);
                        break;
                }
            }

            internal static void WriteFields(object target, XmlWriter writer)
            {
                Plugin plugin = (Plugin)target;

                writer.WriteElementString("id", plugin.Id);
                writer.WriteElementString("server_id", plugin.ServerId.ToString());
                writer.WriteElementString("file_quota", plugin.FileQuota.ToString());
                writer.WriteElementString("used_quota", plugin.UsedQuota.ToString());
            }
        }
    }
}
