using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

namespace Quaravel.SoapHttp
{
    class SoapRequestReader
    {
        private string m_Element;
        private string m_Version;
        private Dictionary<string, string> m_RequestParams = new Dictionary<string, string>();

        public SoapRequestReader()
        {
        }

        /// <summary>
        /// 
        /// Parse soap request that is string type.
        ///
        /// </summary>
        /// <param name="body">The soap request xml stream</param>

        public void Load(string body)
        {
            // Convert the string data into a memory stream
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(body));

            // Create the XML Document Reader
            XmlTextReader reader = new XmlTextReader(ms);
            reader.XmlResolver = null;
            reader.DtdProcessing = DtdProcessing.Prohibit;

            // Set when the soap body element has been found
            bool foundSoapBody = false;

            // Read the XML Document
            while (reader.Read())
            {
                // Check the node type
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Check if the body element has been found
                    if (!foundSoapBody && reader.LocalName.ToLower() == "body" && reader.NamespaceURI != "http://www.w3.org/2003/05/soap-envelope")
                    {
                        m_Version = "1.0";
                        foundSoapBody = true;
                    }
                    else if (!foundSoapBody && reader.LocalName.ToLower() == "body")
                    {
                        m_Version = "1.2";
                        foundSoapBody = true;
                    }
                    else if (foundSoapBody)
                    {
                        // Get the element name
                        m_Element = reader.Name;

                        // Send the reader to the parse function
                        parse_soap(reader);

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// Get the version of the soap request
        /// 
        /// </summary>
        /// <returns>Returns the soap version like "1.0" or "1.2"</returns>
        
        public string SoapVersion()
        {
            return m_Version;
        }

        /// <summary>
        /// 
        /// Get the name of the element. This is also the method that should be executed.
        ///
        /// </summary> 
        /// <returns>Returns the method (element) name</returns>

        public string RootElementName()
        {
            return m_Element;
        }

        private void parse_soap(XmlTextReader reader)
        {
            String lastElement = "";

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // ELEMENT
                    case XmlNodeType.Element:
                        lastElement = reader.Name.ToLower();
                        break;

                    // TEXT DATA
                    case XmlNodeType.Text:
                        m_RequestParams[lastElement] = reader.Value;
                        break;

                    // END OF ELEMENT
                    case XmlNodeType.EndElement:
                        lastElement = "";
                        if (reader.Name == m_Element)
                        {
                            return;
                        }
                        break;

                    case XmlNodeType.Attribute:
                        break;
                }
            }
        }

        /// <summary>
        /// 
        /// Get a value from a soap request element
        /// 
        /// </summary>
        /// <param name="element">The element name</param>
        /// <returns>returns the value or an empty string value</returns>

        public string GetValue(string element)
        {
            string key = element.ToLower();

            if (m_RequestParams.ContainsKey(key))
            {
                return m_RequestParams[key];
            }

            return "";
        }
    }
}
