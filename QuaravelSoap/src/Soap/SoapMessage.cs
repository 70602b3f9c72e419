using System.Collections.Generic;
using System.Xml;

namespace Quaravel.Soap
{
    /// <summary>
    /// A wsdl:message. The constructor always adds one "parameters" part, so hasParts is true from
    /// the start.
    /// </summary>
    public class SoapMessage
    {
        private string m_Name;
        private List<SoapPart> m_Parts = new List<SoapPart>();

        public SoapMessage(string name)
        {
            this.m_Name = name;
            // The name "AddSoapIn" gives element "tns:AddSoapIn". It must equal the SoapElement
            // name built by SoapOperation, or the part points at no element.
            this.addPart(new SoapPart("parameters", "tns:" + m_Name));
        }

        /// <summary>
        /// 
        /// Get the name of the message
        /// 
        /// </summary>
        /// <returns>Returns the name</returns>

        public string getName()
        {
            return this.m_Name;
        }

        /// <summary>
        /// 
        /// Check if this message have any parts
        /// 
        /// </summary>
        /// <returns>returns true if there are any parts in this message</returns>

        public bool hasParts()
        {
            return m_Parts.Count > 0;
        }

        /// <summary>
        /// 
        /// Add a part to the message
        /// 
        /// </summary>
        /// <param name="p">The part to add</param>

        public void addPart(SoapPart p)
        {
            m_Parts.Add(p);
        }

        /// <summary>
        /// 
        /// Create the WSDL data for this message
        /// 
        /// </summary>
        /// <param name="writer">The xml writer to write the data to</param>
        
        public void getWsdl(XmlTextWriter writer)
        {
            writer.WriteStartElement("wsdl:message");
            writer.WriteAttributeString("name", m_Name);

            foreach (SoapPart p in m_Parts)
            {
                p.getWsdl(writer);
            }

            writer.WriteEndElement();
        }

    }
}
