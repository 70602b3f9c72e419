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
    public sealed partial class Permission : DbRecord
    {
        /// <summary>
        /// Every constructor resets Name, Description and PluginName to empty and MaxValue to 1
        /// before anything else, so a record that is never loaded still writes non-null strings and
        /// a maximum of 1.
        /// </summary>
        public Permission(DbConn connection) : base("sv_permission", connection)
        {
            Name = "";
            Description = "";
            PluginName = "";
            MaxValue = 1;
        }

        /// <summary>
        /// Load returns false when no row has the given id, and this constructor discards that
        /// result, so a missing id leaves the defaults in place instead of throwing.
        /// </summary>
        public Permission(DbConn connection, int id) : base("sv_permission", connection)
        {
            Name = "";
            Description = "";
            PluginName = "";
            MaxValue = 1;
            Load(id);
        }

        /// <summary>
        /// Reads the current row of an open result without advancing it; GetAll relies on this and
        /// moves the cursor itself.
        /// </summary>
        public Permission(DbConn connection, DbResult result) : base("sv_permission", connection)
        {
            Name = "";
            Description = "";
            PluginName = "";
            MaxValue = 1;
            this.ReadFields(result);
        }

        /// <summary>
        /// Passes a null connection, so this instance is only for describing a permission in
        /// memory; Load, Insert, Update, Delete and Exists all go through Connection.
        /// </summary>
        public Permission(String name, String description, Permission.PermissionType type, Permission.PermissionDataType dataType) : base("sv_permission", null)
        {
            Name = "";
            Description = "";
            PluginName = "";
            MaxValue = 1;
            // The defaults above are overwritten here, but PluginName stays empty and MinValue and
            // MaxValue stay at 0 and 1.
            Name = name;
            Description = description;
            DataType = dataType;
            Type = type;
        }

        /// <summary>
        /// Same as the four-argument form, except that the caller's minValue and maxValue replace
        /// the default range.
        /// </summary>
        public Permission(String name, String description, Permission.PermissionType type, Permission.PermissionDataType dataType, int minValue, int maxValue) : base("sv_permission", null)
        {
            Name = "";
            Description = "";
            PluginName = "";
            MaxValue = 1;
            Name = name;
            Description = description;
            DataType = dataType;
            Type = type;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override void Serialize()
        {
            PermissionSerializer.Serialize(this);
        }

        public override void ClearDirty()
        {
            PermissionSerializer.ClearDirty(this);
        }

        /// <summary>
        /// Sets IsDirty to true after copying the row, so a freshly read record counts as changed
        /// until Serialize or ClearDirty is called.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                Id = result.fieldInt("id");
                Name = result.fieldString("name");
                Description = result.fieldString("description");
                // The stored integers are cast to the enums without any check, so a value with no
                // named member is still accepted.
                Type = (Permission.PermissionType)result.fieldInt("type");
                DataType = (Permission.PermissionDataType)result.fieldInt("datatype");
                PluginName = result.fieldString("plugin");
                MinValue = result.fieldInt("min_value");
                MaxValue = result.fieldInt("max_value");
                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                // Only the message is kept in the new exception, so callers lose the original type
                // and stack trace; the full exception is logged just above.
                throw new Exception("Data_Permission::readFields() : " + exception.Message);
            }
        }

        public bool Load(int id)
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.selectPermission());
                Connection.addParameter(command, "id", DbType.Int32, id);
                DbResult result = Connection.query(command);
                // No matching row gives false, and every field stays as it was before the call.
                if (result.eof())
                    return false;
                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the id by searching on Name after the insert, so the value is right only while
        /// names are unique; if two rows share a name, which id comes back depends on the query.
        /// </summary>
        public int Insert()
        {
            DbCommand command;
            try
            {
                command = Connection.createCommand(SqlQueries.insertPermission());
                Connection.addParameter(command, "name", DbType.String, Name);
                Connection.addParameter(command, "description", DbType.String, Description);
                Connection.addParameter(command, "type", DbType.Int32, (int)Type);
                Connection.addParameter(command, "datatype", DbType.Int32, (int)DataType);
                Connection.addParameter(command, "plugin", DbType.String, PluginName);
                Connection.addParameter(command, "min_value", DbType.Int32, MinValue);
                Connection.addParameter(command, "max_value", DbType.Int32, MaxValue);
                Connection.execute(command);

                // IsDirty is set to true even though the row has just been written.
                IsDirty = true;

                command = Connection.createCommand(SqlQueries.selectPermissionIDByName());
                Connection.addParameter(command, "name", DbType.String, Name);
                return Connection.queryValueInt(command);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::insert() : " + exception.Message);
            }
        }

        public void Update()
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.updatePermission());
                Connection.addParameter(command, "name", DbType.String, Name);
                Connection.addParameter(command, "description", DbType.String, Description);
                Connection.addParameter(command, "type", DbType.Int32, (int)Type);
                Connection.addParameter(command, "datatype", DbType.Int32, (int)DataType);
                Connection.addParameter(command, "plugin", DbType.String, PluginName);
                Connection.addParameter(command, "min_value", DbType.Int32, MinValue);
                Connection.addParameter(command, "max_value", DbType.Int32, MaxValue);
                // The row is matched on Id, which is bound last; an Id that matches no row changes
                // nothing and raises no error.
                Connection.addParameter(command, "id", DbType.Int32, Id);
                Connection.execute(command);

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes by the id argument and ignores this instance's own Id.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.deletePermission());
                Connection.addParameter(command, "id", DbType.Int32, id);
                Connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::delete() : " + exception.Message);
            }
        }

        /// <summary>
        /// Checks by Name rather than Id, so it reports true when any other row has the same name.
        /// </summary>
        public bool Exists()
        {
            return ExistsByName(Connection, Name);
        }

        public static bool ExistsByName(DbConn connection, String name)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.existsPermissionByName());
                connection.addParameter(command, "name", DbType.String, name);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::exists() : " + exception.Message);
            }
        }

        public static bool ExistsById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.existsPermissionByID());
                connection.addParameter(command, "id", DbType.Int32, id);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::exists() : " + exception.Message);
            }
        }

        public static List<Permission> GetAll(DbConn connection)
        {
            DbCommand command;
            DbResult result;
            List<Permission> permissions;
            try
            {
                permissions = new List<Permission>();

                command = connection.createCommand(SqlQueries.selectAllPermissions());
                result = connection.query(command);

                // Each row becomes its own Permission that shares this connection; an empty result
                // gives an empty list, never null.
                while (!result.eof())
                {
                    Permission permission = new Permission(connection, result);
                    permissions.Add(permission);

                    result.nextRow();
                }

                return permissions;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Permission::getAll() : " + exception.Message);
            }
        }

        public override void SetValue(String key, String value)
        {
            PermissionSerializer.SetField(this, key, value);
        }

        public override void WriteXml(XmlWriter writer)
        {
            PermissionSerializer.WriteFields(this, writer);
        }

        /// <summary>
        /// Serialize and WriteFields must list the same fields, and SetField must accept the same
        /// keys as the XML element names, for a round trip to work.
        /// </summary>
        internal class PermissionSerializer
        {
            /// <summary>
            /// The snapshot is the formatted fields joined in a fixed order, and IsDirty is cleared
            /// only after it has been stored; adding or reordering fields changes every snapshot.
            /// </summary>
            internal static void Serialize(object target)
            {
                Permission permission = (Permission)target;
                StringBuilder state = new StringBuilder();

                state.Append(permission.FormatInt(permission.Id));
                state.Append(permission.FormatString(permission.Name));
                state.Append(permission.FormatString(permission.Description));
                state.Append(permission.FormatInt((int)permission.Type));
                state.Append(permission.FormatInt((int)permission.DataType));
                state.Append(permission.FormatString(permission.PluginName));
                state.Append(permission.FormatInt(permission.MinValue));
                state.Append(permission.FormatInt(permission.MaxValue));

                permission.SerializedState = state.ToString();

                permission.IsDirty = false;
            }

            internal static void ClearDirty(object target)
            {
                ((Permission)target).IsDirty = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                Permission permission = (Permission)target;

                // Unknown keys are silently ignored.
                switch (key)
                {
                    case "id":
                        permission.Id = permission.ParseInt(value);
                        break;
                    case "name":
                        // Name and Description are trimmed, but plugin is stored exactly as given.
                        permission.Name = value.Trim();
                        break;
                    case "description":
                        permission.Description = value.Trim();
                        break;
                    case "type":
                        permission.Type = (Permission.PermissionType)permission.ParseInt(value);
                        break;
                    case "datatype":
                        permission.DataType = (Permission.PermissionDataType)permission.ParseInt(value);
                        break;
                    case "plugin":
                        permission.PluginName = value;
                        break;
                    case "min_value":
                        permission.MinValue = permission.ParseInt(value);
                        break;
                    case "max_value":
                        permission.MaxValue = permission.ParseInt(value);
                        break;
                }
            }

            /// <summary>
            /// Enums are written as their integer values, which matches what SetField parses back.
            /// </summary>
            internal static void WriteFields(object target, XmlWriter writer)
            {
                Permission permission = (Permission)target;

                writer.WriteElementString("id", permission.Id.ToString());
                writer.WriteElementString("name", permission.Name);
                writer.WriteElementString("description", permission.Description);
                writer.WriteElementString("type", ((int)permission.Type).ToString());
                writer.WriteElementString("datatype", ((int)permission.DataType).ToString());
                writer.WriteElementString("plugin", permission.PluginName);
                writer.WriteElementString("min_value", permission.MinValue.ToString());
                writer.WriteElementString("max_value", permission.MaxValue.ToString());
            }
        }
    }
}
