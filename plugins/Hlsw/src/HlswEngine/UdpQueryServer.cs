/*
 * Runs a single UDP listener that answers text queries with gzip-compressed XML describing the
 * registered voice servers. Start binds the socket once and arms an asynchronous receive;
 * receiveData decodes each datagram, passes it to handleRequest and always re-arms the receive.
 * handleRequest picks either the list of servers or one server's details, builds the XML into a
 * MemoryStream and hands it to SendResponse, which prefixes a text heading. Registered Hlsw
 * instances in hlswList are the shared state; when RemoveClient drops the last one, the socket is
 * closed and Start may bind again.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;
using Quaravel.ServerPlugin.Hlsw;

namespace HlswEngine {

    class UdpQueryServer
    {
	/// <summary>
	/// Registered plugin instances; each supplies the ServerQuery read when building responses, and
	/// the XML writers lock this list while iterating it.
	/// </summary>
	private List<Hlsw> hlswList = new List<Hlsw>();
        /// <summary>
        /// Keeps 0 unless Start reads a valid "port" from the config.
        /// </summary>
        private int port = 0;
        private IPAddress ipAddress = IPAddress.Any;
	/// <summary>
	/// Null until Start binds it, and set back to null once the last client is removed, which stops
	/// startListen and sendToAddress from touching it.
	/// </summary>
	private UdpClient udpClient = null;
	/// <summary>
	/// Set only after binding and listening succeed, so a failed bind lets a later Start try again.
	/// </summary>
	private bool hlsw_running = false;

        public void Start(Dictionary<string, string> config) {
            // The server is started once; later calls, including ones with a different config, are
            // ignored until RemoveClient resets this flag.
            if(this.hlsw_running) return;
            writeConsole("HLSW Starting");
            try {
                // A missing key throws and is swallowed; TryParse writes 0 on failure, so the
                // initial 8010 never reaches this.port, and only values 2 to 65534 are accepted.
                string _port = config["port"];
                int __port = 8010;
                if (Int32.TryParse(_port, out __port)) {
                    if (__port > 1 && __port < 65535)
                        this.port = __port;
                }
            }
            catch { }
            try {
                string _addr = config["bindtoip"];
                // A missing or unparseable "bindtoip" leaves the address at IPAddress.Any.
                this.ipAddress = IPAddress.Parse(_addr);
            }
            catch { }
            try {
                this.udpClient = new UdpClient(new IPEndPoint(this.ipAddress, this.port));
                this.startListen();
                this.hlsw_running = true;
            }
            catch (Exception e) { 
                writeConsole("HLSW Exception: \n" + e.ToString());
            }
            writeConsole("HLSW Ready");
        }

        private void startListen() {
            try {
		// Re-arming after the socket was closed and set to null does nothing, which ends the
		// receive chain.
		if(this.udpClient != null)
                    this.udpClient.BeginReceive(new AsyncCallback(receiveData), null);
            } catch (Exception e) {
		writeConsole("HLSW Exception: \n" + e.ToString());
	    }
        }

		private void writeConsole(string txt) {
				Console.WriteLine(txt);
		}

        //search for incoming API-Requests
        private void receiveData(IAsyncResult result) {
            try {
                IPEndPoint received = null;
                // EndReceive fills in the sender's endpoint, which becomes the reply address.
                byte[] data = udpClient.EndReceive(result, ref received);
                string asciiStr = Encoding.UTF8.GetString(data);
                writeConsole("HLSW Package received: " + asciiStr);
                handleRequest(asciiStr, received);
            } catch (Exception e) {
                writeConsole("HLSW Exception: \n" + e.ToString());
            } finally {
                // Re-arming in finally keeps the listener alive even when a request fails to
                // decode or handle.
                this.startListen();
            }
        }

        public int GetPort() {
            return this.port;
        }

        public void AddClient(Hlsw instance) {
            if(!this.hlswList.Contains(instance))
                this.hlswList.Add(instance);
        }

        public void RemoveClient(Hlsw instance) {
            if(this.hlswList.Contains(instance))
                this.hlswList.Remove(instance);
            // Closing happens only when no instances remain, so one server's shutdown does not cut
            // off queries for the others.
            if(hlswList.Count == 0 && this.udpClient != null) {
                try {
                    writeConsole("HLSW Exit");
                    this.udpClient.Close();
                    this.udpClient = null;
                    this.hlsw_running = false;
                } catch (Exception e) {
                    writeConsole("HLSW Exception: \n" + e.ToString());
                }
            }
        }

        //sends data to client
        private void sendToAddress(byte[] data, IPEndPoint adress) {
            if (udpClient != null)
                udpClient.Send(data, data.Length, adress);
        }

        private void handleRequest(string request, IPEndPoint applicant) {
            // Requests are comma-separated text whose first field must match a command exactly,
            // e.g. "quaravel-request-server,9987" or "quaravel-request-list".
            string[] para = request.Split(new char[] { ',' });
            if (para.Length < 1)
                return;
            if (para[0] == "quaravel-request-server") {
                if (para.Length < 2) return;
                int port = 0;
                writeConsole("HLSW quaravel-request-server");
                // The second field selects the server by port; a non-numeric value sends no reply.
                if (Int32.TryParse(para[1], out port)) {
                        MemoryStream ms = new MemoryStream();
                        WriteServerInfo(ms, port);
                        // ToArray still works after the XML writer closed the stream; despite the
                        // name these bytes are uncompressed, and their length is what goes into
                        // the heading, since SendResponse compresses later.
                        byte[] compressedStream = ms.ToArray();
                        this.SendResponse(applicant, compressedStream, "quaravel-response-server,"
                                + port + ","
                                + compressedStream.Length + "\n");
                }
            } else if (para[0] == "quaravel-request-list") {
                writeConsole("HLSW quaravel-request-list");
                MemoryStream ms = new MemoryStream();
                WriteServerList(ms);
                byte[] compressedStream = ms.ToArray();
                this.SendResponse(applicant, compressedStream, "quaravel-response-list," + compressedStream.Length + "\n");
            }
            writeConsole("HLSW Done!");
        }

        public void SendResponse(IPEndPoint applicant, byte[] data, string heading) {
            byte[] compressedData = Tools.gzipCompress(data);
            byte[] headingData = Encoding.UTF8.GetBytes(heading);
            // One datagram holds the UTF-8 heading, ending in a newline, followed directly by the
            // gzip bytes, so a receiver splits at the first newline and uses the heading to read
            // the rest.
            byte[] packageData = (byte[]) Tools.mergeArrays(typeof(byte), new object[]{headingData, compressedData});
            this.sendToAddress(packageData, applicant); 
        }

        /// <summary>
        /// Writes &lt;sv&gt; with one &lt;server port name/&gt; element per registered instance;
        /// with no instances the result is an empty &lt;sv/&gt;.
        /// </summary>
        public void WriteServerList(Stream s) {
            XmlTextWriter xmlWriter = new XmlTextWriter(s, Encoding.UTF8);
		    xmlWriter.Formatting = System.Xml.Formatting.Indented;
		    xmlWriter.Indentation = 4;
		    xmlWriter.Namespaces = false;
		    xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("", "sv", "");
            lock (this.hlswList) {
                foreach (Hlsw hlswEntry in this.hlswList) {
                    ServerQuery sQuery = hlswEntry.getServerQuery();
                    ServerInfo serverInfo = sQuery.getServerInfo();
                    xmlWriter.WriteStartElement("", "server", "");
                            xmlWriter.WriteAttributeString("", "port", "", serverInfo.port.ToString());
                            xmlWriter.WriteAttributeString("", "name", "", serverInfo.serverName);
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();
            // Closing the writer flushes the buffered XML into the stream before the caller reads
            // it.
            xmlWriter.Close();
	    }

        public void WriteServerInfo(Stream s, int port) {
            writeConsole("HLSW creating response");
            XmlTextWriter xmlWriter = new XmlTextWriter(s, Encoding.UTF8);
		    xmlWriter.Formatting = System.Xml.Formatting.Indented;
		    xmlWriter.Indentation = 4;
		    xmlWriter.Namespaces = false;
		    xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("", "sv", "");
            lock (this.hlswList) {
                foreach (Hlsw hlswEntry in this.hlswList) {
                    // Every instance whose port matches writes its block; with no match the
                    // response is an empty <sv/> document.
                    if (hlswEntry.getServerPort() == port) {
                        writeConsole("HLSW server found");
                        ServerQuery sQuery = hlswEntry.getServerQuery();
                        ServerInfo serverInfo = sQuery.getServerInfo();
                        xmlWriter.WriteStartElement("", "info", "");
                            xmlWriter.WriteElementString("", "servername", "", serverInfo.serverName);
                            xmlWriter.WriteElementString("", "port", "", serverInfo.port.ToString());
                            xmlWriter.WriteElementString("", "version", "", serverInfo.version);
                            xmlWriter.WriteElementString("", "usercount", "", serverInfo.userCount.ToString());
                            xmlWriter.WriteElementString("", "maxusers", "", serverInfo.maxUsers.ToString());
                            xmlWriter.WriteElementString("", "platform", "", serverInfo.platform);
                            xmlWriter.WriteElementString("", "password", "", serverInfo.hasPassword.ToString());
		                xmlWriter.WriteEndElement();
                        // Clients in channel 0 are written as top-level users, before the channel
                        // tree.
                        List<Client> anonUsers = sQuery.getClientsInChannel(0);
		                foreach (Client c in anonUsers) {
                            xmlWriter.WriteStartElement("", "user", "");
                                xmlWriter.WriteAttributeString("", "id", "", c.clientId.ToString());
                                xmlWriter.WriteAttributeString("", "name", "", c.clientName);
                                xmlWriter.WriteAttributeString("", "status", "", c.status.ToString());
                                xmlWriter.WriteAttributeString("", "anonymous", "", c.anonymous.ToString());
                                xmlWriter.WriteAttributeString("", "admin", "", c.admin.ToString());
                            xmlWriter.WriteEndElement();
                        }
                        List<VoiceGroup> vgrList = sQuery.getVoiceGroupList();
                        List<VoiceGroupUser> vgrUList = sQuery.getVoiceGroupUserList();
                        List<Channel> chlList = sQuery.getChannelList();
                        // The tree starts from parent id 0 and is written depth-first by
                        // WriteChannels.
                        WriteChannels(0, xmlWriter, chlList, vgrList, vgrUList, sQuery);
                    }
                }
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }

        /// <summary>
        /// Orders channels by their 1-based position; slots with no matching position are filled in
        /// list order by channels whose position is 0 or greater than the count. E.g. positions
        /// [3,1,0]: slot 1 takes the second channel, slot 2 has no match so the scan skips the two
        /// valid positions and takes the third, slot 3 takes the first, giving [second, third,
        /// first].
        /// </summary>
        public List<Channel> ReorderChannels(List<Channel> unsortedList) {
            if (unsortedList.Count == 0)
                return unsortedList;
            List<Channel> sortedList = new List<Channel>();
            int pos = 1;//pos starts bei 1
            int amount = unsortedList.Count;

            // First pass runs once per position 1..n: positions above n become 0, the first
            // channel holding pos keeps it, and later holders are pushed to pos+1, or to 0 if that
            // passes n.
            while (pos < (amount + 1)) {
                bool found = false;
                for(int i = 0; i < unsortedList.Count; i += 1) {
                    Channel c = unsortedList[i];
                    if (c.position > unsortedList.Count) {
                        c.position = 0;
                    }
                    if (c.position == pos && !found) {
                        found = true;
                    } else if (c.position == pos && found) {
                        c.position++;
                        if (c.position > unsortedList.Count)
                            c.position = 0;
                    }
                }
                pos++;
            }

            int spos = 1;
            int index = 0;

            while (true) {
                Channel c1 = null;
                foreach(Channel c2 in unsortedList)
                    if (c2.position == spos) {
                        c1 = c2;
                        break;
                    }
                if (c1 == null) {
                    // index only moves forward, so each fallback channel is used once; the loop
                    // stops early if no unplaced channel remains.
                    while (true) {
                        if (!(unsortedList[index].position > 0 && (unsortedList[index].position <= unsortedList.Count)))
                            break;
                        index++;
                        if (index > unsortedList.Count - 1)
                            break;
                    }
                    if (index > unsortedList.Count - 1)
                        break;
                    c1 = unsortedList[index];
                    index++;
                }
                sortedList.Add(c1);

                spos++;
                if (spos > unsortedList.Count)
                    break;
            }
            return sortedList;
        } 

        /// <summary>
        /// Emits the channels whose parent is pid, ordered by ReorderChannels, each with its voice
        /// groups and their users, then its clients, then its subchannels by recursion. A hidden
        /// channel is skipped together with its whole subtree, since the recursion happens inside
        /// the visibility check.
        /// </summary>
        public void WriteChannels(int pid, XmlWriter xmlWriter, List<Channel> chlList, List<VoiceGroup> vgrList, List<VoiceGroupUser> vgrUList, ServerQuery sQuery) {
            List<Channel> subchannels = new List<Channel>();
            foreach (Channel c in chlList) {
                if (c.parentId == pid)
                    subchannels.Add(c);
            }
            subchannels = ReorderChannels(subchannels);
            foreach (Channel c in subchannels) {
                if (!c.hidden) {
                    xmlWriter.WriteStartElement("", "channel", "");
                        xmlWriter.WriteAttributeString("", "id", "", c.channelId.ToString());
                        xmlWriter.WriteAttributeString("", "name", "", c.channelName);
                        xmlWriter.WriteAttributeString("", "type", "", c.type.ToString());
                        xmlWriter.WriteAttributeString("", "password", "", c.password.ToString());
                    foreach (VoiceGroup vgr in vgrList) {
                        if (vgr.channelId == c.channelId) {
                            xmlWriter.WriteStartElement("", "voicegroup", "");
                                xmlWriter.WriteAttributeString("", "id", "", vgr.voicegroupId.ToString());
                                xmlWriter.WriteAttributeString("", "name", "", vgr.voicegroupName);
                                xmlWriter.WriteAttributeString("", "roleid", "", vgr.roleId.ToString());
                                xmlWriter.WriteAttributeString("", "password", "", vgr.password.ToString());
                            foreach (VoiceGroupUser cur in vgrUList) {
                                if (cur.voicegroupId == vgr.voicegroupId) {
                                    xmlWriter.WriteStartElement("", "voicegroupuser", "");
                                        xmlWriter.WriteAttributeString("", "id", "", cur.userId.ToString());
                                        xmlWriter.WriteAttributeString("", "name", "", cur.name);
                                    xmlWriter.WriteEndElement();
                                }
                            }
                    // Closes the <voicegroup>, after its users.
                    xmlWriter.WriteEndElement();
                        }
                    }
                    List<Client> curChlUsers = sQuery.getClientsInChannel(c.channelId);
                    foreach (Client curUser in curChlUsers) {
                        xmlWriter.WriteStartElement("", "user", "");
                            xmlWriter.WriteAttributeString("", "id", "", curUser.clientId.ToString());
                            xmlWriter.WriteAttributeString("", "name", "", curUser.clientName);
                            xmlWriter.WriteAttributeString("", "status", "", curUser.status.ToString());
                            xmlWriter.WriteAttributeString("", "anonymous", "", curUser.anonymous.ToString());
                            xmlWriter.WriteAttributeString("", "admin", "", curUser.admin.ToString());
                        xmlWriter.WriteEndElement();
                    }
                    WriteChannels(c.channelId, xmlWriter, chlList, vgrList, vgrUList, sQuery);
                    // Closes this <channel> only after its subchannels, so nesting in the XML
                    // mirrors the parent ids.
                    xmlWriter.WriteEndElement();
                }
            }
        }
    }
}
