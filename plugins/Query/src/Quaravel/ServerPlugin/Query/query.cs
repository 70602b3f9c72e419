/*
 * Declares the server-side plugin that exposes one server's data through the shared query web
 * server. Every instance uses the static WebServer: the constructor starts it if needed and
 * registers itself, and shutdown unregisters it, with both locking on that object. The HTTP module
 * later reads getServerID and getServerQuery to find the instances that belong to a requested
 * server id.
 */
using System;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;
namespace Quaravel.ServerPlugin.Query {
    public class Query : Quaravel.API.ServerPlugin, Quaravel.API.Plugin {
        //Internal constants
        const string SV_QUERY_ID = "sv_query";
        const string SV_QUERY_NAME = "Quaravel Query Plugin";
        const string SV_QUERY_DESCRIPTION = "This plugin allows external queries of channels and users.";
        const int SV_QUERY_MAJOR = 1;
        const int SV_QUERY_MINOR = 0;
        const bool SV_QUERY_IS_ASYNC = false;
        const bool SV_QUERY_RUNS_IN_PASSIVE_MODE = true;

        /// <summary>
        /// Static, so all Query instances across servers share one HTTP listener and one port.
        /// </summary>
        private static WebServer server = new WebServer();
        private ServerQuery sq;
        private int server_id;

        public Query() { }

        public Query(int server_id, ServerQuery sq, Dictionary<String,String> config) {
            this.server_id = server_id;
            this.sq = sq;
            lock(server) {
                try {
                    // init does nothing once the server is running, so only the first instance's
                    // config sets the port and address. If init throws, the error is logged and
                    // addQuery is skipped, so this instance is not registered.
                    server.init(config);
                    server.addQuery(this);
                }
                catch (Exception e) {
                    sq.logEx(e.Message);
                }
            }
        }

        public Quaravel.API.ServerPlugin init(int server_id, ServerQuery sq, Dictionary<String, String> config) {
            // Returns a fresh instance for each server id rather than configuring the object this
            // is called on.
            return new Query(server_id,sq,config);
        }
        public void shutdown() {
            lock(server) {
                server.removeQuery(this);
            }
        }
        public bool acceptsClients() {
            return false;
        }
        public bool runsInPassiveMode() {
            return true;
        }
        public List<Permission> getPermissionList() {
            return new List<Permission>();
        }
        public List<DbTable> getDatabaseTables() {
            return new List<DbTable>();
        }
        public String getSvNetworkInfo() {
            lock(server) {
                // Reports the port actually in use, for example "queryport=8010" under the
                // defaults.
                return "queryport=" + server.getPort().ToString();
            }
        }
        public String getID() {
            return SV_QUERY_ID;
        }
        public String getName() {
            return SV_QUERY_NAME;
        }
        public String getDescription() {
            return SV_QUERY_DESCRIPTION;
        }
        public int getVersionMajor() {
            return SV_QUERY_MAJOR;
        }
        public int getVersionMinor() {
            return SV_QUERY_MINOR;
        }
        public PluginType getPluginType() {
            return PluginType.SERVERSIDE_PLUGIN;
        }
        /// <summary>
        /// Channel and user events are ignored, because query output is built on demand from
        /// ServerQuery.
        /// </summary>
        public void serverDeleted(int server_id) { }
        public void userDeleted(int user_id) { }
        public void channelAdd(Channel c) { }
        public void channelRemove(Channel c) { }
        public void channelUpdate(Channel c) { }
        public void userAdd(Client c) { }
        public void userRemove(Client c) { }
        public void userUpdate(Client c) { }
        public void incomingData(String data, Client c) { }

        public int getServerID() {
            return server_id;
        }

        public ServerQuery getServerQuery() {
            return sq;
        }

    }
}
