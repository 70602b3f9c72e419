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
    public sealed partial class Role : DbRecord
    {
        /// <summary>
        /// Name starts empty, so an unloaded role writes an empty string rather than null.
        /// </summary>
        public Role(DbConn connection) : base("sv_role", connection)
        {
            Name = "";
        }

        /// <summary>
        /// Load returns false when the id is missing, and that result is ignored here; the role
        /// keeps Id 0 and an empty Name.
        /// </summary>
        public Role(DbConn connection, int id) : base("sv_role", connection)
        {
            Name = "";
            Load(id);
        }

        public Role(DbConn connection, DbResult result) : base("sv_role", connection)
        {
            Name = "";
            this.ReadFields(result);
        }

        public override void Serialize()
        {
            RoleSerializer.Serialize(this);
        }

        public override void ClearDirty()
        {
            RoleSerializer.ClearDirty(this);
        }

        /// <summary>
        /// Sets IsDirty to true after reading, so a loaded role counts as changed until it is
        /// serialized.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                Id = result.fieldInt("id");
                Name = result.fieldString("name");
                ServerId = result.fieldInt("server_id");

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::readFields() : " + exception.Message);
            }
        }

        public bool Load(int id)
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.selectRole());
                Connection.addParameter(command, "id", DbType.Int32, id);
                DbResult result = Connection.query(command);
                if (result.eof())
                    return false;
                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// The new id is looked up by Name alone, even though roles belong to a server, so two
        /// servers with roles of the same name can return the wrong id.
        /// </summary>
        public int Insert()
        {
            DbCommand command;
            try
            {
                command = Connection.createCommand(SqlQueries.insertRole());
                Connection.addParameter(command, "name", DbType.String, Name);
                Connection.addParameter(command, "server_id", DbType.Int32, ServerId);
                Connection.execute(command);

                IsDirty = true;

                command = Connection.createCommand(SqlQueries.selectRoleIDByName());
                Connection.addParameter(command, "name", DbType.String, Name);
                return Connection.queryValueInt(command);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::insert() : " + exception.Message);
            }
        }

        public void Update()
        {
            try
            {
                DbCommand command = Connection.createCommand(SqlQueries.updateRole());
                Connection.addParameter(command, "name", DbType.String, Name);
                Connection.addParameter(command, "server_id", DbType.Int32, ServerId);
                // Matched on Id, which is bound last; ServerId can be changed by this update.
                Connection.addParameter(command, "id", DbType.Int32, Id);
                Connection.execute(command);

                IsDirty = true;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes only the role row itself; rows for that role in RolePermission are removed
        /// separately through DeleteForRole.
        /// </summary>
        public void DeleteSelf()
        {
            Role.DeleteById(Connection, Id);
        }

        public static void DeleteById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.deleteRole());
                connection.addParameter(command, "id", DbType.Int32, id);
                connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::delete() : " + exception.Message);
            }
        }

        public bool Exists()
        {
            return Role.ExistsById(Connection, Id);
        }

        /// <summary>
        /// Looks at any server; ExistsOnServer also requires the server id to match.
        /// </summary>
        public static bool ExistsById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.existsRoleByID());
                connection.addParameter(command, "id", DbType.Int32, id);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::exists() : " + exception.Message);
            }
        }

        public static bool ExistsOnServer(DbConn connection, int id, int serverId)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.existsRoleByIDOnServer());
                connection.addParameter(command, "id", DbType.Int32, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::existsOnServer() : " + exception.Message);
            }
        }

        /// <summary>
        /// Returns roles from every server; GetAllForServer filters by one server.
        /// </summary>
        public static List<Role> GetAll(DbConn connection)
        {
            DbCommand command;
            DbResult result;
            List<Role> roles;
            try
            {
                roles = new List<Role>();

                command = connection.createCommand(SqlQueries.selectAllRoles());
                result = connection.query(command);

                while (!result.eof())
                {
                    Role role = new Role(connection, result);
                    roles.Add(role);

                    result.nextRow();
                }

                return roles;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::getAll() : " + exception.Message);
            }
        }

        public static List<Role> GetAllForServer(DbConn connection, int serverId)
        {
            DbCommand command;
            DbResult result;
            List<Role> roles;
            try
            {
                roles = new List<Role>();

                command = connection.createCommand(SqlQueries.selectAllRolesForServer());
                connection.addParameter(command, "server_id", DbType.Int32, serverId);
                result = connection.query(command);

                while (!result.eof())
                {
                    Role role = new Role(connection, result);
                    roles.Add(role);

                    result.nextRow();
                }

                return roles;
            }
            catch (Exception exception)
            {
                SvServer.addToLogFile(exception);

                throw new Exception("Data_Role::getAllForServer() : " + exception.Message);
            }
        }

        public override void SetValue(String key, String value)
        {
            RoleSerializer.SetField(this, key, value);
        }

        public override void WriteXml(XmlWriter writer)
        {
            RoleSerializer.WriteFields(this, writer);
        }

        internal class RoleSerializer
        {
            internal static void Serialize(object target)
            {
                Role role = (Role)target;
                StringBuilder state = new StringBuilder();

                state.Append(role.FormatInt(role.Id));
                state.Append(role.FormatString(role.Name));
                state.Append(role.FormatInt(role.ServerId));

                role.SerializedState = state.ToString();

                role.IsDirty = false;
            }

            internal static void ClearDirty(object target)
            {
                ((Role)target).IsDirty = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                Role role = (Role)target;

                switch (key)
                {
                    case "id":
                        role.Id = role.ParseInt(value);
                        break;
                    case "name":
                        // The role name is stored without trimming, unlike Permission's name.
                        role.Name = value;
                        break;
                    case "server_id":
                        role.ServerId = role.ParseInt(value);
                        break;
                }
            }

            internal static void WriteFields(object target, XmlWriter writer)
            {
                Role role = (Role)target;

                writer.WriteElementString("id", role.Id.ToString());
                writer.WriteElementString("name", role.Name);
                writer.WriteElementString("server_id", role.ServerId.ToString());
            }
        }
    }
}
