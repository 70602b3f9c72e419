using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quaravel.API;
using Quaravel.Stubs;
using Quaravel.Tools;
using ServerCore;
using Xunit;

namespace Quaravel.Tests
{
    public class AuthEveTests
    {
        /// <summary>
        /// CodeBase is a file URI; LocalPath turns it into the path that
        /// CreateInstanceFromAndUnwrap loads the EveLogin type from.
        /// </summary>
        static string TestAssembly => new Uri(typeof(AuthEveTests).Assembly.CodeBase).LocalPath;

        /// <summary>Runs in a domain whose application base is the server's folder, as the server does.</summary>
        public class EveLogin : MarshalByRefObject
        {
            // As SvServer.CreatePluginInstance: the plugin from plugins/, init with the plugin's section of the config
            public string[] Authenticate(string configFile, string[] logins)
            {
                ServerConfig config = new ServerConfig(configFile);
                PluginHandler handler = new PluginHandler("/plugins/", "serverplugin_");
                AuthenticationPlugin plugin = (handler.getPlugin("sv_auth_eve") as AuthenticationPlugin).init(new PluginQuery(null, null, null), config.GetPluginConfig("sv_auth_eve"));
                return logins.Select(login =>
                {
                    var roles = new Dictionary<int, int>();
                    bool exact = false;
                    string[] l = login.Split(' ');
                    // Each login gives the result followed by its roles as " key:value" pairs, for
                    // example "AUTHORIZED 5:2 7:3".
                    return plugin.authenticate(l[0], l[1], 1, ref roles, ref exact) + string.Concat(roles.Select(r => " " + r.Key + ":" + r.Value));
                }).ToArray();
            }
        }

        [Fact]
        public void CharacterOfAnAllowedCorporationIsAuthorisedAndOthersAreNot()
        {
            int port = TestServer.FreePort();
            string configFile = Path.GetTempFileName();
            // The groupidlist "5,2;7,3" is what the first login is expected to get back as the
            // roles 5:2 and 7:3.
            File.WriteAllText(configFile, "<config><plugin name=\"sv_auth_eve\"><url>http://127.0.0.1:" + port + "/char/CharacterSheet.xml.aspx</url>"
                + "<corpidlist>98000005,98000001</corpidlist><groupidlist>5,2;7,3</groupidlist></plugin></config>");
            // With the output folder as application base, the plugin handler finds /plugins/
            // there, as it does for the running server.
            AppDomain domain = AppDomain.CreateDomain("eve", null, new AppDomainSetup { ApplicationBase = TestServer.OutDir + "/" });
            try
            {
                using (new WebServices(port))
                {
                    var login = (EveLogin)domain.CreateInstanceFromAndUnwrap(TestAssembly, typeof(EveLogin).FullName);
                    // login name = character id, password = "<userid>;<apiKey>" (characters.xml of the stand-in)
                    Assert.Equal(new[] { "AUTHORIZED 5:2 7:3", "UNAUTHORIZED", "UNAUTHORIZED" },
                        login.Authenticate(configFile, new[] { "90000001 1001;Y7Hq2RkP", "90000002 1002;M4cZt8Wn", "90000001 1001" }));
                }
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }
        }
    }
}
