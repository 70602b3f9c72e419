/*
 * Base for database-backed records that keep two cached string forms of themselves, kb returned by
 * GetSqlText and ka returned by GetXmlText, filled in by subclasses through BuildSql and BuildXml.
 * kc decides whether a Get call rebuilds them first. Helper overloads format values with a fixed
 * en-US culture and end each with a space. ReadXml hands element text to the subclass's SetValue
 * through XmlHelper.ReadFields.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using Quaravel.Database;
using Quaravel.API;
using System.Xml.Serialization;

namespace ServerCore
{
public abstract partial class DbRecord : System.Xml.Serialization.IXmlSerializable {
    
    /// TableName
    protected string tableName;
    
    /// Database Connection
    public DbConn jz;

    protected internal string kb;
    protected internal string ka;
    
    /// <summary>
    /// True on creation, so the first Get call builds both strings; MarkDirty sets it again.
    /// </summary>
    protected internal bool kc = true;
    
    /// <summary>
    /// A fixed en-US culture, so dates are written and parsed the same way whatever the machine's
    /// culture is.
    /// </summary>
    private System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
    
    /// Constructor
    public DbRecord(string tableName, DbConn dbConn) { 
        this.tableName = tableName;
        this.jz = dbConn;
    }
    
    public void SetConnection(DbConn connection) {
        this.jz = connection;
    }
    
    public string ke(System.DateTime value) {
        return value.ToString(this.culture);
    }
    
    public System.DateTime ke(string value) {
        // Throws FormatException for text that is not a date in en-US form.
        return System.DateTime.Parse(value, this.culture);
    }
    
    public int bdi(string value) {
        return Tools.toInt(value);
    }
    
    public bool bdj(string value) {
        return Tools.toBool(value);
    }
    
    /// <summary>
    /// The kf and ke string overloads end each value with a space so results can be concatenated;
    /// strings and dates go through CommandBuilder.afw first.
    /// </summary>
    public string kf(string value) {
        return (CommandBuilder.afw(value) + " ");
    }
    
    public string ke(int value) {
        return (value.ToString() + " ");
    }
    
    public string ke(bool value) {
        // true gives "1 " and false gives "0 ".
        return ((value ? "1" : "0") 
                    + " ");
    }
    
    public string kf(System.DateTime value) {
        return (CommandBuilder.afw(value.ToString(this.culture)) + " ");
    }
    
    public abstract void BuildSql();
    
    public abstract void BuildXml();
    
    /// Read an element value
    public abstract void SetValue(string name, string value);
    
    public abstract void WriteXml(System.Xml.XmlWriter writer);
    
    public string GetXmlText() {
        // Rebuilds both forms, XML first, whenever kc is set. No code in this class sets kc to
        // false, so whether later calls skip the rebuild is up to subclasses.
        if (this.kc) {
            this.BuildXml();
            this.BuildSql();
        }
        return this.ka;
    }
    
    public string GetSqlText() {
        if (this.kc) {
            this.BuildXml();
            this.BuildSql();
        }
        return this.kb;
    }
    
    /// Call this method in order to convert the object into strings
    public void MarkDirty() {
        this.kc = true;
    }
    
    public System.Xml.Schema.XmlSchema GetSchema() {
        return XmlHelper.CreateSchema(this);
    }
    
    public void ReadXml(System.Xml.XmlReader reader) {
        XmlHelper.ReadFields(this, reader);
    }

    internal partial class XmlHelper
    {    
        internal static XmlSchema CreateSchema(object record)
        {
            return null;
        }

        /// <summary>
        /// Remembers the last opened element name in lowercase and passes each text node to
        /// SetValue under that name. Example: for &lt;rec&gt;&lt;id&gt;5&lt;/id&gt;&lt;/rec&gt;
        /// with the reader on &lt;rec&gt;, the first Read reaches &lt;id&gt;, then SetValue("id",
        /// "5") is called, &lt;/id&gt; clears the name, and &lt;/rec&gt; ends the loop.
        /// </summary>
        internal static void ReadFields(object record, XmlReader reader)
        {
            var name = string.Empty;

            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        name = reader.Name.ToLower();
                        break;
                    case XmlNodeType.EndElement:
                        // An end tag with no open field is the record's own closing tag, so
                        // reading stops there and leaves the rest of the document to the caller.
                        if (name == string.Empty) return;
                        name = string.Empty;
                        break;

                    case XmlNodeType.Text:
                        ((DbRecord)record).SetValue(name, reader.Value);
                        break;

                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
    }
}
}
