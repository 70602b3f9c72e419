/*
 * Starts a SoapService on a free loopback port with a Greeter object, downloads the WSDL it serves
 * at the root and checks its SOAP 1.1 and 1.2 bindings. It then posts a SOAP 1.1 envelope and a
 * SOAP 1.2 envelope to the same url and reads the greet results from the replies. The service is
 * stopped in a finally block, so a failed assertion still releases the port.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Quaravel.Soap;
using Xunit;

namespace Quaravel.Tests
{
    public class SoapTests
    {
        /// <summary>
        /// greet repeats "hi &lt;name&gt;;" times times, so ("bob", 2) yields "hi bob;hi bob;" and
        /// a count of 0 yields an empty string.
        /// </summary>
        public class Greeter
        {
            [SoapMethod]
            public string greet(string name, int times) { return string.Concat(Enumerable.Repeat("hi " + name + ";", times)); }
        }

        [Fact]
        public void ServiceGivesWsdlWithBothBindingsAndRunsACall()
        {
            // Binding to port 0 makes the OS pick a free port, and the listener is stopped at once
            // so the service can bind that number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";

            SoapService service = new SoapService(IPAddress.Loopback, port);
            try
            {
                service.addServiceObject(new Greeter(), "/");
                using (WebClient web = new WebClient())
                {
                    XmlDocument wsdl = new XmlDocument();
                    wsdl.LoadXml(web.DownloadString(url));
                    XmlNamespaceManager ns = new XmlNamespaceManager(wsdl.NameTable);
                    ns.AddNamespace("wsdl", "http://schemas.xmlsoap.org/wsdl/");
                    ns.AddNamespace("soap", "http://schemas.xmlsoap.org/wsdl/soap/");
                    ns.AddNamespace("soap12", "http://schemas.xmlsoap.org/wsdl/soap12/");
                    // The WSDL must list exactly two service ports, with the SOAP 1.1 binding
                    // first and the 1.2 binding second.
                    Assert.Equal(new[] { "tns:Greeter", "tns:Greeter12" },
                        wsdl.SelectNodes("//wsdl:service/wsdl:port/@binding", ns).Cast<XmlNode>().Select(a => a.Value));
                    Assert.Equal(url, wsdl.SelectSingleNode("//wsdl:service/wsdl:port/soap12:address/@location", ns).Value);
                    // The soapAction of the 1.1 binding is the namespace plus the method name,
                    // which is the value the calls below send in the SOAPAction header.
                    Assert.Equal("http://tempuri.org/greet", wsdl.SelectSingleNode(
                        "//wsdl:binding[@name='Greeter' and @type='tns:Greeter']/wsdl:operation[@name='greet']/soap:operation/@soapAction", ns).Value);
                    Assert.Equal("literal", wsdl.SelectSingleNode(
                        "//wsdl:binding[@name='Greeter12']/wsdl:operation[@name='greet']/wsdl:input/soap12:body/@use", ns).Value);

                    // a service under another url does not answer calls to this one
                    service.addServiceObject(new Greeter(), "/other/");
                    web.Headers["SOAPAction"] = "\"http://tempuri.org/greet\"";
                    web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                    XmlDocument resp = new XmlDocument();
                    // The arguments travel as children of greetSoapIn in the tempuri namespace,
                    // and the reply must wrap the return value as greetResult inside greetSoapOut.
                    resp.LoadXml(web.UploadString(url, "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                        + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                        + "<greetSoapIn xmlns=\"http://tempuri.org/\"><name>bob</name><times>2</times></greetSoapIn>"
                        + "</soap:Body></soap:Envelope>"));
                    ns.AddNamespace("tns", "http://tempuri.org/");
                    Assert.Equal(new[] { "hi bob;hi bob;" },
                        resp.SelectNodes("//tns:greetSoapOut/tns:greetResult", ns).Cast<XmlNode>().Select(n => n.InnerText));

                    // a SOAP 1.2 envelope under another prefix is read and answered as 1.2
                    web.Headers["SOAPAction"] = "\"http://tempuri.org/greet\"";
                    resp.LoadXml(web.UploadString(url, "<env:Envelope xmlns:env=\"http://www.w3.org/2003/05/soap-envelope\"><env:Body>"
                        + "<greetSoapIn xmlns=\"http://tempuri.org/\"><name>ann</name><times>1</times></greetSoapIn></env:Body></env:Envelope>"));
                    // The reply's root must use the SOAP 1.2 envelope namespace of the request.
                    Assert.Equal("http://www.w3.org/2003/05/soap-envelope", resp.DocumentElement.NamespaceURI);
                    Assert.Equal("hi ann;", resp.SelectSingleNode("//tns:greetResult", ns).InnerText);
                }
            }
            finally
            {
                service.stop();
            }
        }
    }
}
