using System.Xml;

namespace Quaravel.Soap
{
    /// <summary>
    /// The SOAP 1.1 and SOAP 1.2 bindings of a port type (document/literal: each message has one part
    /// that names an element). The service ports refer to them as tns:Name and tns:Name12.
    /// </summary>
    public class SoapBinding
    {
        private SoapPortType m_PortType;
        private string m_ActionBase;

        /// <param name="url">The service url; it is put before each operation name in the soapAction
        /// (the soap module takes the method name after the last '/')</param>
        public SoapBinding(SoapPortType portType, string url)
        {
            this.m_PortType = portType;
            string path = (url ?? "").Trim('/');
            this.m_ActionBase = "http://tempuri.org/" + (path.Length > 0 ? path + "/" : "");
        }

        public void getWsdl(XmlTextWriter writer)
        {
            writeBinding(writer, "soap", "");
        }

        public void getWsdl12(XmlTextWriter writer)
        {
            writeBinding(writer, "soap12", "12");
        }

        private void writeBinding(XmlTextWriter writer, string prefix, string suffix)
        {
            writer.WriteStartElement("wsdl:binding");
            writer.WriteAttributeString("name", m_PortType.getName() + suffix);
            writer.WriteAttributeString("type", "tns:" + m_PortType.getName());

            writer.WriteStartElement(prefix + ":binding");
            writer.WriteAttributeString("transport", "http://schemas.xmlsoap.org/soap/http");
            writer.WriteEndElement();

            foreach (SoapOperation so in m_PortType.getOperations())
            {
                writer.WriteStartElement("wsdl:operation");
                writer.WriteAttributeString("name", so.getName());

                writer.WriteStartElement(prefix + ":operation");
                writer.WriteAttributeString("soapAction", m_ActionBase + so.getName());
                writer.WriteAttributeString("style", "document");
                writer.WriteEndElement();

                foreach (string io in new string[] { "wsdl:input", "wsdl:output" })
                {
                    writer.WriteStartElement(io);
                    writer.WriteStartElement(prefix + ":body");
                    writer.WriteAttributeString("use", "literal");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
