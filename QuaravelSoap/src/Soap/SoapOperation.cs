/*
 * Turns one reflected method into a WSDL operation by deriving two messages and two schema
 * elements from its name and signature. The elements go straight into the shared SoapWsdl during
 * construction, while SoapPortType registers the two messages afterwards. Each message's
 * parameters part points at the element with the same name.
 */
using System.Reflection;
using System.Xml;

namespace Quaravel.Soap
{
    public class SoapOperation
    {
        private string m_Name;
        private SoapMessage m_MsgInput;
        private SoapMessage m_MsgOutput;

        public SoapOperation(MethodInfo mi, SoapWsdl wsdl)
        {
            this.m_Name = mi.Name;
            this.m_MsgInput = new SoapMessage(m_Name + "SoapIn");
            this.m_MsgOutput = new SoapMessage(m_Name + "SoapOut");

            // The input element lists every parameter, but the output element keeps only by-ref
            // ones: for Foo(string a, ref int b) returning bool, FooSoapIn gets a and b;
            // FooSoapOut gets b, then FooResult.
            SoapElement elemIn = new SoapElement(mi.GetParameters(), m_Name + "SoapIn", true);
            SoapElement elemOut = new SoapElement(mi.GetParameters(), m_Name + "SoapOut", false);

            // Setup the result value
            if (mi.ReturnParameter.ParameterType != typeof(void))
                elemOut.addResult(m_Name + "Result", mi.ReturnParameter.ParameterType);

            // Make sure the wsdl gets the elements
            wsdl.addElement(elemIn);
            wsdl.addElement(elemOut);
        }

        public SoapMessage getMessageInput()
        {
            return this.m_MsgInput;
        }

        public SoapMessage getMessageOutput()
        {
            return this.m_MsgOutput;
        }

        public string getName()
        {
            return this.m_Name;
        }

        public void getWsdl(XmlTextWriter writer)
        {
            writer.WriteStartElement("wsdl:operation");
            writer.WriteAttributeString("name", m_Name);

            if (m_MsgInput != null)
            {
                writer.WriteStartElement("wsdl:input");
                // Points at the message name, matching the message registered by SoapPortType.
                writer.WriteAttributeString("message", "tns:" + m_MsgInput.getName());
                writer.WriteEndElement();
            }

            if (m_MsgOutput != null)
            {
                writer.WriteStartElement("wsdl:output");
                writer.WriteAttributeString("message", "tns:" + m_MsgOutput.getName());
                writer.WriteEndElement();
            }
            
            writer.WriteEndElement();
        }
    }
}
