/*
 * Maps rows of the sv_permissionlist table to PermissionDefinition objects and writes them back.
 * ReadFields fills the fields from a result row, and both Load (one id) and nw (every row) use it.
 * ny and Update bind the same eight fields as command parameters, and ExistsByName and ExistsById
 * turn a count query into a bool. The nested PermissionSerializer does the per-field work behind
 * BuildSql, SetValue and WriteXml, using the table's column names as keys, so a record written by
 * WriteXml can be read back key by key through SetValue. Each database method passes a failure to
 * SvServer.aox and rethrows it with a method-tagged message.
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
    public sealed partial class PermissionDefinition : DbRecord
    {
        /// <summary>
        /// Stored as its integer value in the type column; ReadFields casts the number back, so 0,
        /// 1 and 2 map to these members.
        /// </summary>
        public enum PermissionScope
        {
            Global = 0,
            Server = 1,
            Channel = 2
        }

        /// <summary>
        /// Stored as its integer value in the datatype column and cast back the same way in
        /// ReadFields and SetField.
        /// </summary>
        public enum PermissionValueType
        {
            Boolean = 0,
            Integer = 1
        }

        /// <summary>
        /// Row id read from the id column; ny does not assign it, so after an insert it keeps its
        /// old value unless the caller stores ny's return value here.
        /// </summary>
        public int no;
        public string np;
        public string Description;
        /// <summary>
        /// Read from and written to the type column.
        /// </summary>
        public PermissionScope nr;
        public PermissionValueType DataType;
        /// <summary>
        /// Value of the plugin column; SetField stores it untrimmed, unlike name and description.
        /// </summary>
        public string nt;
        /// <summary>
        /// Left at 0 by every constructor except the one that takes an explicit range.
        /// </summary>
        public int MinValue;
        public int MaxValue;

        /// <summary>
        /// Stores the connection in jz, which Load, ny, Update, Delete and nz all run their
        /// commands on; instances built by the name and description constructors start with null
        /// there and need this call before any of those methods.
        /// </summary>
        public new void kb(DbConn connection)
        {
            jz = connection;
        }

        /// <summary>
        /// Starts with empty strings and the range 0 to 1 and reads nothing; fields come later from
        /// the caller, SetValue or ReadFields.
        /// </summary>
        public PermissionDefinition(DbConn connection) : base("sv_permissionlist", connection)
        {
            np = "";
            Description = "";
            nt = "";
            MaxValue = 1;
        }

        /// <summary>
        /// If no row has this id, Load returns false, this constructor discards that result, and
        /// the object keeps the defaults set above.
        /// </summary>
        public PermissionDefinition(DbConn connection, int id) : base("sv_permissionlist", connection)
        {
            np = "";
            Description = "";
            nt = "";
            MaxValue = 1;
            Load(id);
        }

        /// <summary>
        /// Reads only the row the result currently points at; moving the cursor is left to the
        /// caller, as nw does.
        /// </summary>
        public PermissionDefinition(DbConn connection, DbResult result) : base("sv_permissionlist", connection)
        {
            np = "";
            Description = "";
            nt = "";
            MaxValue = 1;
            this.ReadFields(result);
        }

        /// <summary>
        /// Builds an unsaved definition whose base gets a null connection. The empty-string
        /// assignments are overwritten straight after by the arguments, and the range stays 0 to 1.
        /// </summary>
        public PermissionDefinition(String name, String description, PermissionDefinition.PermissionScope type, PermissionDefinition.PermissionValueType dataType) : base("sv_permissionlist", null)
        {
            np = "";
            Description = "";
            nt = "";
            MaxValue = 1;
            np = name;
            Description = description;
            DataType = dataType;
            nr = type;
        }

        /// <summary>
        /// Same as the previous constructor but with a range; for example minValue 0 and maxValue
        /// 100 replace the default MaxValue of 1 with 100.
        /// </summary>
        public PermissionDefinition(String name, String description, PermissionDefinition.PermissionScope type, PermissionDefinition.PermissionValueType dataType, int minValue, int maxValue) : base("sv_permissionlist", null)
        {
            np = "";
            Description = "";
            nt = "";
            MaxValue = 1;
            np = name;
            Description = description;
            DataType = dataType;
            nr = type;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Delegates to the nested serializer, which concatenates every field and then sets kc to
        /// false.
        /// </summary>
        public override void BuildSql()
        {
            PermissionSerializer.Serialize(this);
        }

        /// <summary>
        /// Only sets kc to false; the XML itself is written by WriteXml.
        /// </summary>
        public override void BuildXml()
        {
            PermissionSerializer.ClearDirty(this);
        }

        /// <summary>
        /// Any exception from a field read goes to SvServer.aox and is rethrown as a plain
        /// Exception carrying the readFields tag plus the original message; the original is not
        /// attached as InnerException. The enum casts do not check range, so a stored type of 5
        /// becomes an unnamed PermissionScope value.
        /// </summary>
        public void ReadFields(DbResult result)
        {
            try
            {
                no = result.fieldInt("id");
                np = result.fieldString("name");
                Description = result.fieldString("description");
                nr = (PermissionDefinition.PermissionScope)result.fieldInt("type");
                DataType = (PermissionDefinition.PermissionValueType)result.fieldInt("datatype");
                nt = result.fieldString("plugin");
                MinValue = result.fieldInt("min_value");
                MaxValue = result.fieldInt("max_value");
                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::readFields() : " + exception.Message);
            }
        }

        /// <summary>
        /// Returns false and leaves every field untouched when the query yields no row; otherwise
        /// it reads only the first row.
        /// </summary>
        public bool Load(int id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.PermissionSelectById());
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

                throw new Exception("Data_Permission::select() : " + exception.Message);
            }
        }

        /// <summary>
        /// Inserts the current field values, then runs the PermissionSelectIdByName query with the
        /// same name and returns its integer result; the number is returned only and is not stored
        /// in no.
        /// </summary>
        public int ny()
        {
            DbCommand command;
            try
            {
                command = jz.createCommand(SqlQueries.PermissionInsert());
                jz.addParameter(command, "name", DbType.String, np);
                jz.addParameter(command, "description", DbType.String, Description);
                jz.addParameter(command, "type", DbType.Int32, (int)nr);
                jz.addParameter(command, "datatype", DbType.Int32, (int)DataType);
                jz.addParameter(command, "plugin", DbType.String, nt);
                jz.addParameter(command, "min_value", DbType.Int32, MinValue);
                jz.addParameter(command, "max_value", DbType.Int32, MaxValue);
                jz.execute(command);

                kc = true;

                // This second command runs after execute, so the lookup by name can see the row
                // just inserted.
                command = jz.createCommand(SqlQueries.PermissionSelectIdByName());
                jz.addParameter(command, "name", DbType.String, np);
                return jz.queryValueInt(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::insert() : " + exception.Message);
            }
        }

        /// <summary>
        /// Writes every field except no, which is bound only as the id parameter, so no must
        /// already hold the target row's id, for example the value ny returned.
        /// </summary>
        public void Update()
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.PermissionUpdate());
                jz.addParameter(command, "name", DbType.String, np);
                jz.addParameter(command, "description", DbType.String, Description);
                jz.addParameter(command, "type", DbType.Int32, (int)nr);
                jz.addParameter(command, "datatype", DbType.Int32, (int)DataType);
                jz.addParameter(command, "plugin", DbType.String, nt);
                jz.addParameter(command, "min_value", DbType.Int32, MinValue);
                jz.addParameter(command, "max_value", DbType.Int32, MaxValue);
                jz.addParameter(command, "id", DbType.Int32, no);
                jz.execute(command);

                kc = true;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::update() : " + exception.Message);
            }
        }

        /// <summary>
        /// Deletes by the id argument rather than by no, so any row can be removed through this
        /// instance's connection.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                DbCommand command = jz.createCommand(SqlQueries.PermissionDeleteById());
                jz.addParameter(command, "id", DbType.Int32, id);
                jz.execute(command);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::delete() : " + exception.Message);
            }
        }

        /// <summary>
        /// Checks by the current name rather than by no, through the static ExistsByName on this
        /// instance's connection.
        /// </summary>
        public bool nz()
        {
            return ExistsByName(jz, np);
        }

        /// <summary>
        /// Any count above zero gives true, so a name stored twice also gives true. A null
        /// connection throws inside the try and is rethrown with the exists tag.
        /// </summary>
        public static bool ExistsByName(DbConn connection, String name)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.PermissionCountByName());
                connection.addParameter(command, "name", DbType.String, name);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// Same as ExistsByName but counted by id; both methods use the exists() tag, so the
        /// message alone does not show which one failed.
        /// </summary>
        public static bool ExistsById(DbConn connection, int id)
        {
            try
            {
                DbCommand command = connection.createCommand(SqlQueries.PermissionCountById());
                connection.addParameter(command, "id", DbType.Int32, id);

                int count = connection.queryValueInt(command);
                return (count > 0);
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::exists() : " + exception.Message);
            }
        }

        /// <summary>
        /// Builds one PermissionDefinition per row, all on the same connection, advancing with
        /// nextRow until eof. An empty table gives an empty list, and an error on any row discards
        /// the partly built list.
        /// </summary>
        public static List<PermissionDefinition> nw(DbConn connection)
        {
            DbCommand command;
            DbResult result;
            List<PermissionDefinition> permissions;
            try
            {
                permissions = new List<PermissionDefinition>();

                command = connection.createCommand(SqlQueries.PermissionSelectAllOrdered());
                result = connection.query(command);

                while (!result.eof())
                {
                    PermissionDefinition permission = new PermissionDefinition(connection, result);
                    permissions.Add(permission);

                    result.nextRow();
                }

                return permissions;
            }
            catch (Exception exception)
            {
                SvServer.aox(exception);

                throw new Exception("Data_Permission::getAll() : " + exception.Message);
            }
        }

        /// <summary>
        /// Keys the switch does not name are ignored, and numeric keys are converted through bdi.
        /// </summary>
        public override void SetValue(String key, String value)
        {
            PermissionSerializer.SetField(this, key, value);
        }

        public override void WriteXml(XmlWriter writer)
        {
            PermissionSerializer.WriteFields(this, writer);
        }

        internal class PermissionSerializer
        {
            internal static void Serialize(object target)
            {
                // The cast throws InvalidCastException if any other type is passed.
                PermissionDefinition permission = (PermissionDefinition)target;
                StringBuilder state = new StringBuilder();

                // Appends in the column order used by ReadFields (id, name, description, type,
                // datatype, plugin, min_value, max_value), with ints going through ke and strings
                // through kf.
                state.Append(permission.ke(permission.no));
                state.Append(permission.kf(permission.np));
                state.Append(permission.kf(permission.Description));
                state.Append(permission.ke((int)permission.nr));
                state.Append(permission.ke((int)permission.DataType));
                state.Append(permission.kf(permission.nt));
                state.Append(permission.ke(permission.MinValue));
                // After this last append the string is stored through a cast to DbRecord, because
                // inside this class the name kb refers to the method declared above, which hides
                // the inherited member.
                state.Append(permission.ke(permission.MaxValue));

                ((DbRecord)permission).kb = state.ToString();

                permission.kc = false;
            }

            internal static void ClearDirty(object target)
            {
                ((PermissionDefinition)target).kc = false;
            }

            internal static void SetField(object target, String key, String value)
            {
                PermissionDefinition permission = (PermissionDefinition)target;

                // Keys equal the column names. name and description are trimmed, but plugin is
                // kept as given: " x " becomes "x" for name and stays " x " for plugin.
                switch (key)
                {
                    case "id":
                        permission.no = permission.bdi(value);
                        break;
                    case "name":
                        permission.np = value.Trim();
                        break;
                    case "description":
                        permission.Description = value.Trim();
                        break;
                    case "type":
                        // The number from bdi is cast without a range check.
                        permission.nr = (PermissionDefinition.PermissionScope)permission.bdi(value);
                        break;
                    case "datatype":
                        permission.DataType = (PermissionDefinition.PermissionValueType)permission.bdi(value);
                        break;
                    case "plugin":
                        permission.nt = value;
                        break;
                    case "min_value":
                        permission.MinValue = permission.bdi(value);
                        break;
                    case "max_value":
                        permission.MaxValue = permission.bdi(value);
                        break;
                }
            }

            /// <summary>
            /// Writes the eight elements in column order, with the enums as their integer values;
            /// for example Channel is written as 2. SetField reads these same keys back.
            /// </summary>
            internal static void WriteFields(object target, XmlWriter writer)
            {
                PermissionDefinition permission = (PermissionDefinition)target;

                writer.WriteElementString("id", permission.no.ToString());
                writer.WriteElementString("name", permission.np);
                writer.WriteElementString("description", permission.Description);
                writer.WriteElementString("type", ((int)permission.nr).ToString());
                writer.WriteElementString("datatype", ((int)permission.DataType).ToString());
                writer.WriteElementString("plugin", permission.nt);
                writer.WriteElementString("min_value", permission.MinValue.ToString());
                writer.WriteElementString("max_value", permission.MaxValue.ToString());
            }
        }
    }
}
