/*
 * Registers the class library's install folders in the local-machine registry on install and
 * removes those entries on uninstall. Install reads the "targetdir" installer parameter and writes
 * its Win32 subfolder as a key's default value under the .NET Framework AssemblyFolders branch. It
 * then writes its WinCE subfolder under the Compact Framework AssemblyFoldersEx branch, trying the
 * Wow6432Node copy only when the native branch is absent. Nothing goes into the state dictionary,
 * so Uninstall deletes fixed key names from all three locations.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.ComponentModel;

namespace ConfigSetting
{
#pragma warning disable 1591
    /// <summary>
    /// RunInstaller(true) lets installer tools that run the assembly's custom actions find this
    /// class and call its Install, Uninstall and Rollback overrides.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        public Installer1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// The base call runs first so any child installers finish before the registry is written.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            String path = String.Empty;
            String folder = String.Empty;
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\AdamApax.NET Class Library", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // The Compact Framework parent key is opened up front and closed only in the branches
            // where it was found; a null here selects the Wow6432Node path below.
            RegistryKey winCEKey, foldersExKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (subKey == null)
            {
                // CreateSubKey returns a writable key, so the SetValue below works whether the key
                // existed or was just made.
                subKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\AdamApax.NET Class Library");
            }
            path = Context.Parameters["targetdir"];
            // The subfolder is appended with no separator, so targetdir must end in a backslash: a
            // targetdir of C:\App\ yields C:\App\Class Library\Win32.
            folder = path + @"Class Library\Win32";
            subKey.SetValue(null, folder);
            subKey.Close();
            // folder is reused for the WinCE path, which either Compact Framework branch below
            // writes as the default value.
            folder = path + @"Class Library\WinCE";

            if (foldersExKey != null)
            {
                winCEKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx\AdamApax.NET Class Library", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (winCEKey == null)
                {
                    winCEKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx\AdamApax.NET Class Library");
                }
                winCEKey.SetValue(null, folder);
                winCEKey.Close();
                foldersExKey.Close();

            }
            else
            {
                // If neither the native nor the Wow6432Node parent key exists, no WinCE entry is
                // written and Install still completes.
                foldersExKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (foldersExKey != null)
                {
                    winCEKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx\AdamApax.NET Class Library", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (winCEKey == null)
                    {
                        winCEKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx\AdamApax.NET Class Library");
                    }
                    winCEKey.SetValue(null, folder);
                    winCEKey.Close();
                    foldersExKey.Close();
                }
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            RegistryKey subKey, key;

            // Each removal sits in its own try, so a missing parent key (OpenSubKey returns null
            // and the next call throws) or a failed delete skips only that location.
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders", RegistryKeyPermissionCheck.ReadWriteSubTree);
                // The child is opened only to test that it exists, and it is closed before its
                // parent deletes it.
                key = subKey.OpenSubKey("AdamApax.NET Class Library");
                if (key != null)
                {
                    key.Close();
                    subKey.DeleteSubKey("AdamApax.NET Class Library");
                }
                subKey.Close();
            }
            catch
            {
            }

            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx", RegistryKeyPermissionCheck.ReadWriteSubTree);
                key = subKey.OpenSubKey("AdamApax.NET Class Library");
                if (key != null)
                {
                    key.Close();
                    subKey.DeleteSubKey("AdamApax.NET Class Library");
                }
                subKey.Close();
            }
            catch
            {
            }

            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx", RegistryKeyPermissionCheck.ReadWriteSubTree);
                key = subKey.OpenSubKey("AdamApax.NET Class Library");
                if (key != null)
                {
                    key.Close();
                    subKey.DeleteSubKey("AdamApax.NET Class Library");
                }
                subKey.Close();
            }
            catch
            {
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

    }
#pragma warning restore 1591
}
