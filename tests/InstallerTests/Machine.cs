using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using Xunit;

// Every test changes the one registry under MONO_REGISTRY_PATH: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallerTests
{
    static class Machine
    {
        public const string strCurrentVersion = @"SOFTWARE\Microsoft\Windows\CurrentVersion";
        public const string strEnvironment = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        // A clean registry with the keys that every Windows machine has and the installers only open
        public static void Reset()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")), "MONO_REGISTRY_PATH must point at a temporary folder");
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            foreach (string strExt in new[] { ".tlf", ".tad", ".srl", ".tdp" })
            {
                Registry.ClassesRoot.DeleteSubKeyTree(strExt, false);
            }
            Registry.LocalMachine.CreateSubKey(strCurrentVersion).Close();
            Registry.LocalMachine.CreateSubKey(strEnvironment).Close();
        }

        // Context.Parameters as the host fills them from /name=value
        public static T WithContext<T>(T installer, params string[] strParameters) where T : Installer
        {
            installer.Context = new InstallContext();
            for (int i = 0; i < strParameters.Length; i += 2)
            {
                installer.Context.Parameters[strParameters[i]] = strParameters[i + 1];
            }
            return installer;
        }

        // Install, then Commit, with one state as the host does; the state is kept for Uninstall
        public static Hashtable Install(Installer installer, params string[] strParameters)
        {
            WithContext(installer, strParameters);
            Hashtable state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);
            return state;
        }
    }
}
