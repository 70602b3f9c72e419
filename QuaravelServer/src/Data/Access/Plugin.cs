using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Xml;

using Quaravel.Database;
using Quaravel.Server.Library;

namespace ServerCore
{
    public sealed partial class PluginEntry : DbRecord
    {
        /// <summary>
        /// String id read from the id column; it is passed together with oi to every command in
        /// this class.
        /// </summary>
        public string oh;
        /// <summary>
        /// Server id from the server_id column; together with oh it selects a row in Load, J and
        /// Exists.
        /// </summary>
        public int oi;
        /// <summary>
        /// Read from the filequota column but set by SetValue and written by WriteXml under the key
        /// file_quota.
        /// </summary>
        public int oj;
        /// <summary>
        /// Read from the usedquota column but set by SetValue and written by WriteXml under the key
        /// used_quota.
        /// </summary>
        public int ok;

        public PluginEntry(DbConn connection) : base("sv_plugin", connection)
        {
            oh = "";
        }

        /// <summary>
        /// Load's bool result is discarded, so with no matching row the object keeps an empty id
        /// and zeros.
        /// </summary>
        public PluginEntry(DbConn connection, String id, int serverId) : base("sv_plugin", connection)
        {
            oh = "";
            this.Load(id, serverId);
        }

        /// <summary>
        /// Reads the row the result currently points at; moving the cursor is left to the caller.
        /// </summary>
        public PluginEntry(DbConn connection, DbResult result) : base("sv_plugin", connection)
        {
            oh = "";
            this.ReadFields(result);
        }

        public override void BuildSql()
        {
            PluginSerializer.Serialize(this);
        }

        public override void BuildXml()
        {
            PluginSerializer.ClearDirty(this);
        }

        /// <summary>
        /// Any read failure goes to SvServer.aox and is rethrown as a plain Exception with the
        /// readFields tag; the original exception is not attached as InnerException.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                oh = result.fieldString("id");
                oi = result.fieldInt("server_id");
                oj = result.fieldInt("filequota");
                ok = result.fieldInt("usedquota");

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::readFields() : " + exception.Message);
            }
        }

        /// <summary>
        /// Both the id and the server id are bound. With no row it returns false and leaves the
        /// fields unchanged.
        /// </summary>
        public bool Load(String id, int serverId)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.PluginSelectByIdAndServer());
                jz.addParameter(command, "id", DbType.String, id);
                jz.addParameter(command, "server_id", DbType.Int32, serverId);
                DbResult result = jz.query(command);
                if (result.eof())
                    return false;
                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds all four fields and fetches nothing back, since the key pair oh and oi is already
        /// supplied by the caller.
        /// </summary>
        public void I()
        {
            DbCommand insert;
            try
            {
                insert = jz.createCommand(SqlQueries.PluginInsert());
                jz.addParameter(insert, "id", DbType.String, oh);
                jz.addParameter(insert, "server_id", DbType.Int32, oi);
                jz.addParameter(insert, "filequota", DbType.Int32, oj);
                jz.addParameter(insert, "usedquota", DbType.Int32, ok);
                jz.execute(insert);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::insert() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds the same four parameters as I, including the key pair, so oh and oi must name the
        /// row meant to change.
        /// </summary>
        public void j()
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.PluginUpdate());
                jz.addParameter(command, "id", DbType.String, oh);
                jz.addParameter(command, "server_id", DbType.Int32, oi);
                jz.addParameter(command, "filequota", DbType.Int32, oj);
                jz.addParameter(command, "usedquota", DbType.Int32, ok);
                jz.execute(command);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Needs no loaded instance and deletes by the key pair given; J calls it with oh and oi.
        /// </summary>
        public static void ol(DbConn connection, String id, int serverId)
        {
            DbCommand command;
            try
            {
                command = connection.createCommand(SqlQueries.PluginDeleteByIdAndServer());
                connection.addParameter(command, "id", DbType.String, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);
                connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::delete() : " + exception.Message);
            }
        }

        public void J()
        {
            PluginEntry.ol(jz, oh, oi);
        }

        public bool Exists()
        {
            return PluginEntry.bdu(jz, oh, oi);
        }

        /// <summary>
        /// Any count above zero gives true. A null connection throws inside the try and is rethrown
        /// with the exists tag.
        /// </summary>
        public static bool bdu(DbConn connection, String id, int serverId)
        {
            DbCommand command;
            try
            {
                command = connection.createCommand(SqlQueries.PluginCountByIdAndServer());
                connection.addParameter(command, "id", DbType.String, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Plugin::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// Overload of ol that differs from the delete by its parameters: it lists every row for
        /// one server, one PluginEntry per row on the same connection. A server with no rows gives
        /// an empty list, and a failure discards the partial list.
        /// </summary>
        public static List<PluginEntry> ol(DbConn connection, int serverId)
        {
            DbCommand command;
            DbResult result;
            List<PluginEntry> plugins;
            try
            {
                plugins = new List<PluginEntry>();

                command = connection.createCommand(SqlQueries.PluginSelectByServer());
                connection.addParameter(command, "server_id", DbType.Int32, serverId);
                result = connection.query(command);

                while (!result.eof())
                {
                    PluginEntry plugin = new PluginEntry(connection, result);
                    plugins.Add(plugin);

                    result.nextRow();
                }

                return plugins;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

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
                PluginEntry plugin = (PluginEntry)target;
                StringBuilder state = new StringBuilder();

                // Appends oh, oi, oj and ok in ReadFields' column order, with the string going
                // through kf and the ints through ke.
                state.Append(plugin.kf(plugin.oh));
                state.Append(plugin.ke(plugin.oi));
                state.Append(plugin.ke(plugin.oj));
                state.Append(plugin.ke(plugin.ok));

                plugin.kb = state.ToString();

                plugin.kc = false;
            }

            internal static void ClearDirty(object target)
            {
                ((PluginEntry)target).kc = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                PluginEntry plugin = (PluginEntry)target;

                // Keys use file_quota and used_quota, which match WriteFields but not the
                // filequota and usedquota columns, so passing a column name for those two is
                // ignored. Only id is trimmed.
                switch (key)
                {
                    case "id":
                        plugin.oh = value.Trim();
                        break;
                    case "server_id":
                        plugin.oi = plugin.bdi(value);
                        break;
                    case "file_quota":
                        plugin.oj = plugin.bdi(value);
                        break;
                    case "used_quota":
                        plugin.ok = plugin.bdi(value);
                        break;
                }
            }

            internal static void WriteFields(object target, XmlWriter writer)
            {
                PluginEntry plugin = (PluginEntry)target;

                // The element names match SetField's keys, so output read back key by key restores
                // all four fields.
                writer.WriteElementString("id", plugin.oh);
                writer.WriteElementString("server_id", plugin.oi.ToString());
                writer.WriteElementString("file_quota", plugin.oj.ToString());
                writer.WriteElementString("used_quota", plugin.ok.ToString());
            }
        }
    }
}
