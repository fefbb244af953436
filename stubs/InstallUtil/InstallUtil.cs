// Stand-in for the Windows host InstallUtil.exe, which is not on this machine (Mono's installutil.exe
// never sets Context). Usage: InstallUtil.exe [/u] [/name=value ...] assembly.dll
// It creates each public [RunInstaller(true)] Installer of the assembly and calls Install, then Commit
// (Rollback where Install throws), keeping the saved state in <assembly>.InstallState for Uninstall.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace InstallUtil
{
    public class Program
    {
        public static int Main(string[] args)
        {
            bool bUninstall = false;
            string strAssemblyPath = null;
            InstallContext context = new InstallContext();
            foreach (string strArg in args)
            {
                if (strArg == "/u" || strArg == "/uninstall")
                {
                    bUninstall = true;
                }
                else if (strArg.StartsWith("/") && strArg.Contains("="))
                {
                    int nEqual = strArg.IndexOf('=');
                    context.Parameters[strArg.Substring(1, nEqual - 1)] = strArg.Substring(nEqual + 1);
                }
                else
                {
                    strAssemblyPath = strArg;
                }
            }

            try
            {
                List<Installer> installers = new List<Installer>();
                foreach (Type type in Assembly.LoadFrom(strAssemblyPath).GetExportedTypes())
                {
                    RunInstallerAttribute attr = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (attr != null && attr.RunInstaller && typeof(Installer).IsAssignableFrom(type))
                    {
                        Installer installer = (Installer)Activator.CreateInstance(type);
                        installer.Context = context;
                        installers.Add(installer);
                    }
                }

                string strStatePath = Path.ChangeExtension(strAssemblyPath, ".InstallState");
                BinaryFormatter formatter = new BinaryFormatter();
                Hashtable[] states;
                if (bUninstall)
                {
                    using (FileStream stream = File.OpenRead(strStatePath))
                    {
                        states = (Hashtable[])formatter.Deserialize(stream);
                    }
                    for (int i = 0; i < installers.Count; ++i)
                    {
                        installers[i].Uninstall(states[i]);
                    }
                    File.Delete(strStatePath);
                    return 0;
                }

                states = new Hashtable[installers.Count];
                int nInstalled = 0;
                try
                {
                    for (; nInstalled < installers.Count; ++nInstalled)
                    {
                        states[nInstalled] = new Hashtable();
                        installers[nInstalled].Install(states[nInstalled]);
                    }
                }
                catch (Exception)
                {
                    for (int i = nInstalled; i >= 0; --i)
                    {
                        installers[i].Rollback(states[i]);
                    }
                    throw;
                }
                for (int i = 0; i < installers.Count; ++i)
                {
                    installers[i].Commit(states[i]);
                }
                using (FileStream stream = File.Create(strStatePath))
                {
                    formatter.Serialize(stream, states);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }
    }
}
