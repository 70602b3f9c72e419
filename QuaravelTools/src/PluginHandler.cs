/*
 * Finds DLL files that match a prefix in a folder under the application base and loads each
 * assembly. It creates an instance of every exported class that casts to Plugin and records that
 * instance with its file name. A file without a .dll extension would instead be compiled in memory
 * from C# source by compileSource, with a report written next to it. rescanPlugins loads only
 * files not yet recorded, the getters read entries by index or ID, and Dispose calls shutdown on
 * client and server plugins before clearing the list. Errors that escape findFiles or addAssemly
 * are rethrown as Exception, with the method name and file in the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Quaravel.API;
using static Quaravel.API.Types;

namespace Quaravel.Tools
{
    public sealed  class PluginHandler : IDisposable
    {
        /// <summary>
        /// Pairs a created plugin with the path of the file it came from; rescanPlugins compares
        /// that path to decide whether a file is already loaded.
        /// </summary>
        public class PluginEntry
        {
            public String filename;
            public Plugin plugin;

            public PluginEntry(String file, Plugin plugin)
            {
                filename = file;
                this.plugin = plugin;
            }
        }

        private List<PluginEntry> m_PluginList = new List<PluginEntry>();

        /// <summary>
        /// Set by scanPlugins and read by findFiles, so rescanPlugins depends on an earlier scan,
        /// which the constructor performs.
        /// </summary>
        private String m_strPluginPath = "";
        private String m_strPrefix = "";
        
        public PluginHandler(string pluginspath, string prefix)
        {
            scanPlugins(pluginspath, prefix);
        }

        public void Dispose()
        {
            // shutdown is called only on client-side and server-side plugins. An exception from
            // one plugin is swallowed so the rest still shut down.
            lock (m_PluginList)
            {
                foreach (PluginEntry pe in m_PluginList)
                {
                    try
                    {
                        if (pe.plugin.getPluginType() == PluginType.CLIENTSIDE_PLUGIN)
                        {
                            ClientPlugin cp = (ClientPlugin)pe.plugin;
                            cp.shutdown();
                        }
                        else if (pe.plugin.getPluginType() == PluginType.SERVERSIDE_PLUGIN)
                        {
                            ServerPlugin sp = (ServerPlugin)pe.plugin;
                            sp.shutdown();
                        }
                    }
                    catch {}
                }
            }
            m_PluginList.Clear();
        }

        public int getPluginCount()
        {
            return m_PluginList.Count;
        }

        public Plugin getPlugin(int index)
        {
            // Index order is load order, and an out-of-range index throws.
            return m_PluginList[index].plugin;
        }

        public Plugin getPlugin(String id)
        {
            foreach (PluginEntry pe in m_PluginList)
            {
                // Returns the first plugin whose ID equals id by string comparison, or null when
                // none matches.
                if (pe.plugin.getID() == id) return pe.plugin;
            }
            return null;
        }

        public String getPluginFilename(int index)
        {
            return m_PluginList[index].filename;
        }

        public void unloadPlugin(int index)
        {
            // The entry is removed without calling shutdown, and later indexes shift down by one.
            m_PluginList[index].plugin = null;
            m_PluginList.RemoveAt(index);
        }

        private string[] findFiles()
        {
            try
            {
                // Only the top folder is searched, with pattern prefix + "*.dll"; for example,
                // prefix "qv_" gives "qv_*.dll". Any failure is rethrown labelled scanPlugins,
                // even when rescanPlugins called this method.
                return Directory.GetFiles(m_strPluginPath, m_strPrefix + "*.dll", SearchOption.TopDirectoryOnly);
            }
            catch (Exception e)
            {
                throw new Exception("PluginHandler::scanPlugins() : " + e.Message);
            }
        }

        private void addAssemly(String file)
        {
            Assembly assembly;
            Type[] types;
            try
            {
                // The extension comparison ignores case, so ".DLL" also loads directly. Other
                // files are compiled as C# source against Quaravel_API.dll.
                if (Path.GetExtension(file).ToLower() == ".dll")
                {
                    assembly = Assembly.LoadFrom(file);
                }
                else
                {
                    String[] errs;
                    String[] references = { "Quaravel_API.dll" };
                    assembly = compileSource(File.ReadAllText(file), references, Path.GetFileNameWithoutExtension(file), out errs);
                    // errs is non-null whenever the compiler reported anything, warnings included,
                    // so a report can be written even when compilation succeeds.
                    if (errs != null)
                    {
                        String rep = "";
                        foreach (String err in errs)
                        {
                            rep += err + "\r\n";
                        }
                        // The report goes next to the source as name.report.txt, joined with a
                        // backslash; for example, "Foo.cs" gives "Foo.report.txt".
                        String path = Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file) + ".report.txt";
                        File.WriteAllText(path, rep);
                    }
                    // The bare catch below catches this exception, so a failed compile leaves only
                    // the report and adds no plugin.
                    if (assembly == null) throw new Exception("Compilation error. See report in plugin directory!");
                }

                types = assembly.GetExportedTypes();
            }
            catch (BadImageFormatException e)
            {
                // An invalid assembly image is the only load error passed up to the caller; every
                // other load or compile failure returns quietly.
                throw new Exception("Not a valid assembly: '" + file + "' : " + e.Message);
            }
            catch
            {
                return;
            }

            foreach (Type type in types)
            {
                if (type.IsClass)
                {
                    try
                    {
                        // Each exported class is created with its parameterless constructor and
                        // cast to Plugin. If either step throws, for example for a class that is
                        // not a Plugin, is abstract or has no such constructor, the empty catch
                        // skips that class.
                        Plugin p = (Plugin)Activator.CreateInstance(type);
                        String name = "";
                        // The cast to the type named by getPluginType must succeed before the
                        // entry is added. A plugin type outside these five cases is still added.
                        switch (p.getPluginType())
                        {
                            case PluginType.AUDIO_PLUGIN:
                                {
                                    AudioPlugin plugin = (AudioPlugin)p;
                                    name = plugin.getName();
                                    break;
                                }
                            case PluginType.AUTHENTICATION_PLUGIN:
                                {
                                    AuthenticationPlugin plugin = (AuthenticationPlugin)p;
                                    name = plugin.getName();
                                    break;
                                }
                            case PluginType.CLIENTSIDE_PLUGIN:
                                {
                                    ClientPlugin plugin = (ClientPlugin)p;
                                    name = plugin.getName();
                                    break;
                                }
                            case PluginType.SERVERSIDE_PLUGIN:
                                {
                                    ServerPlugin plugin = (ServerPlugin)p;
                                    name = plugin.getName();
                                    break;
                                }
                            case PluginType.CODEC_PLUGIN:
                                {
                                    CodecPlugin plugin = (CodecPlugin)p;
                                    name = plugin.getName();
                                    break;
                                }
                        }
                        // A file yields one entry per plugin class, and all of them share its file
                        // name.
                        m_PluginList.Add(new PluginEntry(file, p));
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void rescanPlugins()
        {
            String[] found = findFiles();
            foreach (String file in found)
            {
                try
                {
                    bool exists = false;
                    foreach (PluginEntry pe in m_PluginList)
                    {
                        // A file counts as loaded if any entry has the same path. A DLL that
                        // produced no entries has no such entry, so it is tried again on every
                        // rescan.
                        if (pe.filename == file) exists = true;
                    }

                    if (!exists) addAssemly(file);
                }
                catch (Exception e)
                {
                    // Wraps the error with the file that was being loaded, so the remaining files
                    // in this scan are not tried.
                    throw new Exception("PluginHandler::rescanPlugins() : While loading '" + file + "' : " + e.Message);
                }
            }
        }

        public void scanPlugins(string pluginspath, string prefix)
        {
            // Clearing first means every file is reloaded, and shutdown is not called on the old
            // entries.
            m_PluginList.Clear();

            String basedir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // The path is joined by plain concatenation, so pluginspath must supply any separator
            // the base lacks: base "C:\app\" with "plugins" gives "C:\app\plugins".
            m_strPluginPath = basedir + pluginspath;
            m_strPrefix = prefix;

            String[] files = findFiles();
            foreach (String file in files)
            {
                try
                {
                    addAssemly(file);
                }
                catch (Exception e)
                {
                    // The first failing file stops the scan; files after it are not loaded.
                    throw new Exception("PluginHandler::scanPlugins() : While loading '" + file + "' : " + e.Message);
                }
            }
        }

        public Assembly compileSource(String source, String[] references, String assembly, out String[] errors)
        {
            try
            {
                CSharpCodeProvider compiler = new CSharpCodeProvider();
                CompilerParameters para = new CompilerParameters(references, assembly);
                para.GenerateExecutable = false;
                // The assembly is compiled in memory rather than as an executable, with the given
                // references and assembly name.
                para.GenerateInMemory = true;
                CompilerResults results = compiler.CompileAssemblyFromSource(para, new string[] { source });
                // Warnings and errors both go into errors, formatted like "WARNING - Line: 12 :
                // text"; errors stays null only when the compiler reported nothing.
                if (results.Errors.Count > 0)
                {
                    errors = new String[results.Errors.Count];
                    int a = 0;
                    foreach (CompilerError err in results.Errors)
                    {
                        errors[a++] = (err.IsWarning ? "WARNING" : "ERROR") + " - Line: " + err.Line + " : " + err.ErrorText;
                    }
                }
                else errors = null;

                // Only real errors make the result null; warnings alone still return the compiled
                // assembly.
                if (results.Errors.HasErrors) return null;

                return results.CompiledAssembly;
            }
            catch (Exception e)
            {
                // Exceptions from the compiler itself are rethrown with the method name in the
                // message, and the bare catch in addAssemly then skips the file.
                throw new Exception("PluginHandler::compileSource() : " + e.Message);
            }
        }
    }
}
