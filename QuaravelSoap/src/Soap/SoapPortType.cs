/*
 * Builds a WSDL portType from a service class by reflecting over its public methods and keeping
 * only those marked with SoapMethod. Each kept method becomes a SoapOperation, which registers its
 * schema elements in the shared SoapWsdl; its input and output messages are then registered here.
 * The operations are kept in discovery order and written out under the class name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Quaravel.Soap
{
    public class SoapPortType
    {
        private string m_Name;
        private List<SoapOperation> m_Operations = new List<SoapOperation>();

        public SoapPortType(Type t, SoapWsdl wsdl)
        {
            this.m_Name = t.Name;
            MethodInfo[] mis = t.GetMethods();

            foreach (MethodInfo mi in mis)
            {
                if (mi.IsPublic)
                {
                    // go though the soap methods of the class and add them
                    bool foundMethod = false;

                    // Find methods that are SOAP methods
                    object[] attributes = mi.GetCustomAttributes(false);

                    foreach (Attribute attr in attributes)
                    {
                        if (attr.GetType() == typeof(SoapMethod))
                        {
                            foundMethod = true;
                            break;
                        }
                    }

                    // Create the operation and add messages if a operation was found
                    if (foundMethod)
                    {
                        // The constructor adds the elements first; the input message is then added
                        // before the output message.
                        SoapOperation oper = new SoapOperation(mi, wsdl);
                        wsdl.addMessage(oper.getMessageInput());
                        wsdl.addMessage(oper.getMessageOutput());

                        // Add the operation
                        m_Operations.Add(oper);
                    }
                }
            }
        }

        public string getName()
        {
            return m_Name;
        }

        /// <summary>
        /// Returns the live list, so callers see and share any changes.
        /// </summary>
        public List<SoapOperation> getOperations()
        {
            return m_Operations;
        }

        public void getWsdl(XmlTextWriter writer)
        {
            writer.WriteStartElement("wsdl:portType");
            writer.WriteAttributeString("name", m_Name);

            foreach (SoapOperation so in m_Operations)
            {
                so.getWsdl(writer);
            }

            writer.WriteEndElement();
        }
    }
}
