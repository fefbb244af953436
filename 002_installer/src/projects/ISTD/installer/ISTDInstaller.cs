/*
 * Installs and removes Windows registry settings for a debugger package through the .NET installer
 * framework. During Install, each ticked file extension is registered as a tree of keys and string
 * values under HKEY_CLASSES_ROOT, and the install directory is written as a machine-wide
 * environment value. Every key and value it touches is first recorded in savedState under an order
 * tag such as "srl::2", along with whether the key already existed and what the value used to be.
 * Uninstall reads those records back through RegUtil and either restores each value or deletes it,
 * then removes only the keys that the install created.
 */
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Collections;
using System.Diagnostics;

namespace ISTDInstaller
{
   /// <summary>
   /// RunInstaller(true) lets installer tooling find this class and call its Install, Commit,
   /// Rollback and Uninstall overrides.
   /// </summary>
   [RunInstaller(true)]
   public class ISTDInstaller : System.Configuration.Install.Installer {

      /// <summary>
      /// The body is empty, so every Verbose call in this class has no effect.
      /// </summary>
      private void Verbose(string str) {
      }
      
      public override void Install(IDictionary savedState) {
         base.Install(savedState);

         bool bIsEnglish = false;

         // Only an exact "English" match picks the English strings; any other language value falls
         // through to the Japanese ones.
         if(Context.Parameters["lang"].CompareTo("English") == 0) {
            Verbose("English version installer");
            bIsEnglish = true;
         }
         else {
            Verbose("Japanese version installer");
         }

         // Each parameter is compared with "1" by exact string match, so a missing parameter
         // leaves that extension unregistered.
         string checkboxa1 = Context.Parameters["checkboxa1"];
         string checkboxa2 = Context.Parameters["checkboxa2"];
         string checkboxa3 = Context.Parameters["checkboxa3"];
         string checkboxa4 = Context.Parameters["checkboxa4"];

         
         if(checkboxa1=="1") {
            AssignExt(savedState, "tlf",
               (bIsEnglish ? "TWL ROM List file"       : "TWL ROM ファイルリスト"),
               (bIsEnglish ? "Open with IS-TWL-DEBUGGER." : "IS-TWL-DEBUGGERで開く"));
         }
         if(checkboxa2=="1") {
            AssignExt(savedState, "tad",
               (bIsEnglish ? "TWL NAND Image file" : "TWL NAND イメージファイル"),
               (bIsEnglish ? "Open with IS-TWL-DEBUGGER." : "IS-TWL-DEBUGGERで開く"));
         }
         if(checkboxa3=="1") {
            AssignExt(savedState, "srl",
               (bIsEnglish ? "TWL/NTR/AGB ROM image file" : "TWL/NTR/AGB ROM イメージファイル"),
               (bIsEnglish ? "Open with IS-TWL-DEBUGGER." : "IS-TWL-DEBUGGERで開く"));
         }
         if(checkboxa4=="1") {
            AssignExt(savedState, "tdp",
               (bIsEnglish ? "IS-TWL-DEBUGGER Project file" : "IS-TWL-DEBUGGER プロジェクトファイル"),
               (bIsEnglish ? "Open with IS-TWL-DEBUGGER." : "IS-TWL-DEBUGGERで開く"));
         }
		 
		// The environment value has no matching InstallRegKey call, so Uninstall can restore or
		// delete this value but never removes the Environment key.
		InstallRegSZEntry(savedState, "env::IS_TWL_DEBUGGER_DIR",
         Registry.LocalMachine,
         @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", 
         @"IS_TWL_DEBUGGER_DIR", Context.Parameters["dir"]);
      }
      

      public override void Commit(IDictionary savedState) {
         base.Commit(savedState);
         Verbose(@"Commit");
         return;
      }
      /// <summary>
      /// Nothing in this override undoes the registry writes; only the base class rollback runs.
      /// </summary>
      public override void Rollback(IDictionary savedState) {
         base.Rollback(savedState);
         Verbose(@"Rollback");
         return;
      }
      public override void Uninstall(IDictionary savedState) {
         base.Uninstall(savedState);
         Verbose("Uninstall: " + Process.GetCurrentProcess().Handle);

         // Values are restored before any key is deleted, and for each extension the keys go from
         // order 4 down to 0, so a child key such as shell\OpenISTD\command is handled before
         // shell\OpenISTD, shell and the extension key itself.
         UninstallRegSZEntry(savedState, "tlf::4", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tlf::3", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tlf::2", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tlf::1", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tlf::0", Registry.ClassesRoot);

         UninstallRegSZEntry(savedState, "tad::4", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tad::3", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tad::2", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tad::1", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tad::0", Registry.ClassesRoot);

         UninstallRegSZEntry(savedState, "srl::4", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "srl::3", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "srl::2", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "srl::1", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "srl::0", Registry.ClassesRoot);

         UninstallRegSZEntry(savedState, "tdp::4", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tdp::3", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tdp::2", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tdp::1", Registry.ClassesRoot);
         UninstallRegSZEntry(savedState, "tdp::0", Registry.ClassesRoot);

         UninstallRegSZEntry(savedState, "env::IS_TWL_DEBUGGER_DIR", Registry.LocalMachine);
         
         // レジストリエントリを削除
         UninstallRegKey(savedState, "tlf::4", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tlf::3", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tlf::2", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tlf::1", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tlf::0", Registry.ClassesRoot);

         UninstallRegKey(savedState, "tad::4", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tad::3", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tad::2", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tad::1", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tad::0", Registry.ClassesRoot);

         UninstallRegKey(savedState, "srl::4", Registry.ClassesRoot);
         UninstallRegKey(savedState, "srl::3", Registry.ClassesRoot);
         UninstallRegKey(savedState, "srl::2", Registry.ClassesRoot);
         UninstallRegKey(savedState, "srl::1", Registry.ClassesRoot);
         UninstallRegKey(savedState, "srl::0", Registry.ClassesRoot);

         UninstallRegKey(savedState, "tdp::4", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tdp::3", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tdp::2", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tdp::1", Registry.ClassesRoot);
         UninstallRegKey(savedState, "tdp::0", Registry.ClassesRoot);
      }

      /// <summary>
      /// Saves one value record under four dictionary keys; for example, order "tad::3" produces
      /// "RegEntry::Key::tad::3", "RegEntry::ValueName::tad::3", "RegEntry::Value::tad::3" and
      /// "RegEntry::OldValue::tad::3". A null strOldValue marks a value that did not exist before
      /// the install.
      /// </summary>
      private void SaveState_RegSZEntry(IDictionary savedState, string strOrders, string strSubKey, string strValueName, string strValue, string strOldValue) {
         savedState.Add("RegEntry::Key::" + strOrders,       strSubKey);
         savedState.Add("RegEntry::ValueName::" + strOrders, strValueName);
         savedState.Add("RegEntry::Value::" + strOrders,     strValue);
         savedState.Add("RegEntry::OldValue::" + strOrders,  strOldValue);
      }
      /// <summary>
      /// Disposition "1" means the key was already there before the install and must survive
      /// uninstall, while "0" marks a key that this install created.
      /// </summary>
      private void SaveState_RegKey(IDictionary savedState, string strOrders, string strSubKey, bool bExisted) {
         savedState.Add("RegKey::Key::" + strOrders,        strSubKey);
         savedState.Add("RegKey::Disposition::" + strOrders, (bExisted ? "1" : "0"));
      }
      private void InstallRegKey(IDictionary savedState, string strOrders, RegistryKey regkeyRoot, string strSubKey) {
         try {
            // Existence is checked before CreateSubKey runs, because afterwards the key would
            // always exist and the disposition would always read "1".
            bool bExisted = RegUtil.IsExistRegKey(regkeyRoot, strSubKey);
            RegUtil.CreateRegKey(regkeyRoot, strSubKey);
            SaveState_RegKey(savedState, strOrders, strSubKey, bExisted);
         }
         catch {
            Verbose("InstallRegKey failed");
         }
      }
      /// <summary>
      /// If the key is missing, SetRegSZEntry writes nothing and returns false, but the record is
      /// still saved. Uninstall then reads no current value and leaves the record unused.
      /// </summary>
      private void InstallRegSZEntry(IDictionary savedState, string strOrders, RegistryKey regkeyRoot, string strSubKey, string strValueName, string strValue) {
         try {
            // A non-string existing value makes the cast in GetRegSZEntry throw, so the catch
            // below skips both the write and the record.
            string strOldValue = RegUtil.GetRegSZEntry(regkeyRoot, strSubKey, strValueName);
            RegUtil.SetRegSZEntry(regkeyRoot, strSubKey, strValueName, strValue);
            SaveState_RegSZEntry(savedState, strOrders, strSubKey, strValueName, strValue, strOldValue);
         }
         catch {
            Verbose("InstallRegSZEntry failed");
         }
      }

      /// <summary>
      /// Builds the association for one extension in five ordered steps, 0 to 4. Each step creates
      /// one key and writes one value under the same order tag, and the two calls in a step need
      /// not touch the same key. A dir parameter is concatenated directly, so it must end with a
      /// path separator.
      /// </summary>
      private void AssignExt(IDictionary savedState, string strExt, string strExtensionDescription, string strOpenDescription) {
         string strSubKey = "." + strExt;
         Verbose(strExtensionDescription);
         Verbose(strOpenDescription);

         InstallRegKey(savedState,     strExt+"::0", Registry.ClassesRoot, strSubKey);
         InstallRegSZEntry(savedState, strExt+"::0", Registry.ClassesRoot, strSubKey, "", strExtensionDescription);

         InstallRegKey(savedState,     strExt+"::1", Registry.ClassesRoot, strSubKey + @"\DefaultIcon");
         // Step 1 creates the DefaultIcon key but writes the Content Type value on the extension
         // key; for "srl" the value is "application/x-srlfile".
         InstallRegSZEntry(savedState, strExt+"::1", Registry.ClassesRoot, strSubKey, @"Content Type", "application/x-" + strExt + "file");

         InstallRegKey(savedState,     strExt+"::2", Registry.ClassesRoot, strSubKey + @"\shell");
         // The DefaultIcon default value is the quoted path dir + ext + "file.ico", such as
         // "<dir>tdpfile.ico" for the tdp extension.
         InstallRegSZEntry(savedState, strExt+"::2", Registry.ClassesRoot, strSubKey + @"\DefaultIcon", "", @"""" + Context.Parameters["dir"] + strExt + @"file.ico""");

         InstallRegKey(savedState,     strExt+"::3", Registry.ClassesRoot, strSubKey + @"\shell\OpenISTD");
         InstallRegSZEntry(savedState, strExt+"::3", Registry.ClassesRoot, strSubKey + @"\shell\OpenISTD", "", strOpenDescription );

         InstallRegKey(savedState,     strExt+"::4", Registry.ClassesRoot, strSubKey + @"\shell\OpenISTD\command");
         // Produces the quoted command "<dir>X86\bin\ISTD.exe" /u "%1", where the shell replaces
         // %1 with the file being opened.
         InstallRegSZEntry(savedState, strExt+"::4", Registry.ClassesRoot, strSubKey + @"\shell\OpenISTD\command", "", @"""" + Context.Parameters["dir"] + @"X86\bin\ISTD.exe"" /u ""%1""" );
      }

      /// <summary>
      /// If an order was never recorded, strSubKey is null, opening the key throws, and the catch
      /// logs the failure, so unrecorded orders are skipped.
      /// </summary>
      private void UninstallRegSZEntry(IDictionary savedState, string strOrders, RegistryKey regkeyRoot) {
         try {
            object objSubKey=savedState["RegEntry::Key::" + strOrders];
            object objValueName=savedState["RegEntry::ValueName::" + strOrders];
            object objValue=savedState["RegEntry::Value::" + strOrders];
            object objOldValue=savedState["RegEntry::OldValue::" + strOrders];

            string strSubKey=(objSubKey!=null ? objSubKey.ToString() : null);
            string strValueName=(objValueName!=null ? objValueName.ToString() : null);
            string strValue=(objValue!=null ? objValue.ToString() : null);
            string strOldValue=(objOldValue!=null ? objOldValue.ToString() : null);

            string strCurValue = RegUtil.GetRegSZEntry(regkeyRoot, strSubKey, strValueName);
            // The value is restored only while it still matches what was installed, compared
            // case-insensitively; a value changed since install, or one that is gone, stays
            // untouched.
            if(strCurValue != null && strValue.ToLower().CompareTo(strCurValue.ToLower())==0) {
               if(strOldValue == null) {
                  // 存在しなかったので、削除する
                  RegUtil.DeleteRegValue(regkeyRoot, strSubKey, strValueName);
               }
               else {
                  // 元の値を書き込む
                  RegUtil.SetRegSZEntry(regkeyRoot, strSubKey, strValueName, strOldValue);
               }
            }
         }
         catch(System.Exception e) {
            Verbose("UninstallRegSZEntry failed");
            Verbose(e.ToString());
         }
      }

      private void UninstallRegKey(IDictionary savedState, string strOrders, RegistryKey regkeyRoot) {
         try {
            object objSubKey=savedState["RegKey::Key::" + strOrders];
            object objDisposition=savedState["RegKey::Disposition::" + strOrders];

            string strSubKey=(objSubKey!=null ? objSubKey.ToString() : null);
            string strDisposition=(objDisposition!=null ? objDisposition.ToString() : null);

            // Only a recorded "0" leads to deletion; an order with no record, or a key that
            // already existed, is kept.
            if(strDisposition!=null && strDisposition.CompareTo("1")!=0) {
               RegUtil.DeleteRegKey(regkeyRoot, strSubKey);
            }
         }
         catch(System.Exception e) {
            Verbose("UninstallRegKey failed");
            Verbose(e.ToString());
         }
      }
   }

   /// <summary>
   /// Thin helpers that open a key, act on it and close it. The Set, Delete and Get helpers report
   /// a missing key through their false or null return instead of throwing.
   /// </summary>
   public class RegUtil {
      public static void CreateRegKey(RegistryKey regkeyRoot, string strSubKey) {
         RegistryKey regkey = regkeyRoot.CreateSubKey(strSubKey);
         regkey.Close();
      }

      /// <summary>
      /// The key counts as existing whenever OpenSubKey returns a non-null key.
      /// </summary>
      public static bool IsExistRegKey(RegistryKey regkeyRoot, string strSubKey) {
         RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey);
         return (regkey==null ? false : true);
      }

      public static bool DeleteRegKey(RegistryKey regkeyRoot, string strSubKey) {
         RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey, true);
         if(regkey==null) {
            // 存在しない
            return false;
         }
         
         // The key is opened with write access and DeleteSubKey is called on it with an empty
         // name. The helper returns true once these calls finish without throwing.
         regkey.DeleteSubKey("");
         regkey.Close();
         return true;
      }
		 
      /// <summary>
      /// SetValue with a string argument stores a REG_SZ value, and an empty strValueName writes
      /// the key's default value.
      /// </summary>
      public static bool SetRegSZEntry(RegistryKey regkeyRoot, string strSubKey, string strValueName, string strValue) {
         RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey, true);
         if(regkey==null) {
            return false;
         }
         regkey.SetValue(strValueName, strValue);
         regkey.Close();
         return true;
      }

      public static string GetRegSZEntry(RegistryKey regkeyRoot, string strSubKey, string strValueName) {
         // A null strValueName or a missing value makes GetValue return null, and a null return is
         // how callers tell that no value existed before install.
         RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey, true);
         if(regkey==null) {
            return null;
         }
         string strValue = (string) regkey.GetValue(strValueName);
         regkey.Close();
         return strValue;
      }
		  
      public static bool DeleteRegValue(RegistryKey regkeyRoot, string strSubKey, string strValueName) {
         RegistryKey regkey = regkeyRoot.OpenSubKey(strSubKey, true);
         if(regkey==null) {
            return false;
         }
         // DeleteValue throws when the value is absent, so callers depend on their own catch
         // blocks for that case.
         regkey.DeleteValue(strValueName);
         regkey.Close();
         return true;
      }
		
   }
}
