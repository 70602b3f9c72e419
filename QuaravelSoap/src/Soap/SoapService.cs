using System;
using System.Collections.Generic;
using System.Net;
using HttpServer;
using HttpServer.HttpModules;

using Quaravel.SoapHttp;
using Quaravel.Tools;

namespace Quaravel.Soap
{
    /// <summary>
    /// Hosts SOAP service objects on an embedded HttpServer. It holds the WSDL generator, the
    /// request module and a list of user names with hashed passwords.
    /// </summary>
    public class SoapService
    {
        /// <summary>
        /// password holds the md5 value from Tools.Crypt, never the plain text.
        /// </summary>
        public class UserPassword
        {
            public string user;
            public string password;
        }

        SoapWsdl m_Wsdl;
        HttpServer.HttpServer m_Server;
        SoapModule m_HttpModule;
        SoapLogger m_Logger;
        List<UserPassword> m_Passwords = new List<UserPassword>();


        //
        // Constructor and destructor
        //

        /// <summary>
        /// 
        /// Constructor
        /// 
        /// </summary>
        /// <param name="ip">The IP-Address to bind (null for all addresses))</param>
        /// <param name="port">The port to bind (to reuse a stopped server use a new port!)</param>

        public SoapService(IPAddress ip, int port)
        {
            // Create the WSDL generator class
            m_Wsdl = new SoapWsdl();

            // Create the soap http module
            m_HttpModule = new SoapModule(m_Wsdl, this);

            // Create the HttpServer
            m_Server = new HttpServer.HttpServer();

            // Set the server name
            m_Server.ServerName = "Quaravel SOAP Interface";

            // Add the module
            m_Server.Add(m_HttpModule);

            // Start the server
            m_Server.Start(ip, port);
        }

        /// <summary>
        /// 
        /// Destructor
        /// 
        /// </summary>

        ~SoapService()
        {
            // Stops the server only if stop() has not already cleared it.
            if (null != m_Server )
            {
                m_Server.Stop();
            }
        }


        //
        // Stop the service
        //

        /// <summary>
        /// 
        /// Stops the service from interface new requests
        /// 
        /// </summary>

        public void stop()
        {
            if (null != m_Server)
            {
                m_Server.Stop();
                // Clearing the field makes a second stop() and the finalizer do nothing.
                m_Server = null;
            }
        }


        //
        // Password control functions
        //

        /// <summary>
        /// 
        /// Check if any passwords exists
        /// 
        /// </summary>
        /// <returns>returns true if any passwords exists or false otherwise</returns>

        public bool existsPassword()
        {
            return m_Passwords.Count > 0;
        }

        /// <summary>
        /// 
        /// Add a password to the soap service
        /// 
        /// </summary>
        /// <param name="user">The user to add the password to</param>
        /// <param name="password">The password to add</param>

        public void addPassword(string user, string password)
        {
            // Create a user password structure!
            UserPassword up = new UserPassword();
            up.user = user;
            // Only the md5 is stored. checkPassword hashes the candidate the same way before
            // comparing.
            up.password = Tools.Crypt.md5(password);

            // Add the password to the list of passwords
            m_Passwords.Add(up);
        }

        /// <summary>
        /// 
        /// Remove a user from the service
        /// 
        /// </summary>
        /// <param name="user">The user to remove</param>

        public void removePassword(string user)
        {
            // Iterate through the list of users to find the user
            foreach (UserPassword up in m_Passwords)
            {
                // If the username matches the user to remove then remove the user!
                if (up.user == user)
                {
                    // Removing inside the foreach works only because the method returns at once;
                    // continuing the loop after Remove would throw.
                    m_Passwords.Remove(up);
                    return;
                }
            }
        }

        /// <summary>
        /// 
        /// Clears the list of passwords
        /// 
        /// </summary>

        public void clearPasswords()
        {
            m_Passwords.Clear();
        }

        /// <summary>
        /// 
        /// Save the list of passwords to an xml file
        /// 
        /// </summary>
        /// <param name="file">The file to save to</param>

        public void savePasswords(string file)
        {
            // The file holds user names and md5 values, not plain passwords.
            XmlIO<List<UserPassword>>.save(file, m_Passwords);
        }

        /// <summary>
        /// 
        /// Load the list of passwords from an xml file
        /// 
        /// </summary>
        /// <param name="file">The file to load from</param>

        public void loadPasswords(string file)
        {
            // Replaces the whole list, dropping any entries added before loading.
            m_Passwords = XmlIO<List<UserPassword>>.load(file);
        }

        /// <summary>
        /// 
        /// Check if the password match with the user
        /// 
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="password">The password</param>
        /// <returns>Returns true if the password matched the user and false if anything failed.</returns>

        public bool checkPassword(string user, string password)
        {
            foreach (UserPassword up in m_Passwords)
            {
                // Only the first entry for the user is checked, and an unknown user yields false.
                if (up.user == user)
                {
                    if (up.password != Tools.Crypt.md5(password))
                        return false;

                    return true;
                }
            }

            return false;
        }


        //
        // Logging functions
        //

        /// <summary>
        /// 
        /// Get the SOAP logger
        /// 
        /// </summary>
        /// <returns>Returns the logger or null if there is no logger</returns>

        public SoapLogger getLogger()
        {
            return m_Logger;
        }

        /// <summary>
        /// 
        /// Set the Soap Logger
        /// 
        /// </summary>
        /// <param name="logger">The logger to set</param>

        public void setLogger(SoapLogger logger)
        {
            m_Logger = logger;
        }


        //
        // Add service related functions
        //

        /// <summary>
        /// 
        /// Add a service object instance
        /// 
        /// </summary>
        /// <param name="serviceobj">The service object</param>
        /// <param name="url">The service url (optional leave empty if not needed)</param>

        public void addServiceObject(Object serviceobj, string url)
        {
            // The object is registered with both the WSDL generator and the HTTP module, so the
            // published description and the request handling cover the same object and url.
            m_Wsdl.addServiceObject(serviceobj, url);
            m_HttpModule.AddServiceObject(serviceobj, url);
        }

    }
}
