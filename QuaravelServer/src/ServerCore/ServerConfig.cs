/*
 * Loads server settings from one XML file into public fields that start with defaults. The
 * constructor streams the file with XmlTextReader and lowercases element names to match them. Each
 * text node the main loop meets is stored in the field chosen by the element most recently opened.
 * The plugin, defaultgroup and defaultchannels elements are handed to ReadPlugin, ReadGroup and
 * ReadChannels, which keep reading with the same reader until their own end tag. Text under an
 * unmatched name, and any read error, end in an exception, so a bad file stops construction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace ServerCore
{
public sealed class ServerConfig {
    
    /// <summary>
    /// One permission of a default group, filled from the attributes of a &lt;permission&gt;
    /// element; Assign and Execute stay 0 when missing or not an integer.
    /// </summary>
    public class PermissionEntry {
        
        public string Name = "";
        public int Assign;
        public int Execute;
    }
    
    /// <summary>
    /// Name and Base are stored lowercased; Automatic is true only for the attribute text "true" in
    /// any letter case.
    /// </summary>
    public class GroupConfig {
        
        public string Name = "";
        public string Base = "";
        public bool Automatic;
        public System.Collections.Generic.List<ServerConfig.PermissionEntry> Permissions = new System.Collections.Generic.List<ServerConfig.PermissionEntry>();
    }
    
    /// <summary>
    /// One default channel built from a &lt;channel&gt; element's attributes. Children holds nested
    /// &lt;channel&gt; elements, so the defaults form a tree.
    /// </summary>
    public class ChannelConfig {
        
        public string Name = "Channel";
        public bool AdminType;
        public bool NoAnonymous;
        public bool AdminOnly;
        public bool Moderated;
        public bool Hidden;
        public string Topic = "";
        public string Description = "";
        public string Codec = "";
        /// <summary>
        /// A missing attribute leaves 0, a blank one gives -1, and text that is not an integer
        /// gives 0.
        /// </summary>
        public int Quality;
        /// <summary>
        /// ReadChannels never sets maxusers or permanent, so channels loaded from the file keep -1
        /// and true.
        /// </summary>
        public int maxusers = -1;
        public bool permanent = true;
        public System.Collections.Generic.List<ServerConfig.ChannelConfig> Children = new System.Collections.Generic.List<ServerConfig.ChannelConfig>();
    }

    /// Database server
    public string DbServer = "localhost";
    
    /// Database name
    public string DbName = "quaravel";
    
    /// Database username
    public string DbUser = "";
    
    /// Database password
    public string DbPassword = "";
    
    /// Database type
    public string DbType = "mysql";
    
    /// Database shared credentials
    public bool DbShared = true;
    
    /// Path to log files
    public string LogPath = "{APP}/log";
    
    /// Amount of days that old log files are deleted after
    public int DeleteAfter = 14;
    
    /// Should logging be written to console?
    public bool WriteConsole;
    
    /// Should logging be written to logfile?
    public bool WriteText = true;
    
    /// Should logging be written to html log?
    public bool WriteHtml;
    
    /// encryption packets sent to server : 0 - off, 1 - preffered, 2 - required
    public int ih;
    
    /// Amount of days after which inactive users are removed
    public int AnonymousTtl = 7;
    
    /// How often to check the ttl database for outdated users
    public int AnonymousCheckInterval = 3600;
    
    /// How often a ping is requested from a client
    public int PingInterval = 20;
    
    /// Disconnect a user after not responding to pings for this interval
    public int PingKickInterval = 25;
    
    /// Amount of seconds between a UDP register request sent to the masterserver
    public int im = 900;
    
    /// How often to check the ban database for outdated bans
    public int io = 60;
    
    /// Is the hoster interface enabled?
    public bool HosterInterfaceActive;
    
    /// Bind the hoster interface to this IP
    public string HosterInterfaceIp = "";
    
    /// Hoster interface port
    public int HosterInterfacePort = 8020;
    
    /// Is the web service enabled?
    public bool WebServiceActive;
    
    /// Bind the web service to this IP
    public string WebServiceIp = "";
    
    /// The port used for the web service
    public int WebServicePort = 8080;
    
    /// Maximum number of pending TCP connections
    public int MaxPendingConnections = 32;
    
    /// Bind the server sockets to this IP
    public string iw = "";
    
    public int A = 4;
    
    /// how many seconds a client can stay in 'reserved' state before connection is closed
    public int IdleKickTime = 10;
    
    /// debug mode, enables some features for debugging purposes
    public bool DebugMode;
    
    /// message of the day sent to each client on connect
    public string Motd = "";
    
    /// directory the listed servers register with: host, or host:port (port 80 otherwise)
    public string SvNetworkHost = RegistrationConstants.ApiHost;
    
    /// <summary>
    /// Created at the start of the constructor; keys are the lowercased name attribute of each
    /// &lt;plugin&gt;, and a plugin without one is stored under "".
    /// </summary>
    public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> PluginConfigs;
    
    /// <summary>
    /// Groups are appended in file order, each as soon as its start tag is read.
    /// </summary>
    public System.Collections.Generic.List<ServerConfig.GroupConfig> DefaultGroups = new System.Collections.Generic.List<ServerConfig.GroupConfig>();
    
    /// <summary>
    /// Only top-level &lt;channel&gt; elements under &lt;defaultchannels&gt; land here; deeper ones
    /// go into their parent's Children.
    /// </summary>
    public System.Collections.Generic.List<ServerConfig.ChannelConfig> DefaultChannels = new System.Collections.Generic.List<ServerConfig.ChannelConfig>();
    
    /// Configuration file
    public ServerConfig(string fileName) {
        try {
            // Created before reading so ReadPlugin can add to it as soon as a plugin element
            // appears.
            PluginConfigs = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
            // Lowercased name of the last start tag met by this loop, cleared at each end tag, so
            // text after a closing tag is checked against an empty name.
            string element = "";
            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fileName);
            // With no resolver, the reader does not fetch external resources referenced by the
            // document.
            reader.XmlResolver = null;
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case System.Xml.XmlNodeType.Element:
                        // Lowercasing makes every tag match regardless of letter case, for example
                        // <DbServer> and <dbserver> alike.
                        element = reader.Name.ToLower();
                        if ((element.CompareTo("plugin") == 0)) {
                            string pluginName = "";
                            // Reads the attributes first and leaves the reader on the last one;
                            // ReadPlugin moves back to the element itself. A second plugin with
                            // the same lowercased name makes Dictionary.Add throw, which aborts
                            // loading.
                            while (reader.MoveToNextAttribute()) {
                                if ((reader.Name.ToLower().CompareTo("name") == 0)) {
                                    pluginName = reader.Value.ToLower();
                                }
                            }
                            this.ReadPlugin(reader, pluginName);
                        }
                        else {
                            if ((element.CompareTo("defaultgroup") == 0)) {
                                ServerConfig.GroupConfig group = new ServerConfig.GroupConfig();
                                // The group is added before its attributes and permissions are
                                // read, so it stays in the list even when it has none.
                                this.DefaultGroups.Add(group);
                                while (reader.MoveToNextAttribute()) {
                                    if ((reader.Name.ToLower().CompareTo("name") == 0)) {
                                        group.Name = reader.Value.ToLower();
                                    }
                                    else {
                                        if ((reader.Name.ToLower().CompareTo("base") == 0)) {
                                            group.Base = reader.Value.ToLower();
                                        }
                                        else {
                                            if ((reader.Name.ToLower().CompareTo("automatic") == 0)) {
                                                group.Automatic = (reader.Value.ToLower() == "true");
                                            }
                                        }
                                    }
                                }
                                // Consumes everything up to </defaultgroup>, so the main loop
                                // never sees the <permission> children.
                                this.ReadGroup(reader, group);
                            }
                            else {
                                // An empty <defaultchannels/> has no end tag, so ReadChannels
                                // would otherwise read on through the rest of the file looking for
                                // one.
                                if ((element.CompareTo("defaultchannels") == 0) && !reader.IsEmptyElement) {
                                    this.ReadChannels(reader, this.DefaultChannels);
                                }
                            }
                        }
                        break;
                    case System.Xml.XmlNodeType.Text:
                        // Text nodes only; whitespace between tags is reported as a different node
                        // type, so an element such as the root, holding only child elements,
                        // passes without matching a name.
                        if ((element.CompareTo("dbserver") == 0)) {
                            this.DbServer = reader.Value;
                        }
                        else {
                            if ((element.CompareTo("dbname") == 0)) {
                                this.DbName = reader.Value;
                            }
                            else {
                                if ((element.CompareTo("dbuser") == 0)) {
                                    this.DbUser = reader.Value;
                                }
                                else {
                                    if ((element.CompareTo("dbpassword") == 0)) {
                                        this.DbPassword = reader.Value;
                                    }
                                    else {
                                        if ((element.CompareTo("dbtype") == 0)) {
                                            this.DbType = reader.Value;
                                        }
                                        else {
                                            if ((element.CompareTo("dbshared") == 0)) {
                                                // Every boolean setting here is true only when the
                                                // text is "true" in any letter case; "1" or "yes"
                                                // give false.
                                                this.DbShared = (reader.Value.ToLower() == "true");
                                            }
                                            else {
                                                if ((element.CompareTo("encryption") == 0)) {
                                                    // Clamped to 0..2: "5" gives 2, "-3" gives 0, and
                                                    // non-numeric text gives 0 through ParseInt.
                                                    this.ih = this.ParseInt(reader.Value);
                                                    if ((this.ih < 0)) {
                                                        this.ih = 0;
                                                    }
                                                    if ((this.ih > 2)) {
                                                        this.ih = 2;
                                                    }
                                                }
                                                else {
                                                    if ((element.CompareTo("logpath") == 0)) {
                                                        this.LogPath = reader.Value;
                                                    }
                                                    else {
                                                        if ((element.CompareTo("deleteafter") == 0)) {
                                                            // Negative values become 0; there is no upper limit.
                                                            this.DeleteAfter = this.ParseInt(reader.Value);
                                                            if ((this.DeleteAfter < 0)) {
                                                                this.DeleteAfter = 0;
                                                            }
                                                        }
                                                        else {
                                                            if ((element.CompareTo("writeconsole") == 0)) {
                                                                this.WriteConsole = (reader.Value.ToLower() == "true");
                                                            }
                                                            else {
                                                                if ((element.CompareTo("writetext") == 0)) {
                                                                    this.WriteText = (reader.Value.ToLower() == "true");
                                                                }
                                                                else {
                                                                    if ((element.CompareTo("writehtml") == 0)) {
                                                                        this.WriteHtml = (reader.Value.ToLower() == "true");
                                                                    }
                                                                    else {
                                                                        if ((element.CompareTo("anonymousttl") == 0)) {
                                                                            // This and the following numeric settings are taken
                                                                            // without range checks; non-numeric text stores 0,
                                                                            // so <pinginterval>abc</pinginterval> sets
                                                                            // PingInterval to 0.
                                                                            this.AnonymousTtl = this.ParseInt(reader.Value);
                                                                        }
                                                                        else {
                                                                            if ((element.CompareTo("anonymouscheckinterval") == 0)) {
                                                                                this.AnonymousCheckInterval = this.ParseInt(reader.Value);
                                                                            }
                                                                            else {
                                                                                if ((element.CompareTo("pinginterval") == 0)) {
                                                                                    this.PingInterval = this.ParseInt(reader.Value);
                                                                                }
                                                                                else {
                                                                                    if ((element.CompareTo("pingkickinterval") == 0)) {
                                                                                        this.PingKickInterval = this.ParseInt(reader.Value);
                                                                                    }
                                                                                    else {
                                                                                        if ((element.CompareTo("registerinterval") == 0)) {
                                                                                            // Element and field names differ here:
                                                                                            // <registerinterval> fills im, <bancheckinterval>
                                                                                            // fills io, <tcpqueue> fills A and <bindtoip> fills
                                                                                            // iw.
                                                                                            this.im = this.ParseInt(reader.Value);
                                                                                        }
                                                                                        else {
                                                                                            if ((element.CompareTo("bancheckinterval") == 0)) {
                                                                                                this.io = this.ParseInt(reader.Value);
                                                                                            }
                                                                                            else {
                                                                                                if ((element.CompareTo("hosterinterfaceactive") == 0)) {
                                                                                                    this.HosterInterfaceActive = (reader.Value.ToLower() == "true");
                                                                                                }
                                                                                                else {
                                                                                                    if ((element.CompareTo("hosterinterfaceip") == 0)) {
                                                                                                        this.HosterInterfaceIp = reader.Value;
                                                                                                    }
                                                                                                    else {
                                                                                                        if ((element.CompareTo("hosterinterfaceport") == 0)) {
                                                                                                            // Ports are not checked against the valid port range
                                                                                                            // here.
                                                                                                            this.HosterInterfacePort = this.ParseInt(reader.Value);
                                                                                                        }
                                                                                                        else {
                                                                                                            if ((element.CompareTo("webserviceactive") == 0)) {
                                                                                                                this.WebServiceActive = (reader.Value.ToLower() == "true");
                                                                                                            }
                                                                                                            else {
                                                                                                                if ((element.CompareTo("webserviceip") == 0)) {
                                                                                                                    this.WebServiceIp = reader.Value;
                                                                                                                }
                                                                                                                else {
                                                                                                                    if ((element.CompareTo("webserviceport") == 0)) {
                                                                                                                        this.WebServicePort = this.ParseInt(reader.Value);
                                                                                                                    }
                                                                                                                    else {
                                                                                                                        if ((element.CompareTo("maxpendingconnections") == 0)) {
                                                                                                                            this.MaxPendingConnections = this.ParseInt(reader.Value);
                                                                                                                        }
                                                                                                                        else {
                                                                                                                            if ((element.CompareTo("tcpqueue") == 0)) {
                                                                                                                                this.A = this.ParseInt(reader.Value);
                                                                                                                            }
                                                                                                                            else {
                                                                                                                                if ((element.CompareTo("idlekicktime") == 0)) {
                                                                                                                                    this.IdleKickTime = this.ParseInt(reader.Value);
                                                                                                                                }
                                                                                                                                else {
                                                                                                                                    if ((element.CompareTo("bindtoip") == 0)) {
                                                                                                                                        this.iw = reader.Value;
                                                                                                                                    }
                                                                                                                                    else {
                                                                                                                                        if ((element.CompareTo("debugmode") == 0)) {
                                                                                                                                            this.DebugMode = (reader.Value.ToLower() == "true");
                                                                                                                                        }
                                                                                                                                        else if ((element.CompareTo("motd") == 0)) {
                                                                                                                                            // The text of <motd> is kept as written, without
                                                                                                                                            // trimming.
                                                                                                                                            this.Motd = reader.Value;
                                                                                                                                        }
                                                                                                                                        else if ((element.CompareTo("svnetworkhost") == 0)) {
                                                                                                                                            // Replaces the default taken from
                                                                                                                                            // RegistrationConstants.ApiHost.
                                                                                                                                            this.SvNetworkHost = reader.Value;
                                                                                                                                        }
                                                                                                                                        else {
                                                                                                                                            // Text under any name not matched above, including
                                                                                                                                            // text after a closing tag where the name is empty,
                                                                                                                                            // throws. The outer catch wraps it, so the final
                                                                                                                                            // message reads "Config::Config() : There was a
                                                                                                                                            // problem while reading the configuration : Unknown
                                                                                                                                            // element 'x'".
                                                                                                                                            throw new System.Exception(("Unknown element \'" 
                                                                                                                                                            + (element + "\'")));
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // Clearing keeps stray text after a closing tag from being stored in the
                        // previous element's field.
                        element = "";
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            reader.Close();
        }
        catch (System.Exception ex) {
            Quaravel.Server.Library.SvServer.LogException(ex);
            // Every failure, including a missing file, malformed XML and unknown elements,
            // surfaces as a plain System.Exception with this prefix.
            throw new System.Exception(("Config::Config() : There was a problem while reading the configuration : " 
                            + ex.Message));
        }
    }

    /// <summary>
    /// Collects the text of each child element of one &lt;plugin&gt; into a dictionary keyed by the
    /// lowercased child name, and stores it under pluginName when &lt;/plugin&gt; is read. Example:
    /// &lt;plugin name="Auth"&gt;&lt;Host&gt;h&lt;/Host&gt;&lt;/plugin&gt; gives
    /// PluginConfigs["auth"]["host"] = "h".
    /// </summary>
    private void ReadPlugin(System.Xml.XmlTextReader reader, string pluginName) {
        System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
        string key = "";
        // Returns from the attribute the constructor left the reader on, so IsEmptyElement refers
        // to the plugin element.
        reader.MoveToElement();
        if (reader.IsEmptyElement) {
            // <plugin name="x"/> has no end tag to wait for, so an empty dictionary is stored
            // right away.
            this.PluginConfigs.Add(pluginName, settings);
            return;
        }
        while (reader.Read()) {
            switch (reader.NodeType) {
                case System.Xml.XmlNodeType.Element:
                    key = reader.Name.ToLower();
                    break;
                case System.Xml.XmlNodeType.Text:
                    // Two children with the same lowercased name make Add throw and abort loading.
                    // Text directly inside <plugin>, before any child, is stored under the key "".
                    settings.Add(key, reader.Value);
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    key = "";
                    // Inner end tags only clear the key. Only </plugin> stores the settings, so if
                    // the file ends first they are never added.
                    if ((reader.Name.ToLower().CompareTo("plugin") == 0)) {
                        this.PluginConfigs.Add(pluginName, settings);
                        return;
                    }
                    break;
                case System.Xml.XmlNodeType.Attribute:
                    break;
            }
        }
    }
    
    /// <summary>
    /// Reads the &lt;permission&gt; children of one &lt;defaultgroup&gt; into group.Permissions and
    /// returns at &lt;/defaultgroup&gt;; other elements and all text inside are ignored.
    /// </summary>
    private void ReadGroup(System.Xml.XmlTextReader reader, ServerConfig.GroupConfig group) {
        string element = "";
        // Returns from the last attribute read by the constructor; an empty <defaultgroup/> has no
        // children or end tag, so nothing more is read.
        reader.MoveToElement();
        if (reader.IsEmptyElement) {
            return;
        }
        while (reader.Read()) {
            switch (reader.NodeType) {
                case System.Xml.XmlNodeType.Element:
                    element = reader.Name.ToLower();
                    // Unlike the group name, the permission name keeps its letter case.
                    if ((element == "permission")) {
                        ServerConfig.PermissionEntry permission = new ServerConfig.PermissionEntry();
                        group.Permissions.Add(permission);
                        while (reader.MoveToNextAttribute()) {
                            if ((reader.Name.ToLower().CompareTo("name") == 0)) {
                                permission.Name = reader.Value;
                            }
                            else {
                                if ((reader.Name.ToLower().CompareTo("assign") == 0)) {
                                    // Assign and Execute use ParseInt, so missing or non-numeric
                                    // values leave 0.
                                    permission.Assign = this.ParseInt(reader.Value);
                                }
                                else {
                                    if ((reader.Name.ToLower().CompareTo("execute") == 0)) {
                                        permission.Execute = this.ParseInt(reader.Value);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    element = "";
                    if ((reader.Name.ToLower().CompareTo("defaultgroup") == 0)) {
                        return;
                    }
                    break;
            }
        }
    }
    
    /// <summary>
    /// Recursive reader for a channel tree. Each &lt;channel&gt; is appended to the given list, and
    /// a non-empty one recurses into its Children, which returns at that channel's
    /// &lt;/channel&gt;. Example: &lt;defaultchannels&gt;&lt;channel name="A"&gt;&lt;channel
    /// name="B"/&gt;&lt;/channel&gt;&lt;channel name="C"/&gt;&lt;/defaultchannels&gt;. A recurses,
    /// B is added to A.Children, &lt;/channel&gt; returns, C is added beside A, and
    /// &lt;/defaultchannels&gt; ends the top call.
    /// </summary>
    private void ReadChannels(System.Xml.XmlTextReader reader, System.Collections.Generic.List<ServerConfig.ChannelConfig> channels) {
        string element = "";
        while (reader.Read()) {
            switch (reader.NodeType) {
                case System.Xml.XmlNodeType.Element:
                    element = reader.Name.ToLower();
                    if ((element == "channel")) {
                        // Captured before the attribute loop, because once the reader sits on an
                        // attribute IsEmptyElement no longer describes the channel element.
                        bool isEmpty = reader.IsEmptyElement;
                        ServerConfig.ChannelConfig channel = new ServerConfig.ChannelConfig();
                        channels.Add(channel);
                        while (reader.MoveToNextAttribute()) {
                            if ((reader.Name.ToLower().CompareTo("name") == 0)) {
                                channel.Name = reader.Value;
                            }
                            else {
                                if ((reader.Name.ToLower().CompareTo("admintype") == 0)) {
                                    channel.AdminType = (reader.Value.ToLower() == "true");
                                }
                                else {
                                    if ((reader.Name.ToLower().CompareTo("noanonymous") == 0)) {
                                        channel.NoAnonymous = (reader.Value.ToLower() == "true");
                                    }
                                    else {
                                        if ((reader.Name.ToLower().CompareTo("adminonly") == 0)) {
                                            channel.AdminOnly = (reader.Value.ToLower() == "true");
                                        }
                                        else {
                                            if ((reader.Name.ToLower().CompareTo("moderated") == 0)) {
                                                channel.Moderated = (reader.Value.ToLower() == "true");
                                            }
                                            else {
                                                if ((reader.Name.ToLower().CompareTo("hidden") == 0)) {
                                                    channel.Hidden = (reader.Value.ToLower() == "true");
                                                }
                                                else {
                                                    if ((reader.Name.ToLower().CompareTo("topic") == 0)) {
                                                        channel.Topic = reader.Value;
                                                    }
                                                    else {
                                                        if ((reader.Name.ToLower().CompareTo("description") == 0)) {
                                                            channel.Description = reader.Value;
                                                        }
                                                        else {
                                                            if ((reader.Name.ToLower().CompareTo("codec") == 0)) {
                                                                // Codec is lowercased; all other text attributes
                                                                // keep their case.
                                                                channel.Codec = reader.Value.ToLower();
                                                            }
                                                            else {
                                                                if ((reader.Name.ToLower().CompareTo("quality") == 0)) {
                                                                    // A blank or whitespace-only quality means -1, while
                                                                    // unparsable text gives 0 through ParseInt.
                                                                    channel.Quality = (reader.Value.Trim().Length == 0) 
                                                                                ? -1
                                                                                : this.ParseInt(reader.Value);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if ((isEmpty == false)) {
                            // A <channel/> with no end tag must not recurse, or the inner call
                            // would consume its siblings' end tags.
                            this.ReadChannels(reader, channel.Children);
                        }
                    }
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    element = "";
                    // Either end tag ends the current call: </channel> closes a nested level, and
                    // </defaultchannels> closes the top one.
                    if (((reader.Name.ToLower() == "defaultchannels") 
                                || (reader.Name.ToLower() == "channel"))) {
                        return;
                    }
                    break;
            }
        }
    }
    
    /// <summary>
    /// Keys were stored lowercased, so callers must pass a lowercase name. A missing plugin gets a
    /// new empty dictionary that is not stored in PluginConfigs.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, string> GetPluginConfig(string pluginName) {
        if (this.PluginConfigs.ContainsKey(pluginName)) {
            return this.PluginConfigs[pluginName];
        }
        return new System.Collections.Generic.Dictionary<string, string>();
    }
    
    /// <summary>
    /// Uses int.TryParse with the current culture; empty text, non-numeric text and values beyond
    /// the int range all give 0.
    /// </summary>
    private int ParseInt(string text) {
        int value;
        if (int.TryParse(text, out value)) {
            return value;
        }
        return 0;
    }
    
    /// <summary>
    /// Returns the base directory of the current application domain.
    /// </summary>
    public static string jc() {
        return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
    }
}
}
