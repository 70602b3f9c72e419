/*
 * Answers HTTP requests whose path is a server id with an XML snapshot of that server, built from
 * the registered Query instances. Process parses the id and calls WriteServerXml. WriteServerXml
 * writes server info and the clients in channel 0, then calls WriteChannelTree. WriteChannelTree
 * recurses from parent id 0 and orders each level's siblings with SortChannels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Quaravel.ServerPlugin.Query;
using HttpServer;
using HttpServer.HttpModules;
using HttpServer.Sessions;
using Quaravel.API;

namespace QueryHttp {
    class QueryModule:HttpModule {

        /// <summary>
        /// Every access locks this list, including the whole XML write, so adds and removes wait
        /// until a response in progress is finished.
        /// </summary>
        List<Query> queries = new List<Query>();

        public void AddQuery(Query q) {
            lock(queries) {
                queries.Add(q);
            }
        }
        public void RemoveQuery(Query q) {
            lock(queries) {
                queries.Remove(q);
            }
        }
        public int GetQueryCount() {
            lock(queries) {
                return queries.Count;
            }
        }

        public override bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session) {

            try {
                int server_id = 0;
                // Leading slashes are trimmed, so "/1" and "//1" both select server 1. Paths such
                // as "/", "/abc" or "/1/x" get the syntax message.
                if(int.TryParse(request.UriPath.TrimStart(new char[]{'/'}), out server_id)) {
                    WriteServerXml(response.Body, server_id);
                    response.ContentType = "text/xml";
                }
                else {
                    response.ContentType = "text/plain";
                    StreamWriter sw = new StreamWriter(response.Body);
                    sw.Write("Syntax error. Please submit a server ID only. Example: http://localhost:8010/1");
                    sw.Flush();
                }
            }
            catch (Exception e) {
                response.ContentType = "text/plain";
                StreamWriter sw = new StreamWriter(response.Body);
                sw.Write(e.ToString());
                sw.Flush();
            }

            // The response is sent on every path and true is returned, so this module always
            // handles the request.
            response.Send();

            return true;
        }
        public void WriteServerXml(Stream s, int server_id) {

            // The writer is flushed but not closed, so response.Body stays open for Process to
            // send.
            XmlTextWriter w = new XmlTextWriter(s, Encoding.UTF8);
            w.Formatting = Formatting.Indented;
            w.Indentation = 4;
            w.Namespaces = false;
            w.WriteStartDocument();
            w.WriteStartElement("","sv","");

            lock(queries) {
                // If no instance has this id, the document is an empty sv element. Several
                // instances with the same id each append their own block.
                foreach(Query q in queries) {
                    if(q.getServerID() != server_id) continue;

                    ServerInfo si = q.getServerQuery().getServerInfo();

                    w.WriteStartElement("", "info", "");
                    w.WriteElementString("", "servername", "", si.serverName);
                    w.WriteElementString("", "port", "", si.port.ToString());
                    w.WriteElementString("", "version", "", si.version);
                    w.WriteElementString("", "usercount", "", si.userCount.ToString());
                    w.WriteElementString("", "maxusers", "", si.maxUsers.ToString());
                    w.WriteElementString("", "platform", "", si.platform);
                    w.WriteElementString("", "password","", si.hasPassword.ToString());
                    w.WriteEndElement();

                    ServerQuery sq = q.getServerQuery();
                    // Clients in channel 0 are written at the top level, before the channel tree,
                    // which also starts from parent id 0.
                    List<Client> cl = sq.getClientsInChannel(0);
                    foreach(Client c in cl) {
                        w.WriteStartElement("", "user","");
                        w.WriteAttributeString("","id","",c.clientId.ToString());
                        w.WriteAttributeString("", "name", "", c.clientName);
                        w.WriteAttributeString("", "status", "", c.status.ToString());
                        w.WriteAttributeString("", "anonymous", "", c.anonymous.ToString());
                        w.WriteAttributeString("", "admin", "", c.admin.ToString());
                        w.WriteEndElement();
                    }

                    List<VoiceGroup> vgl = sq.getVoiceGroupList();
                    List<VoiceGroupUser> vgul = sq.getVoiceGroupUserList();
                    List<Channel> chans = sq.getChannelList();

                    WriteChannelTree(0, w, chans, vgl, vgul, sq);
                }
            }

            w.WriteEndElement();
            w.Flush();
        }
        /// <summary>
        /// Orders sibling channels by their position field, filling gaps with unpositioned
        /// channels, and rewrites the positions on the Channel objects themselves.
        /// </summary>
        public List<Channel> SortChannels(List<Channel> n) {
            if(n.Count == 0) return n;

            List<Channel> result = new List<Channel>();
            // The first pass normalises positions. Values above the count become 0. A later
            // channel that repeats a position already taken is bumped by one and is checked again
            // in the next round. Example with a count of 3: A=2, B=2, C=0 becomes A=2, B=3, C=0.
            for(int i = 1; i <= n.Count; i++) {
                bool firstrun = false;
                for(int j = 0; j < n.Count; j++) {
                    if(n[j].position > n.Count) n[j].position = 0;
                    if(n[j].position == i && firstrun == false) firstrun = true;
                    else if(n[j].position == i && firstrun == true) n[j].position += 1;
                    if(n[j].position > n.Count) n[j].position = 0;
                }
            }

            int foundPos = 1;
            int j2 = 0;
            // The second pass fills slots 1 to count. A channel holding that position wins;
            // otherwise the next channel in list order whose position is 0 or less, or out of
            // range, is used. In the example, slot 1 takes C, then slots 2 and 3 take A and B,
            // giving C, A, B.
            for(int i = 0;; i++) {
                Channel curChan = null;
                foreach(Channel c in n) {
                    if(c.position == foundPos) {
                        curChan = c;
                        break;
                    }
                }
                if(curChan == null) {
                    // Skips channels that already hold a valid slot and advances j2, so each
                    // unplaced channel is used only once.
                    while(n[j2].position > 0 && n[j2].position <= n.Count) {
                        j2++;
                        if(j2 > n.Count - 1) break;
                    }
                    if(j2 > n.Count - 1) break;
                    curChan = n[j2];
                    j2++;
                }
                result.Add(curChan);
                foundPos += 1;
                if(foundPos > n.Count) break;
            }
            return result;
        }

        /// <summary>
        /// Writes the children of channel_id depth first, so XML nesting follows parentId. The full
        /// channel, voice group and membership lists are passed down and filtered at each level.
        /// </summary>
        public void WriteChannelTree(int channel_id, XmlWriter w, List<Channel> chans, List<VoiceGroup> vgl, List<VoiceGroupUser> vgul, ServerQuery sq) {

            List<Channel> chans2 = new List<Channel>();
            foreach(Channel c in chans) {
                if(c.parentId != channel_id) continue;
                chans2.Add(c);
            }
            chans2 = SortChannels(chans2);
            foreach(Channel c in chans2) {
                // A hidden channel is skipped together with its whole subtree, because the
                // recursive call below is never reached for it.
                if(c.hidden) continue;
                w.WriteStartElement("","channel","");
                w.WriteAttributeString("","id","",c.channelId.ToString());
                w.WriteAttributeString("","name","",c.channelName);
                w.WriteAttributeString("","type","",c.type.ToString());
                w.WriteAttributeString("", "password", "", c.password.ToString());
                // Voice groups are matched to the channel by channelId, and their members by
                // voicegroupId, each by a full scan of the list.
                foreach(VoiceGroup vg in vgl) {
                    if(vg.channelId != c.channelId) continue;
                    w.WriteStartElement("", "voicegroup","");
                    w.WriteAttributeString("","id","",vg.voicegroupId.ToString());
                    w.WriteAttributeString("","name","",vg.voicegroupName);
                    w.WriteAttributeString("", "roleid", "", vg.roleId.ToString());
                    w.WriteAttributeString("", "password", "", vg.password.ToString());
                    foreach(VoiceGroupUser vgu in vgul) {
                        if(vgu.voicegroupId != vg.voicegroupId) continue;
                        w.WriteStartElement("", "voicegroupuser", "");
                        w.WriteAttributeString("", "id", "", vgu.userId.ToString());
                        w.WriteAttributeString("", "name", "", vgu.name);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                List<Client> cl = sq.getClientsInChannel(c.channelId);
                foreach(Client cc in cl) {                    
                    w.WriteStartElement("","user","");
                    w.WriteAttributeString("","id","", cc.clientId.ToString());
                    w.WriteAttributeString("","name","", cc.clientName);
                    w.WriteAttributeString("","status","", cc.status.ToString());
                    w.WriteAttributeString("","anonymous","", cc.anonymous.ToString());
                    w.WriteAttributeString("","admin","",cc.admin.ToString());
                    w.WriteEndElement();
                }

                // The recursive call comes before the element is closed, so sub-channels appear
                // inside their parent, after its voice groups and users.
                WriteChannelTree(c.channelId, w, chans, vgl, vgul, sq);

                w.WriteEndElement();
            }
            
        }

    }
}
