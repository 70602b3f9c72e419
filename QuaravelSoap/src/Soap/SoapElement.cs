using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Quaravel.Soap
{
    /// <summary>
    /// Schema element for one operation's input or output wrapper: a named complex type with one
    /// child per parameter, plus the result on the output side.
    /// </summary>
    public class SoapElement
    {
        /// <summary>
        /// One child of the wrapper. m_Type holds the XML Schema type name with the "s:" prefix.
        /// </summary>
        public class Element
        {
            public string m_Name;
            public string m_Type;
            public bool m_Out = false;
            public bool m_In = true;
        }

        private string m_Name;
        private List<Element> m_Elements = new List<Element>();

        /// <summary>
        /// Create a new element
        /// </summary>
        /// <param name="pinfo">Parameter information from the method</param>
        /// <param name="name">The name of the element</param>
        public SoapElement(ParameterInfo[] pinfo, string name, bool input)
        {
            // save the name
            this.m_Name = name;

            // Go though all parameters and add the paramenter to the element
            foreach (ParameterInfo pi in pinfo)
            {
                // add the parameter to the element
                this.addElement(pi, input);
            }
        }

        /// <summary>
        /// Appends the return value as an output-only child. SoapOperation names it
        /// "&lt;method&gt;Result" and adds it after all parameters.
        /// </summary>
        public void addResult(string name, Type type)
        {
            Element elem = new Element();
            elem.m_Name = name;
            elem.m_Out = true;

            // Only String, Int32 and Boolean are mapped. Any other type name is written as
            // s:unknown.
            if (type.Name == "String")
            {
                elem.m_Type = "s:string";
            }
            else if (type.Name == "Int32")
            {
                elem.m_Type = "s:int";
            }
            else if (type.Name == "Boolean")
            {
                elem.m_Type = "s:boolean";
            }
            else
            {
                elem.m_Type = "s:unknown";
            }

            // add to the elements
            m_Elements.Add(elem);
        }

        /// <summary>
        /// Add an element manually
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <param name="type">The type of the element</param>
        public void addElement(string name, Type type, bool input)
        {
            // By-reference parameters have a type name ending in "&", e.g. "Int32&". On the output
            // side only these are kept, because plain parameters never come back. The input side
            // keeps every parameter.
            if (!type.Name.EndsWith("&") && !input)
            {
                // Dont mess about with results!
                return;
            }

            Element elem = new Element();
            elem.m_Name = name;
            
            if (type.Name == "String")
            {
                elem.m_Type = "s:string";
            }
            else if (type.Name == "Int32")
            {
                elem.m_Type = "s:int";
            }
            else if (type.Name == "Boolean")
            {
                elem.m_Type = "s:boolean";
            }
            else if (type.Name == "String&")
            {
                elem.m_Type = "s:string";
                elem.m_Out = true;
            }
            else if (type.Name == "Int32&")
            {
                elem.m_Type = "s:int";
                elem.m_Out = true;
            }
            else if (type.Name == "Boolean&")
            {
                elem.m_Type = "s:boolean";
                elem.m_Out = true;
            }
            else if (type.Name == "Void")
            {
                elem.m_Type = "";
                elem.m_In = false;
                elem.m_Out = false;
            }
            else
            {
                elem.m_Type = "s:unknown";
            }

            // add to the elements
            m_Elements.Add(elem);
        }

        /// <summary>
        /// Add an element with a parameterinfo object instead
        /// </summary>
        /// <param name="pi">The parameterinfo objet</param>
        public void addElement(ParameterInfo pi, bool input)
        {
            this.addElement(pi.Name, pi.ParameterType, input);
        }

        /// <summary>
        /// create wsdl data
        /// </summary>
        /// <param name="writer">The writer used to write wsdl data</param>
        public void getWsdl(XmlTextWriter writer)
        {
            writer.WriteStartElement("s:element");
            writer.WriteAttributeString("name", m_Name);

            writer.WriteStartElement("s:complexType");

            // With no children, an empty complexType is written and no sequence.
            if (this.m_Elements.Count > 0)
            {
                writer.WriteStartElement("s:sequence");
                foreach(Element elem in this.m_Elements)
                {
                    writer.WriteStartElement("s:element");
                    // Only strings may be omitted (minOccurs 0), since a string can be null while
                    // int and bool cannot.
                    writer.WriteAttributeString("minOccurs", elem.m_Type == "s:string" ? "0" : "1");
                    writer.WriteAttributeString("maxOccurs", "1");
                    writer.WriteAttributeString("name", elem.m_Name);
                    writer.WriteAttributeString("type", elem.m_Type);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

    }
}
