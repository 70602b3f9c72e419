/*
 * Sends virtual server registration and unregistration requests to a remote registration service
 * over plain HTTP without blocking the caller. The two Queue methods only add a QueueItem to one
 * of two static queues, each locked on itself, and a background thread started by the static
 * constructor takes items off and makes the network call. Register and Unregister build a query
 * string from the host's login data and the configuration, and HttpGet sends it as a hand-written
 * GET and returns the trimmed body. A request counts as done only when that body reads ok;
 * otherwise the failure is logged and the item is dropped, not retried.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using Quaravel.Server.Library;
using Quaravel.API;

namespace ServerCore
{
    /// <summary>
    /// Handles all of the communication with the SvNetwork
    /// </summary>
    public sealed class RegistrationQueue
    {
        /// <summary>
        /// Pairs the server, which supplies configuration, log and limits, with the host, which
        /// supplies login data, plugins and the id used in log entries.
        /// </summary>
        public class QueueItem
        {
            public SvServer Server;
            public ServerBase Host;
        }
        static Thread workerThread;
        /// <summary>
        /// Checked at the top of each loop pass, so the worker ends only after finishing the pass
        /// in progress.
        /// </summary>
        static bool stopRequested = false;
        static Queue<RegistrationQueue.QueueItem> registrations = new Queue<RegistrationQueue.QueueItem>();
        static Queue<RegistrationQueue.QueueItem> unregistrations = new Queue<RegistrationQueue.QueueItem>();
        /// <summary>
        /// The worker starts on first use of the class and runs until stopRequested is set; it is a
        /// background thread, so it does not keep the process alive.
        /// </summary>
        static RegistrationQueue()
        {
            //start background thread
            workerThread = new Thread(WorkerLoop);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        /// <summary>
        /// Registers a virtual server instance with the SvNetwork
        /// </summary>
        /// <param name="server"></param>
        /// <param name="host"></param>
        public static void QueueRegistration(SvServer server, ServerBase host)
        {
            // Returns as soon as the item is queued; the HTTP request happens later on the worker
            // thread.
            RegistrationQueue.QueueItem item = new RegistrationQueue.QueueItem();
            item.Host = host;
            item.Server = server;
            // Locks the same queue object the worker locks while dequeuing, which keeps Enqueue
            // and Dequeue from running at once.
            lock (RegistrationQueue.registrations)
                RegistrationQueue.registrations.Enqueue(item);
        }

        /// <summary>
        /// Unregisters a virtual server instance from the SvNetwork
        /// </summary>
        /// <param name="server"></param>
        /// <param name="host"></param>
        public static void QueueUnregistration(SvServer server, ServerBase host)
        {
            RegistrationQueue.QueueItem item = new RegistrationQueue.QueueItem();
            item.Host = host;
            item.Server = server;
            lock (RegistrationQueue.unregistrations)
                RegistrationQueue.unregistrations.Enqueue(item);
        }

        /// <summary>
        /// Main worker loop
        /// </summary>
        private static void WorkerLoop()
        {
            // Each pass takes at most one registration and then at most one unregistration, so the
            // two kinds alternate; both are handled outside the locks, so callers are not blocked
            // during network calls.
            while (!RegistrationQueue.stopRequested)
            {
                try
                {
                    //get object from queue
                    RegistrationQueue.QueueItem registration = null;
                    lock (RegistrationQueue.registrations)
                        if (RegistrationQueue.registrations.Count > 0)
                            registration = RegistrationQueue.registrations.Dequeue();
                    if (registration != null)
                    {
                        //do work on item
                        RegistrationQueue.Register(registration);
                    }
                    RegistrationQueue.QueueItem unregistration = null;
                    lock (RegistrationQueue.unregistrations)
                        if (RegistrationQueue.unregistrations.Count > 0)
                            unregistration = RegistrationQueue.unregistrations.Dequeue();
                    if (unregistration != null)
                    {
                        //do work on item
                        RegistrationQueue.Unregister(unregistration);
                    }
                    // Sleeps only when both queues were empty, so a backlog drains without pauses.
                    if (unregistration == null && registration == null)
                    {
                        //sleep 10 ms
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    // Register and Unregister catch their own request errors, so this mainly
                    // covers exceptions raised before their try blocks, such as reading the
                    // configuration; the item is lost and the loop keeps running.
                    SvServer.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Register a virtual server instance @ the SvNetwork
        /// WORKER THREAD
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static bool Register(RegistrationQueue.QueueItem item)
        {
            ServerBase host = item.Host;
            SvServer server = item.Server;
            ServerConfig config = server.GetConfig();
            Logger log = server.GetLog();
            try
            {
                LoginInfo info = host.GetData();
                //prepare request params
                String query = "";
                // The name is URL-encoded here and HttpGet encodes the whole query once more when
                // it builds the request line.
                query += "name=" + Tools.urlencode(info.pi);
                query += "&port=" + info.pm;
                // The flag is inverted: anon is 0 when info.po is true and 1 when it is false.
                query += "&anon=" + (info.po ? "0" : "1");
                // Sends only whether a password is set, 1 for a non-empty info.pk, never the
                // password itself.
                query += "&password=" + (info.pk.Length > 0 ? "1" : "0");
                query += "&slots=" + info.ph;
                query += "&users=" + host.GetServerType();
                query += "&list=" + (info.pr ? "1" : "0");
                query += "&version=0.9.5." + 2918;
                query += "&serverid=" + info.pg;
                query += "&platform=" + (Environment.OSVersion.Platform == PlatformID.Unix ? "unix" : "windows");
                query += "&token=" + server.GetLimits().GetTokenData();
                IPAddress address;
                // The IP is added only when config.iw parses as an IP address; a host name or
                // empty value leaves the parameter out.
                if (IPAddress.TryParse(config.iw, out address))
                    query += "&ip=" + address.ToString();
                //plugins anyone?
                List<Plugin> plugins = host.GetPlugins();
                foreach (Plugin plugin in plugins)
                {
                    try
                    {
                        // Only server-side plugins are asked; their text is trimmed and appended
                        // after an ampersand as given, and null or blank text adds nothing.
                        if (plugin.getPluginType() == Types.PluginType.SERVERSIDE_PLUGIN)
                        {
                            String networkInfo = (plugin as ServerPlugin).getSvNetworkInfo();
                            if (networkInfo != null)
                            {
                                networkInfo = networkInfo.Trim();
                                if (networkInfo.Length > 0)
                                {
                                    query += "&" + networkInfo;
                                }
                            }
                        }
                    }
                    catch (Exception pluginError)
                    {
                        // A failing plugin is logged and skipped, so one plugin cannot stop the
                        // registration.
                        SvServer.LogException(pluginError);
                    }
                }
                //send
                String response = RegistrationQueue.HttpGet(config, RegistrationConstants.RegisterPath, query).Trim().ToLower();
                if (response != "ok")
                    throw new Exception("Invalid response: " + response);
                return true;
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                log.LogException(host.GetId(), "Registration @ svnetwork failed: " + ex.Message);
            }
            // WorkerLoop ignores this result, so a failed registration is not queued again.
            return false;
        }

        /// <summary>
        /// Unregister a virtual server instance from the SvNetwork
        /// WORKER THREAD
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static bool Unregister(RegistrationQueue.QueueItem item)
        {
            SvServer server = item.Server;
            ServerBase host = item.Host;
            ServerConfig config = server.GetConfig();
            Logger log = server.GetLog();
            try
            {
                LoginInfo info = host.GetData();
                //prepare request params
                String query = "port=" + info.pm;
                IPAddress address;
                if (IPAddress.TryParse(config.iw, out address))
                    query += "&ip=" + address.ToString();
                //send
                String response = RegistrationQueue.HttpGet(config, RegistrationConstants.UnregisterPath, query).Trim().ToLower();
                if (response != "ok")
                    throw new Exception("Invalid response: " + response);
                return true;
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                log.LogException(host.GetId(), "Un-Registration @ svnetwork failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Do a sync HTTP request
        /// </summary>
        /// <param name="path"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static String HttpGet(ServerConfig config, string path, string args)
        {
            // A value with a port after a colon uses that port, and a value without a colon uses
            // 80; a non-numeric port makes int.Parse throw, which the calling method logs as a
            // failure.
            string[] address = config.SvNetworkHost.Split(':');
            string host = address[0];
            int port = address.Length > 1 ? int.Parse(address[1]) : 80;
            // Connection: close asks the server to end the connection after one reply.
            string request = "GET " + path + Tools.urlencode(args) + " HTTP/1.1\r\n";
            request += "Host: " + host + "\r\n";
            request += "User-Agent: SVServer\r\n";
            request += "Connection: close\r\n";
            request += "\r\n";
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);

            TcpClient client = new TcpClient();
            client.Connect(host, port);
            NetworkStream stream = client.GetStream();
            stream.Write(requestBytes, 0, requestBytes.Length);
            stream.Flush();

            byte[] buffer = new Byte[1024];
            // Only what this single Read returns is examined, at most 1024 bytes; the unused rest
            // of the buffer stays zero.
            stream.Read(buffer, 0, 1024);
            client.Close();

            String response = System.Text.Encoding.ASCII.GetString(buffer);
            // When no blank line separates headers from body, IndexOf gives -1 and the body is
            // taken from index 3.
            int bodyStart = response.IndexOf("\r\n\r\n") + 4;
            String body = response.Substring(bodyStart);
            // Removes the trailing zero bytes left in the buffer along with whitespace, so a body
            // of ok followed by padding compares equal to ok.
            response = body.TrimEnd('\t', '\0', '\n', '\r', ' ');
            return response;
        }
    }
}
