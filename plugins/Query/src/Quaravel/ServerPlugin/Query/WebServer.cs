/*
 * Runs one embedded HTTP server that answers queries for all registered Query plugin instances.
 * init starts the server with a single QueryModule, taking port and bind address from the config.
 * addQuery and removeQuery pass instances to that module. Removing the last instance stops the
 * server and clears started, so a later init builds a new server and module.
 */
using System;
using Quaravel.ServerPlugin.Query;
using HttpServer;
using System.Net;
using System.Collections.Generic;

namespace Quaravel.ServerPlugin.Query {
    public class WebServer {

        HttpServer.HttpServer server;
        QueryHttp.QueryModule module;

        int port = 8010;
        IPAddress ip = IPAddress.Any;
        bool started = false;

        ~WebServer() {
            if(server!=null) {
                server.Stop();
                server = null;
            }
        }

        public void addQuery(Query q) {
            this.module.AddQuery(q);
        }
        public void removeQuery(Query q) {
            if(this.module == null) return;
            this.module.RemoveQuery(q);
            if(this.module.GetQueryCount() == 0) {
                if(this.server != null) this.server.Stop();
                this.server = null;
                this.started = false;
            }
        }

        public int getPort() {
            return this.port;
        }

        public void init(Dictionary<String,String> config) {
            if(started) return;

            try {
                string str_port = config["queryport"];
                int default_port = 8010;
                // A missing key or an unparsable value leaves port at 8010, and only 2 through
                // 65534 are accepted, so "70000" is ignored.
                if (int.TryParse(str_port, out default_port)) {
                    if (default_port > 1 && default_port < 0xFFFF)
                        this.port = default_port;
                }
            }
            catch { }

            try {
                // An absent or invalid bindtoip leaves the address at IPAddress.Any.
                string str_ip = config["bindtoip"];
                this.ip = IPAddress.Parse(str_ip);
            }
            catch { }

            module = new QueryHttp.QueryModule();
            server = new HttpServer.HttpServer();
            server.Add(module);
            server.Start(this.ip,this.port);
            started = true;
        }
    }
}
