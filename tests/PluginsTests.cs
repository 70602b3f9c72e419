using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Quaravel.API;
using Quaravel.Tools;
using Xunit;
using static Quaravel.API.Types;

namespace Quaravel.Tests
{
    public class PluginsTests
    {
        // The test assembly in its own folder (tests/bin/Debug), also behind a shadow copy
        static string TestAssembly => new Uri(typeof(PluginsTests).Assembly.CodeBase).LocalPath;
        /// <summary>
        /// Used both to load PluginScan into the new domain and to resolve the Database library.
        /// </summary>
        static string TestDir => Path.GetDirectoryName(TestAssembly);
        // The server's folder, $(QuaravelOut)
        static string OutDir => Path.GetFullPath(Path.Combine(TestDir, "../../../out")) + Path.DirectorySeparatorChar;

        /// <summary>Runs in a domain whose application base is the server's folder, as the server does.</summary>
        public class PluginScan : MarshalByRefObject
        {
            /// <summary>
            /// Plugins are sorted so the order they are discovered in does not matter. A null
            /// permission or table list counts as empty and leaves an empty field, as in sv_hlsw's
            /// "||".
            /// </summary>
            public string[] Describe()
            {
                // The Database library lands in the server folder with the server (QuaravelServer); until then from here
                AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                {
                    // Hooked before PluginHandler loads anything; only names that the server
                    // folder cannot supply are looked up here.
                    string f = Path.Combine(TestDir, new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(f) ? Assembly.LoadFrom(f) : null;
                };
                PluginHandler handler = new PluginHandler("/plugins/", "serverplugin_");
                var lines = new List<string>();
                for (int i = 0; i < handler.getPluginCount(); i++)
                {
                    Plugin p = handler.getPlugin(i);
                    string line = p.getID() + "|" + p.getName() + "|" + p.getPluginType();
                    // Authentication plugins are not ServerPlugins, so their lines have only three
                    // fields.
                    if (p is API.ServerPlugin sp)
                    {
                        line += "|" + string.Join(",", (sp.getPermissionList() ?? new List<Permission>())
                            .Select(x => x.name + ":" + x.type + ":" + x.datatype + ":" + x.minvalue + "-" + x.maxvalue));
                        line += "|" + string.Join(",", (sp.getDatabaseTables() ?? new List<DbTable>())
                            .Select(t => t.name + "(" + string.Join(" ", t.fields.Select(f => f.name + ":" + f.type + (f.primary_key ? ":pk" : ""))) + ")"));
                    }
                    lines.Add(line);
                }
                return lines.OrderBy(l => l).ToArray();
            }
        }

        [Fact]
        public void ServerFindsAllEightPlugins()
        {
            // A separate domain with the server folder as its base, unloaded in finally so the
            // plugin assemblies do not stay loaded.
            AppDomain domain = AppDomain.CreateDomain("plugins", null, new AppDomainSetup { ApplicationBase = OutDir });
            try
            {
                // PluginScan derives from MarshalByRefObject, so Describe runs inside the new
                // domain and only the strings come back.
                var scan = (PluginScan)domain.CreateInstanceFromAndUnwrap(TestAssembly, typeof(PluginScan).FullName);
                Assert.Equal(new[] {
                    "sv_auth_eve|Quaravel Eve-Online Authentication Plugin|AUTHENTICATION_PLUGIN",
                    "sv_auth_forum|Quaravel Forum Authentication Plugin|AUTHENTICATION_PLUGIN",
                    "sv_auth_ldap|Quaravel LDAP Authentication Plugin|AUTHENTICATION_PLUGIN",
                    "sv_chat|Quaravel Chat Plugin|SERVERSIDE_PLUGIN|CHAT:TYPE_CHANNEL:DATATYPE_BOOL:0-1|",
                    "sv_hlsw|Quaravel HLSW Plugin|SERVERSIDE_PLUGIN||",
                    "sv_query|Quaravel Query Plugin|SERVERSIDE_PLUGIN||",
                    "sv_vmail|Quaravel Voicemail Plugin|SERVERSIDE_PLUGIN|VMAIL:TYPE_SERVER:DATATYPE_BOOL:0-1,VMQ:TYPE_SERVER:DATATYPE_INTEGER:0-100"
                        + "|mails(mail_id:DBDT_INT:pk subject:DBDT_STRING quality:DBDT_INT user_id:DBDT_INT sender_id:DBDT_INT size:DBDT_INT date:DBDT_STRING unread:DBDT_INT)",
                    "sv_wboard|Quaravel Whiteboard Plugin|SERVERSIDE_PLUGIN|WBD:TYPE_SERVER:DATATYPE_BOOL:0-1,WPC:TYPE_SERVER:DATATYPE_INTEGER:0-16|",
                }, scan.Describe());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
