/*
 * Connects each hosted voice server to one UDP query listener shared by every instance. The
 * constructor records the server's port and ServerQuery, starts the shared listener (ignored if it
 * is already running) and registers itself; shutdown unregisters it, and the last unregistration
 * closes the socket. The other plugin callbacks return fixed values or do nothing.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;
using HlswEngine;

namespace Quaravel.ServerPlugin.Hlsw {
    public class Hlsw : Quaravel.API.ServerPlugin {

        private const string PLUGINID = "sv_hlsw";
        private const string PLUGINNAME = "Quaravel HLSW Plugin";
        private const string PLUGINDESCRIPTION = "This plugin allows external queries using HLSW.";
        private const int VERSIONMAJOR = 1;
        private const int VERSIONMINOR = 0;
        private const bool RUNS_AS_ROOT = false;
        private const bool RUNS_IN_PASSIVEMODE = true;

        private ServerQuery sq;
        private int chl_port;
        /// <summary>
        /// Static, so all instances share one listener and one socket; locking on it keeps one
        /// instance's Start and AddClient from interleaving with another's RemoveClient.
        /// </summary>
        private static UdpQueryServer hlswThread = new UdpQueryServer();

        /// <summary>
        /// Leaves sq null and registers nothing; init builds the registered instance.
        /// </summary>
        public Hlsw() { }
        public Hlsw(int server_id, ServerQuery sq, Dictionary<string, string> config) {
            // The port recorded here is the key a "quaravel-request-server" query uses to pick
            // this instance.
            this.chl_port = sq.getServerInfo().port;
            this.sq = sq;

            lock (hlswThread) {
                try {
                    // Only the first instance's config takes effect, since Start returns at once
                    // while the listener runs.
                    hlswThread.Start(config);
                    hlswThread.AddClient(this);
                } catch (Exception e) {
                    sq.logEx(e.Message);
                }
            }

        }

        public Quaravel.API.ServerPlugin init(int server_id, ServerQuery sq, Dictionary<string, string> config) {
            return new Hlsw(server_id, sq, config);
        }

        public void shutdown() {
            lock (hlswThread) {
                hlswThread.RemoveClient(this);
            }
        }

        public bool acceptsClients() {
            // Always false, via the RUNS_AS_ROOT constant.
            return RUNS_AS_ROOT;
        }

        public bool runsInPassiveMode() {
            return RUNS_IN_PASSIVEMODE;
        }

        public List<Permission> getPermissionList() {

            return new List<Permission>();
        }

        public List<DbTable> getDatabaseTables() {

            return new List<DbTable>();
        }

        public string getSvNetworkInfo() {
            lock (hlswThread) {
                // Reports the configured query port, or 0 if no valid "port" was ever read.
                return "queryport=" + hlswThread.GetPort();
            }
        }

        public string getID() {
            return PLUGINID;
        }

        public string getName() {
            return PLUGINNAME;
        }

        public string getDescription() {
            return PLUGINDESCRIPTION;
        }

        public int getVersionMajor() {
            return VERSIONMAJOR;
        }

        public int getVersionMinor() {
            return VERSIONMINOR;
        }

        public PluginType getPluginType() {
            return PluginType.SERVERSIDE_PLUGIN;
        }

        public void serverDeleted(int server_id) { }

        public void userDeleted(int user_id) { }

        public void channelAdd(Channel c) { }

        public void channelRemove(Channel c) { }

        public void channelUpdate(Channel c) { }

        public void userAdd(Client c) { }

        public void userRemove(Client c) { }

        public void userUpdate(Client c) { }

        public void incomingData(string data, Client c) { }

        public int getServerPort() {
            return this.chl_port;
        }

        public ServerQuery getServerQuery() {
            return this.sq;
        }
    }
}
