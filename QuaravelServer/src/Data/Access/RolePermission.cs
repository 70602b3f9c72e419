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
    public sealed partial class RolePermission : DbRecord
    {
        /// <summary>
        /// Role id from role_id; the first half of the pair used by Exists.
        /// </summary>
        public int oy;
        /// <summary>
        /// Permission id from permission_id; the second half of that pair.
        /// </summary>
        public int oz;
        /// <summary>
        /// Value of may_execute, kept as a plain int; no code here limits it to 0 or 1.
        /// </summary>
        public int pa;
        /// <summary>
        /// Value of may_assign, kept as a plain int like pa.
        /// </summary>
        public int pb;

        /// <summary>
        /// All four fields start at 0, and nothing is read.
        /// </summary>
        public RolePermission(DbConn connection) : base("sv_rolepermission", connection)
        {
        }

        /// <summary>
        /// Load's bool result is discarded, so with no matching pair all four fields stay 0.
        /// </summary>
        public RolePermission(DbConn connection, int roleId, int permissionId) : base("sv_rolepermission", connection)
        {
            Load(roleId, permissionId);
        }

        /// <summary>
        /// Reads only the row the result currently points at; pc advances the cursor.
        /// </summary>
        public RolePermission(DbConn connection, DbResult result) : base("sv_rolepermission", connection)
        {
            ReadFields(result);
        }

        public override void BuildSql()
        {
            RolePermissionSerializer.Serialize(this);
        }

        public override void BuildXml()
        {
            RolePermissionSerializer.ClearDirty(this);
        }

        /// <summary>
        /// A failure goes to SvServer.aox and is rethrown as a plain Exception with the readFields
        /// tag, without the original as InnerException.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                oy = result.fieldInt("role_id");
                oz = result.fieldInt("permission_id");
                pa = result.fieldInt("may_execute");
                pb = result.fieldInt("may_assign");

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::readFields() : " + exception.Message);
            }
        }

        /// <summary>
        /// Both ids are bound. With no row it returns false and leaves the fields unchanged;
        /// otherwise it reads the first row.
        /// </summary>
        public bool Load(int roleId, int permissionId)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.RolePermissionSelectByRoleAndPermission());
                jz.addParameter(command, "role_id", DbType.Int32, roleId);
                jz.addParameter(command, "permission_id", DbType.Int32, permissionId);
                DbResult result = jz.query(command);
                if (result.eof())
                    return false;

                this.ReadFields(result);
                return true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds all four fields and fetches no id back, since oy and oz are set by the caller.
        /// </summary>
        public void I()
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.RolePermissionInsert());
                jz.addParameter(command, "role_id", DbType.Int32, oy);
                jz.addParameter(command, "permission_id", DbType.Int32, oz);
                jz.addParameter(command, "may_execute", DbType.Int32, pa);
                jz.addParameter(command, "may_assign", DbType.Int32, pb);
                jz.execute(command);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::insert() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds the same four parameters as I, the id pair along with pa and pb, so oy and oz must
        /// already name the link meant to change.
        /// </summary>
        public void Update()
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.RolePermissionUpdate());
                jz.addParameter(command, "role_id", DbType.Int32, oy);
                jz.addParameter(command, "permission_id", DbType.Int32, oz);
                jz.addParameter(command, "may_execute", DbType.Int32, pa);
                jz.addParameter(command, "may_assign", DbType.Int32, pb);
                jz.execute(command);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Takes the pair as arguments rather than using oy and oz, so any link can be removed
        /// through this instance's connection.
        /// </summary>
        public void Delete(int roleId, int permissionId)
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.RolePermissionDeleteByRoleAndPermission());
                jz.addParameter(command, "role_id", DbType.Int32, roleId);
                jz.addParameter(command, "permission_id", DbType.Int32, permissionId);
                jz.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::delete() : " + exception.Message);
            }
        }

        /// <summary>
        /// Binds only the role id, so one command acts on every link of that role instead of one
        /// pair at a time.
        /// </summary>
        public static void pe(DbConn connection, int roleId)
        {
            DbCommand command;
            try
            {
                command = connection.createCommand(SqlQueries.RolePermissionDeleteByRole());
                connection.addParameter(command, "role_id", DbType.Int32, roleId);
                connection.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::deleteForRole() : " + exception.Message);
            }
        }

        public bool Exists()
        {
            return (RolePermission.HasPermission(jz, oy, oz));
        }

        /// <summary>
        /// Only the two ids are bound, so pa and pb play no part in the parameters; any count above
        /// zero gives true. A null connection throws inside the try and is rethrown with the exists
        /// tag.
        /// </summary>
        public static bool HasPermission(DbConn connection, int roleId, int permissionId)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.RolePermissionCountByRoleAndPermission());
                connection.addParameter(command, "role_id", DbType.Int32, roleId);
                connection.addParameter(command, "permission_id", DbType.Int32, permissionId);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// Builds one RolePermission per row for the role, on the same connection, until eof. A
        /// role with no links gives an empty list, and a failure on any row discards the partial
        /// list.
        /// </summary>
        public static List<RolePermission> pc(DbConn connection, int roleId)
        {
            DbCommand command;
            DbResult result;
            List<RolePermission> rolePermissions;
            try
            {
                rolePermissions = new List<RolePermission>();

                command = connection.createCommand(SqlQueries.RolePermissionSelectByRole());
                connection.addParameter(command, "role_id", DbType.Int32, roleId);
                result = connection.query(command);

                while (!result.eof())
                {
                    RolePermission rolePermission = new RolePermission(connection, result);
                    rolePermissions.Add(rolePermission);

                    result.nextRow();
                }

                return rolePermissions;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_RolePermission::getAllPermissionsForRole() : " + exception.Message);
            }
        }

        public override void SetValue(String key, String value)
        {
            RolePermissionSerializer.SetField(this, key, value);
        }

        public override void WriteXml(XmlWriter writer)
        {
            RolePermissionSerializer.WriteFields(this, writer);
        }

        internal class RolePermissionSerializer
        {
            internal static void Serialize(object target)
            {
                RolePermission rolePermission = (RolePermission)target;
                StringBuilder state = new StringBuilder();

                // Appends oy, oz, pa and pb in ReadFields' column order, each through ke.
                state.Append(rolePermission.ke(rolePermission.oy));
                state.Append(rolePermission.ke(rolePermission.oz));
                state.Append(rolePermission.ke(rolePermission.pa));
                state.Append(rolePermission.ke(rolePermission.pb));

                rolePermission.kb = state.ToString();

                rolePermission.kc = false;
            }

            internal static void ClearDirty(object target)
            {
                ((RolePermission)target).kc = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                RolePermission rolePermission = (RolePermission)target;

                // Keys equal the column names, and every value is converted through bdi; keys the
                // switch does not name are ignored.
                switch (key)
                {
                    case "role_id":
                        rolePermission.oy = rolePermission.bdi(value);
                        break;
                    case "permission_id":
                        rolePermission.oz = rolePermission.bdi(value);
                        break;
                    case "may_execute":
                        rolePermission.pa = rolePermission.bdi(value);
                        break;
                    case "may_assign":
                        rolePermission.pb = rolePermission.bdi(value);
                        break;
                }
            }

            internal static void WriteFields(object target, XmlWriter writer)
            {
                RolePermission rolePermission = (RolePermission)target;

                // The element names match SetField's keys, so output read back key by key restores
                // all four fields.
                writer.WriteElementString("role_id", rolePermission.oy.ToString());
                writer.WriteElementString("permission_id", rolePermission.oz.ToString());
                writer.WriteElementString("may_execute", rolePermission.pa.ToString());
                writer.WriteElementString("may_assign", rolePermission.pb.ToString());
            }
        }
    }
}
