using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace InstallerTests
{
    public class DeviceDriverInstallerTests : IDisposable
    {
        private const string strKeyName = @"HKEY_LOCAL_MACHINE\" + Machine.strCurrentVersion;
        private readonly string strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";

        public DeviceDriverInstallerTests()
        {
            Machine.Reset();
        }

        public void Dispose()
        {
            if (Directory.Exists(strDir))
            {
                Directory.Delete(strDir, true);
            }
        }

        private static Hashtable Install(string strDir)
        {
            return Machine.Install(new DeviceDriverInstaller.DeviceDriverInstaller(), "dir", strDir);
        }

        private static void Uninstall(Hashtable state)
        {
            Machine.WithContext(new DeviceDriverInstaller.DeviceDriverInstaller()).Uninstall(state);
        }

        [Fact]
        public void InstallAppendsTheFolderToDevicePathOnce()
        {
            // DevicePath is REG_EXPAND_SZ on Windows: it keeps its variables and its type
            Environment.SetEnvironmentVariable("SystemRoot", @"C:\Windows");
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Machine.strCurrentVersion, true))
            {
                regkey.SetValue("DevicePath", @"%SystemRoot%\inf", RegistryValueKind.ExpandString);
            }

            Hashtable state = Install(strDir);
            Install(strDir);

            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Machine.strCurrentVersion))
            {
                Assert.Equal(@"%SystemRoot%\inf;" + strDir + ";", regkey.GetValue("DevicePath", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(RegistryValueKind.ExpandString, regkey.GetValueKind("DevicePath"));
            }
            Assert.Equal(";" + strDir, state["RegEntry::DevicePath"]);
        }

        [Theory]
        [InlineData(@"%SystemRoot%\inf", @"%SystemRoot%\inf;")]
        [InlineData(null, null)]
        public void UninstallDeletesTheDriverCacheAndTakesTheFolderOut(string strBefore, string strAfter)
        {
            Directory.CreateDirectory(strDir);
            foreach (string strFile in new[] { "infcache.1", "driver.pnf", "driver.inf" })
            {
                File.WriteAllText(strDir + strFile, "");
            }
            if (strBefore != null)
            {
                DRAVATIA.RegUtil.SetSZValue(strKeyName, "DevicePath", strBefore);
            }

            Uninstall(Install(strDir));

            Assert.Equal(new[] { "driver.inf" }, Directory.GetFiles(strDir).Select(Path.GetFileName));
            Assert.Equal(strAfter, DRAVATIA.RegUtil.GetSZValue(strKeyName, "DevicePath"));
        }

        [Fact]
        public void UninstallOfAFolderThatIsGoneLeavesDevicePath()
        {
            Uninstall(Install(strDir));

            Assert.Equal(strDir + ";", DRAVATIA.RegUtil.GetSZValue(strKeyName, "DevicePath"));
        }
    }
}
