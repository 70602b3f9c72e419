/*
 * Maps sv_role rows (id, name and server id) to Role objects and back. ReadFields fills oo, op and
 * oq from a result row and serves Load, GetAll and the per-server list bdv. ov inserts a row and
 * returns an id looked up by name, Update writes by oo, and J and Exists act on oo through the
 * static DeleteById and ExistsById. ExistsOnServer binds a server id as well. The nested
 * RoleSerializer backs BuildSql, SetValue and WriteXml with the column names as keys. Failures go
 * to SvServer.aox and are rethrown with a method tag.
 */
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
    public sealed partial class Role : DbRecord
    {
        /// <summary>
        /// Row id from the id column; ov does not store the new id here.
        /// </summary>
        public int oo;
        /// <summary>
        /// Name from the name column; it starts as an empty string in every constructor.
        /// </summary>
        public string op;
        /// <summary>
        /// Server id from the server_id column.
        /// </summary>
        public int oq;
        public int os;

        public Role(DbConn connection) : base("sv_role", connection)
        {
            op = "";
        }

        /// <summary>
        /// Load's bool result is discarded, so with no matching id the role keeps an empty name and
        /// zero ids.
        /// </summary>
        public Role(DbConn connection, int id) : base("sv_role", connection)
        {
            op = "";
            Load(id);
        }

        /// <summary>
        /// Reads only the row the result currently points at; the caller advances the cursor, as
        /// GetAll and bdv do.
        /// </summary>
        public Role(DbConn connection, DbResult result) : base("sv_role", connection)
        {
            op = "";
            this.ReadFields(result);
        }

        public override void BuildSql()
        {
            RoleSerializer.Serialize(this);
        }

        public override void BuildXml()
        {
            RoleSerializer.ClearDirty(this);
        }

        /// <summary>
        /// A failure goes to SvServer.aox and is rethrown as a plain Exception with the readFields
        /// tag and the original message, without InnerException.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                oo = result.fieldInt("id");
                op = result.fieldString("name");
                oq = result.fieldInt("server_id");

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::readFields() : " + exception.Message);
            }
        }

        /// <summary>
        /// With no row it returns false and leaves every field as it was; otherwise it reads the
        /// first row only.
        /// </summary>
        public bool Load(int id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.RoleSelectById());
                jz.addParameter(command, "id", DbType.Int32, id);
                DbResult result = jz.query(command);
                if (result.eof())
                    return false;
                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Inserts only name and server id, so the id is not taken from oo. It then runs the
        /// RoleSelectMaxIdByName query with the same name and returns its integer result, leaving
        /// oo unchanged.
        /// </summary>
        public int ov()
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.RoleInsert());
                jz.addParameter(command, "name", DbType.String, op);
                jz.addParameter(command, "server_id", DbType.Int32, oq);
                jz.execute(command);

                kc = true;

                // Runs after execute, so the row just inserted is visible to this lookup.
                command = jz.createCommand(SqlQueries.RoleSelectMaxIdByName());
                jz.addParameter(command, "name", DbType.String, op);
                return jz.queryValueInt(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::insert() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds oo only as the id parameter, so oo must already hold the target id, for example
        /// the value ov returned.
        /// </summary>
        public void Update()
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.RoleUpdate());
                jz.addParameter(command, "name", DbType.String, op);
                jz.addParameter(command, "server_id", DbType.Int32, oq);
                jz.addParameter(command, "id", DbType.Int32, oo);
                jz.execute(command);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes by oo through the static method, so an instance whose oo is still 0 passes 0 as
        /// the id.
        /// </summary>
        public void J()
        {
            Role.DeleteById(jz, oo);
        }

        /// <summary>
        /// Needs no loaded instance; it deletes by the id given, and J calls it with oo.
        /// </summary>
        public static void DeleteById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.RoleDeleteById());
                connection.addParameter(command, "id", DbType.Int32, id);
                connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::delete() : " + exception.Message);
            }
        }

        public bool Exists()
        {
            return Role.ExistsById(jz, oo);
        }

        /// <summary>
        /// Any count above zero gives true. A null connection throws inside the try and is rethrown
        /// with the exists tag.
        /// </summary>
        public static bool ExistsById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.RoleCountById());
                connection.addParameter(command, "id", DbType.Int32, id);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds both the role id and the server id, so the count depends on the pair. Its error
        /// tag, existsOnServer, tells its failures apart from ExistsById's.
        /// </summary>
        public static bool ExistsOnServer(DbConn connection, int id, int serverId)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.RoleCountByIdAndServer());
                connection.addParameter(command, "id", DbType.Int32, id);
                connection.addParameter(command, "server_id", DbType.Int32, serverId);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Role::existsOnServer() : " + exception.Message);
            }
        }

        /// <summary>
        /// Builds one Role per row on the same connection until eof, keeping the order the query
        /// returns. An empty table gives an empty list, and a failure discards what was built.
        /// </summary>
        public static List<Role> GetAll(DbConn connection)
        {
            DbCommand command;
            DbResult result;
            List<Role> roles;
            try
            {
                roles = new List<Role>();

                command = connection.createCommand(SqlQueries.RoleSelectAllOrdered());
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
                SvServer.aox(exception);

                throw new Exception("Data_Role::getAll() : " + exception.Message);
            }
        }

        /// <summary>
        /// Same loop as GetAll but with the server id bound as a parameter, so the list holds only
        /// the rows the per-server query returns.
        /// </summary>
        public static List<Role> bdv(DbConn connection, int serverId)
        {
            DbCommand command;
            DbResult result;
            List<Role> roles;
            try
            {
                roles = new List<Role>();

                command = connection.createCommand(SqlQueries.RoleSelectByServer());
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
                SvServer.aox(exception);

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

                // Appends oo, op and oq in ReadFields' column order, with the ints going through
                // ke and the name through kf.
                state.Append(role.ke(role.oo));
                state.Append(role.kf(role.op));
                state.Append(role.ke(role.oq));

                role.kb = state.ToString();

                role.kc = false;
            }

            internal static void ClearDirty(object target)
            {
                ((Role)target).kc = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                Role role = (Role)target;

                // Only these three keys are handled and others are ignored. name is stored
                // untrimmed, unlike the name in PermissionDefinition's SetField.
                switch (key)
                {
                    case "id":
                        role.oo = role.bdi(value);
                        break;
                    case "name":
                        role.op = value;
                        break;
                    case "server_id":
                        role.oq = role.bdi(value);
                        break;
                }
            }

            internal static void WriteFields(object target, XmlWriter writer)
            {
                Role role = (Role)target;

                // The element names match SetField's keys and the columns, so the output
                // round-trips through SetValue.
                writer.WriteElementString("id", role.oo.ToString());
                writer.WriteElementString("name", role.op);
                writer.WriteElementString("server_id", role.oq.ToString());
            }
        }
    }
}
