using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using HttpServer;
using HttpServer.HttpModules;
using HttpServer.Sessions;

using Quaravel.Soap;
using Quaravel.Tools;

namespace Quaravel.SoapHttp
{
    class SoapModule : HttpModule
    {
        SoapWsdl m_Wsdl;
        SoapService m_Service;
        Dictionary<string, object> m_Dic = new Dictionary<string, object>();

        public SoapModule(SoapWsdl wsdl, SoapService service)
        {
            this.m_Wsdl = wsdl;
            this.m_Service = service;
        }

        public void AddServiceObject(object obj, string url)
        {
            m_Dic.Add(url + obj.GetType().Name, obj);
        }

        /// <summary>
        /// Log the soap event
        /// </summary>
        /// <param name="request"></param>
        private void logSoap(IHttpRequest request)
        {
            string logString = "";

            logString += "SOAP: " + request.Uri + " - ";
            logString += request.Headers["SOAPAction"] + " - ";

            if (m_Service.getLogger() != null)
            {
                m_Service.getLogger().logSoapEvent(logString);
            }
        }

        public override bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            try
            {
                // Write the log
                logSoap(request);

                // Get the soap action
                string soapaction = request.Headers["SOAPAction"];

                // If authentication should be used check for it
                if (m_Service.existsPassword() && !SoapAuthentication.authenticate(m_Service, request, response))
                {
                    // This request shouldnt be served. The user isnt authenticated
                    return true;
                }

                if (soapaction == null)
                {
                    // Soap Action wasnt send. Dispatch the wsdl request

                    response.ContentType = "text/xml";
                    XmlTextWriter writer = new XmlTextWriter(response.Body, Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                    writer.Namespaces = false;

                    m_Wsdl.getWsdl(writer, request.Uri);
                    writer.Flush();
                }
                else
                {
                    // From here the request must be a Soap request

                    // get the body from the form!
                    string body = request.Form["__xml__"].Value;

                    // Get the method name from the soap action
                    soapaction = soapaction.TrimEnd('"').TrimStart('"');
                    soapaction = soapaction.Substring(soapaction.LastIndexOf('/') + 1);

                    // Parse body as XML!
                    SoapRequestReader sreq = new SoapRequestReader();
                    sreq.Load(body);

                    // Go though the services registered under the requested url (or under none) to find any servies that are using the method that was requested
                    foreach (KeyValuePair<string, object> pair in m_Dic)
                    {
                        string url = pair.Key.Substring(0, pair.Key.Length - pair.Value.GetType().Name.Length);
                        // check for service that uses the method and run the service!
                        if (url.Length == 0 || url == request.UriPath)
                            InvokeByName(sreq, response, pair.Value, soapaction);
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    if (m_Service.getLogger() != null)
                    {
                        m_Service.getLogger().logSoapEvent("SOAP Exception: " + e.Message);
                    }
                }
                catch
                {
                }
            }

            response.Send();

            return true;
        }

        /// <summary>
        /// 
        /// Run a specific SOAP service object
        /// 
        /// </summary>
        /// <param name="sreq">The soap request</param>
        /// <param name="response">The http response</param>
        /// <param name="obj">The service object</param>
        /// <param name="method">The method to run</param>

        public void InvokeByName(SoapRequestReader sreq, IHttpResponse response, object obj, string method)
        {
            // Get the type
            Type t = obj.GetType();

            // Get all public methods
            MethodInfo[] mis = t.GetMethods();

            // Go though all methods until the correct method is found
            foreach (MethodInfo mi in mis)
            {
                if (mi.Name == method)
                {
                    // Run the method
                    InvokeMethod(sreq, response, obj, mi);
                    break;
                }
            }
        }

        /// <summary>
        /// 
        /// Run the method itself
        /// 
        /// </summary>
        /// <param name="sreq">The soap request</param>
        /// <param name="response">The http response</param>
        /// <param name="obj">The service object</param>
        /// <param name="mi">The method info object of the method</param>

        public void InvokeMethod(SoapRequestReader sreq, IHttpResponse response, object obj, MethodInfo mi)
        {
            // Get the parameter info
            ParameterInfo[] pinfo = mi.GetParameters();

            // get the return parameter info
            ParameterInfo retinfo = mi.ReturnParameter;

            // Get how many parameters there has to be
            int paramcount = pinfo.Length;

            // Generate a parameter object used to call the method with
            object[] parameters = new object[paramcount];

            // Setup the parameters
            int i = 0;

            foreach (ParameterInfo pi in pinfo)
            {
                // Get the parameter type name
                String type = pi.ParameterType.Name;

                if (type == "String")
                {
                    // String type
                    parameters[i] = sreq.GetValue(pi.Name);
                }
                else if (type == "Int32")
                {
                    // Integer type
                    parameters[i] = ParseInt(sreq.GetValue(pi.Name));
                }
                else if (type == "Boolean")
                {
                    // Boolean type
                    parameters[i] = ParseBool(sreq.GetValue(pi.Name));
                }
                else if (type == "String&")
                {
                    // String type
                    parameters[i] = sreq.GetValue(pi.Name);
                }
                else if (type == "Int32&")
                {
                    // Integer type
                    parameters[i] = ParseInt(sreq.GetValue(pi.Name));
                }
                else if (type == "Boolean&")
                {
                    // Boolean type
                    parameters[i] = ParseBool(sreq.GetValue(pi.Name));
                }

                // iterate i
                i++;
            }

            // Invoke the service method
            object ret = mi.Invoke(obj, parameters);

            // Create the elements
            SoapResponseWriter sresp = new SoapResponseWriter(mi.Name, "");
            string resultname = mi.Name + "Result";

            // add the return value
            switch (retinfo.ParameterType.Name)
            {
                case "String":
                    sresp.AddValue(resultname, (string)ret);
                    break;
                case "Boolean":
                    sresp.AddValue(resultname, ((bool)ret).ToString());
                    break;
                case "Int32":
                    sresp.AddValue(resultname, ((int)ret).ToString());
                    break;
            }

            // Modify the request parameters with the response
            i = 0;

            foreach (ParameterInfo pi in pinfo)
            {
                // Get the parameter type name
                String type = pi.ParameterType.Name;

                switch (type)
                {
                    case "String&":
                        sresp.AddValue(pi.Name, (string)parameters[i]);
                        break;

                    case "Int32&":
                        sresp.AddValue(pi.Name, ((int)parameters[i]).ToString());
                        break;

                    case "Boolean&":
                        sresp.AddValue(pi.Name, ((bool)parameters[i]).ToString());
                        break;
                }

                // iterate i
                i++;
            }

            // Insert the response file into the request
            response.ContentType = "text/xml";
            if (sreq.SoapVersion() == "1.0")
                sresp.WriteSoap11(response.Body);
            else
                sresp.WriteSoap12(response.Body);
        }

        /// <summary>
        /// 
        /// Convert a string to an integer
        ///
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>returns an integer value or 0 if the value is invalid</returns>

        public int ParseInt(string val)
        {
            int ret = 0;

            // just return 0 if the value wasnt valid!
            if (!Int32.TryParse(val, out ret))
                return 0;

            return ret;
        }

        /// <summary>
        /// 
        /// Convert a string to a boolean
        ///
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>returns a boolean value or false if the value is invalid</returns>

        public bool ParseBool(string val)
        {
            if (val.ToLower() == "true")
            {
                return true;
            }

            if (val.ToLower() == "false")
            {
                return false;
            }

            return !(ParseInt(val) == 0);
        }
    }
}
