using System.Collections;
using Microsoft.Win32;
using Xunit;

namespace InstallerTests
{
    public class ISTDInstallerTests
    {
        public ISTDInstallerTests()
        {
            Machine.Reset();
        }

        private static Hashtable Install(params string[] strParameters)
        {
            return Machine.Install(new ISTDInstaller.ISTDInstaller(), strParameters);
        }

        private static object GetValue(RegistryKey regkeyRoot, string strSubKey, string strValueName)
        {
            using (RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey))
            {
                return regkey == null ? null : regkey.GetValue(strValueName);
            }
        }

        [Theory]
        [InlineData("English", "TWL ROM List file", "IS-TWL-DEBUGGER Project file", "Open with IS-TWL-DEBUGGER.")]
        [InlineData("Japanese", "TWL ROM ファイルリスト", "IS-TWL-DEBUGGER プロジェクトファイル", "IS-TWL-DEBUGGERで開く")]
        public void InstallRegistersTheCheckedFileTypes(string strLang, string strTlf, string strTdp, string strOpen)
        {
            Install("dir", "/opt/istd/", "lang", strLang, "checkboxa1", "1", "checkboxa4", "1");

            Assert.Equal(strTlf, GetValue(Registry.ClassesRoot, ".tlf", ""));
            Assert.Equal(strTdp, GetValue(Registry.ClassesRoot, ".tdp", ""));
            Assert.Equal("application/x-tlffile", GetValue(Registry.ClassesRoot, ".tlf", "Content Type"));
            Assert.Equal("\"/opt/istd/tlffile.ico\"", GetValue(Registry.ClassesRoot, @".tlf\DefaultIcon", ""));
            Assert.Equal(strOpen, GetValue(Registry.ClassesRoot, @".tdp\shell\OpenISTD", ""));
            Assert.Equal("\"/opt/istd/X86\\bin\\ISTD.exe\" /u \"%1\"", GetValue(Registry.ClassesRoot, @".tdp\shell\OpenISTD\command", ""));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".tad"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".srl"));
            Assert.Equal("/opt/istd/", GetValue(Registry.LocalMachine, Machine.strEnvironment, "IS_TWL_DEBUGGER_DIR"));
        }

        [Fact]
        public void UninstallPutsBackWhatInstallChanged()
        {
            using (RegistryKey regkey = Registry.ClassesRoot.CreateSubKey(".srl"))
            {
                regkey.SetValue("", "ROM image");
            }
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Machine.strEnvironment, true))
            {
                regkey.SetValue("IS_TWL_DEBUGGER_DIR", "/old/");
            }
            Hashtable state = Install("dir", "/opt/istd/", "lang", "English", "checkboxa1", "1", "checkboxa2", "1", "checkboxa3", "1", "checkboxa4", "1");
            using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(".srl", true))
            {
                regkey.SetValue("Content Type", "text/plain");
            }

            Machine.WithContext(new ISTDInstaller.ISTDInstaller()).Uninstall(state);

            Assert.Null(Registry.ClassesRoot.OpenSubKey(".tlf"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".tad"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".tdp"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@".srl\DefaultIcon"));
            Assert.Equal("ROM image", GetValue(Registry.ClassesRoot, ".srl", ""));
            Assert.Equal("text/plain", GetValue(Registry.ClassesRoot, ".srl", "Content Type"));
            Assert.Equal("/old/", GetValue(Registry.LocalMachine, Machine.strEnvironment, "IS_TWL_DEBUGGER_DIR"));
        }
    }
}
