using System;
using System.Collections.Generic;
using System.Xml;

namespace Quaravel.Soap
{
    public class SoapWsdl
    {
        private List<SoapElement> m_Elements = new List<SoapElement>();
        private List<SoapMessage> m_Messages = new List<SoapMessage>();
        private List<SoapPortType> m_Ports = new List<SoapPortType>();
        private List<SoapBinding> m_Bindings = new List<SoapBinding>();
        private String m_Name;
        private String m_Url;

        /// <summary>
        /// 
        /// Add a service based on a object
        /// 
        /// </summary>
        /// <param name="serviceobj">The soap service object</param>

        public void addServiceObject(Object serviceobj, string url)
        {
            Type t = serviceobj.GetType();

            if (!t.IsClass)
                throw new Exception("service object must be a class");

            // Set the name
            this.m_Name = t.Name;
            this.m_Url = url;

            // create the port type for the service
            SoapPortType sPortType = new SoapPortType(t, this);
            this.m_Ports.Add(sPortType);

            // Create the bindings
            m_Bindings.Add(new SoapBinding(sPortType, url));
        }

        /// <summary>
        /// 
        /// Add an element to the wsdl
        /// 
        /// </summary>
        /// <param name="e">The element to add</param>

        public void addElement(SoapElement e)
        {
            if (e == null)
                return;

            this.m_Elements.Add(e);
        }

        /// <summary>
        /// 
        /// Add a message to the wsdl
        /// 
        /// </summary>
        /// <param name="m">The message to insert</param>

        public void addMessage(SoapMessage m)
        {
            if (m == null)
                return;

            this.m_Messages.Add(m);
        }

        /// <summary>
        /// 
        /// Returns the wsdl xml data
        /// 
        /// </summary>
        /// <param name="writer">An xml writer to write the data to</param>
        /// <param name="requestUri">The address the WSDL was asked for</param>
        
        public void getWsdl(XmlTextWriter writer, Uri requestUri)
        {
            // First create the WSDL
            writer.WriteStartElement("wsdl:definitions");
            writer.WriteAttributeString("xmlns:soap", "http://schemas.xmlsoap.org/wsdl/soap/");
            writer.WriteAttributeString("xmlns:tm", "http://microsoft.com/wsdl/mime/textMatching/");
            writer.WriteAttributeString("xmlns:soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
            writer.WriteAttributeString("xmlns:mime", "http://schemas.xmlsoap.org/wsdl/mime/");
            writer.WriteAttributeString("xmlns:tns", "http://tempuri.org/");
            writer.WriteAttributeString("xmlns:s", "http://www.w3.org/2001/XMLSchema");
            writer.WriteAttributeString("xmlns:soap12", "http://schemas.xmlsoap.org/wsdl/soap12/");
            writer.WriteAttributeString("xmlns:http", "http://schemas.xmlsoap.org/wsdl/http/");
            writer.WriteAttributeString("targetNamespace", "http://tempuri.org/");
            writer.WriteAttributeString("xmlns:wsdl", "http://schemas.xmlsoap.org/wsdl/");

            // Create the types
            writer.WriteStartElement("wsdl:types");
            writer.WriteStartElement("s:schema");
            writer.WriteAttributeString("elementFormDefault", "qualified");
            writer.WriteAttributeString("targetNamespace", "http://tempuri.org/");

            // Go though each element in the messages and create it
            foreach(SoapElement e in m_Elements)
            {
                e.getWsdl(writer);
            }

            // Close the types
            writer.WriteEndElement();
            writer.WriteEndElement();
            
            // Go though all messages and print them
            foreach (SoapMessage msg in m_Messages)
            {
                msg.getWsdl(writer);
            }

            // Go though all port types and print them
            foreach (SoapPortType p in m_Ports)
            {
                p.getWsdl(writer);
            }

            // Go though all bindings and print them
            foreach (SoapBinding b in m_Bindings)
            {
                b.getWsdl(writer);
                b.getWsdl12(writer);
            }

            // default port and binding
            writer.WriteStartElement("wsdl:service");
            writer.WriteAttributeString("name", this.m_Name);

            writer.WriteStartElement("wsdl:port");
            writer.WriteAttributeString("name", this.m_Name + "Soap");
            writer.WriteAttributeString("binding", "tns:" + this.m_Name);

            writer.WriteStartElement("soap:address");
            writer.WriteAttributeString("location", new Uri(requestUri, this.m_Url).ToString());
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteStartElement("wsdl:port");
            writer.WriteAttributeString("name", this.m_Name + "Soap12");
            writer.WriteAttributeString("binding", "tns:" + this.m_Name + "12");

            writer.WriteStartElement("soap12:address");
            writer.WriteAttributeString("location", new Uri(requestUri, this.m_Url).ToString());
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
