using System;
using System.Xml;
using System.Xml.Schema;
using Quaravel.Database;
using Quaravel.API;
using System.Xml.Serialization;

namespace ServerCore
{
public abstract partial class DataRecord : System.Xml.Serialization.IXmlSerializable {
    
    /// TableName
    protected string tableName;
    
    /// Database Connection
    protected DbConn dbConn;

    protected string sqlText;
    protected string xmlText;
    
    protected bool needsRefresh = true;
    
    private System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
    
    /// Constructor
    public DataRecord(string tableName, DbConn dbConn) { 
        this.tableName = tableName;
        this.dbConn = dbConn;
    }
    
    public void SetConnection(DbConn connection) {
        this.dbConn = connection;
    }
    
    public string FormatDate(System.DateTime value) {
        return value.ToString(this.culture);
    }
    
    public System.DateTime ParseDate(string value) {
        return System.DateTime.Parse(value, this.culture);
    }
    
    public int ToInt(string value) {
        return Tools.toInt(value);
    }
    
    public bool ToBool(string value) {
        return Tools.toBool(value);
    }
    
    public string EscapeString(string value) {
        return (CommandBuilder.afw(value) + " ");
    }
    
    public string FormatInt(int value) {
        return (value.ToString() + " ");
    }
    
    public string FormatBool(bool value) {
        return ((value ? "1" : "0") 
                    + " ");
    }
    
    public string EscapeDate(System.DateTime value) {
        return (CommandBuilder.afw(value.ToString(this.culture)) + " ");
    }
    
    public abstract void BuildSql();
    
    public abstract void BuildXml();
    
    /// Read an element value
    public abstract void SetValue(string name, string value);
    
    public abstract void WriteXml(System.Xml.XmlWriter writer);
    
    public string GetXmlText() {
        if (this.needsRefresh) {
            this.BuildXml();
            this.BuildSql();
        }
        return this.xmlText;
    }
    
    public string GetSqlText() {
        if (this.needsRefresh) {
            this.BuildXml();
            this.BuildSql();
        }
        return this.sqlText;
    }
    
    /// Call this method in order to convert the object into strings
    public void MarkDirty() {
        this.needsRefresh = true;
    }
    
    public System.Xml.Schema.XmlSchema GetSchema() {
        return XmlHelper.CreateSchema(this);
    }
    
    public void ReadXml(System.Xml.XmlReader reader) {
        XmlHelper.ReadFields(this, reader);
    }

    internal partial class XmlHelper
    {    
        internal static void ReadFields(object record, XmlReader reader)
        {
            var name = string.Empty;

            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        name = reader.Name.ToLower();
                        break;
                    case XmlNodeType.EndElement:
                        if (name == string.Empty) return;
                        name = string.Empty;
                        break;

                    case XmlNodeType.Text:
                        ((DataRecord)record).SetValue(name, reader.Value);
                        break;

                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
    }
}
}
