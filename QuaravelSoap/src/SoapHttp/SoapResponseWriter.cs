using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Quaravel.SoapHttp
{
    class SoapResponseWriter
    {
        private string m_Element;
        private string m_Namespace;
        private Dictionary<string, string> m_Params = new Dictionary<string, string>();

        public SoapResponseWriter(string element, string ns)
        {
            this.m_Element = element;
            this.m_Namespace = ns;
        }

        /// <summary>
        /// 
        /// Add a response element
        /// 
        /// </summary>
        /// <param name="element">The name of the element</param>
        /// <param name="value">The value of the element</param>

        public void AddValue(string element, string value)
        {
            m_Params.Add(element, value);
        }

        /// <summary>
        /// 
        /// Create a soap 1.0 response
        /// 
        /// </summary>
        /// <param name="output">The output stream to write to</param>

        public void WriteSoap11(Stream output)
        {
            createSoap(output, "");
        }

        /// <summary>
        /// 
        /// Create a soap 1.2 response
        /// 
        /// </summary>
        /// <param name="output">The output stream to write to</param>

        public void WriteSoap12(Stream output)
        {
            createSoap(output, "12");
        }

        /// <summary>
        /// 
        /// Create a SOAP response
        /// 
        /// </summary>
        /// <param name="output">The write destination stream</param>
        /// <param name="soapVersion">"12" for a soap 1.2 response, anything else for a soap 1.0 response</param>

        void createSoap(Stream output, string soapVersion)
        {
            // Create the output stream
            XmlTextWriter writer = new XmlTextWriter(output, Encoding.UTF8);

            switch (soapVersion)
            {
                case "12":
                    writer.WriteStartElement("soap12:Envelope");
                    writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    writer.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                    writer.WriteAttributeString("xmlns:soap12", "http://www.w3.org/2003/05/soap-envelope");
                    writer.WriteStartElement("soap12:Body");
                    break;

                default:
                    {
                        writer.WriteStartElement("soap:Envelope");
                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                        writer.WriteAttributeString("xmlns:soap", "http://schemas.xmlsoap.org/soap/envelope/");
                        writer.WriteStartElement("soap:Body");
                    }
                    break;
            }

            writer.WriteStartElement(m_Element + "SoapOut");
            writer.WriteAttributeString("xmlns", "http://tempuri.org/");

            // Go though all response writer params
            foreach (KeyValuePair<string, string> pair in m_Params)
            {
                writer.WriteElementString(pair.Key, pair.Value);
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.Flush();
        }
    }
}
