/*
 * Holds one wsdl:part as a name and a qualified element reference, written out as a single empty
 * element; SoapMessage gives each message one part named parameters.
 */
using System.Xml;

namespace Quaravel.Soap
{
    public class SoapPart
    {
        private string m_Name;
        private string m_Element;

        public SoapPart(string name, string element)
        {
            this.m_Name = name;
            this.m_Element = element;
        }

        public void getWsdl(XmlTextWriter writer)
        {
            writer.WriteStartElement("wsdl:part");
            writer.WriteAttributeString("name", this.m_Name);
            writer.WriteAttributeString("element", this.m_Element);
            writer.WriteEndElement();
        }
    }
}
