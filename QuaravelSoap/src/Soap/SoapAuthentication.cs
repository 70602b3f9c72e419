using System;
using System.Collections.Generic;
using System.Text;

namespace Quaravel.Soap
{
    public class SoapAuthentication
    {
        /// <summary>
        /// Respond with unauthorized
        /// </summary>
        /// <param name="response">The response to respond to</param>
        public static void respondUnauthorized(HttpServer.IHttpResponse response)
        {
            response.AddHeader("WWW-Authenticate", "Basic realm=\"Quaravel SOAP Interface\"");
            response.Status = System.Net.HttpStatusCode.Unauthorized;
            response.Send();
        }

        /// <summary>
        /// 
        /// Authenticate a request
        /// 
        /// </summary>
        /// <param name="request">The request to authenticate</param>
        /// <param name="response">The response to respond to if the authentication fails</param>
        /// <returns>returns true if the authentication was woring or false otherwise</returns>

        public static bool authenticate(SoapService service, HttpServer.IHttpRequest request, HttpServer.IHttpResponse response)
        {
            // get the authenticate string
            string authstring = request.Headers["Authorization"];

            // If no authstring exists it should be set!
            if (authstring == null)
            {
                respondUnauthorized(response);
                return false;
            }

            // Find out if the user uses Basic authentication
            if (authstring.StartsWith("Basic "))
            {
                string username = "";
                string password = "";

                // find the authentication string in the auth string
                try
                {
                    // Remove the first 6 chars (string Basic ).
                    authstring = authstring.Remove(0, 6);

                    // Decode the authentication string
                    authstring = Encoding.UTF8.GetString(System.Convert.FromBase64String(authstring));

                    // Split the authentication string into username and password
                    string[] tempstring = authstring.Split(new char[] { ':' }, 2);
                    username = tempstring[0];
                    password = tempstring[1];
                }
                catch
                {
                }

                // check if the user exists in the user database and if the
                // password match!
                if (!service.checkPassword(username, password))
                {
                    // The user didnt exist or the password didnt match!
                    respondUnauthorized(response);

                    // return in failure
                    return false;
                }
            }
            else
            {
                // Only Basic authentication is supported
                respondUnauthorized(response);
                return false;
            }

            return true;
        }
    }
}
